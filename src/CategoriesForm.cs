/*
 * Shows a fixed-size, right-to-left dialog for maintaining product categories, which reads and
 * writes all data through the static Database class. The constructor builds and places every
 * control, wires the button handlers and fills the list once. Each successful add, rename or
 * delete reloads the whole list from the database, so the screen always shows the saved state. The
 * list and the text box work as a pair: choosing a list item copies its name into the box, and the
 * rename and delete handlers act on whichever item is currently selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C {
    // نافذة إدارة أقسام الأصناف: إضافة / تعديل / حذف.
    public class CategoriesForm : Form {
        /// <summary>
        /// Holds Category objects themselves rather than strings, so the handlers cast SelectedItem
        /// back to Category to get its Id and Name.
        /// </summary>
        ListBox lstCategories;
        TextBox txtName;
        Button btnAdd, btnRename, btnDelete, btnClose;
        Label lblTitle, lblHint;

        public CategoriesForm() {
            Icon = Theme.LoadAppIcon();
            Text = "إدارة أقسام الأصناف";
            ClientSize = new Size(580, 480);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;

            lblTitle = new Label { Text = "أقسام الأصناف", Font = Theme.FontTitle, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Top, Height = 56 };
            lblHint = new Label {
                Text = "اكتب اسم القسم في الأسفل ثم اضغط إضافة، أو اختر قسماً من القائمة لتعديله أو حذفه.",
                Font = Theme.FontHint, ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(14, 60, 552, 28) };

            lstCategories = new ListBox {
                Font = new Font("Tahoma", 11, FontStyle.Bold),
                BackColor = Color.White, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle,
                Bounds = new Rectangle(14, 96, 552, 260)
            };
            // Copying the selected name into the box lets the user edit it for a rename. Clicking
            // add afterwards saves whatever the box holds as a new category.
            lstCategories.SelectedIndexChanged += (s, e) => {
                Category c = lstCategories.SelectedItem as Category;
                if (c != null) txtName.Text = c.Name;
            };

            txtName = new TextBox {
                Font = new Font("Tahoma", 12, FontStyle.Bold), BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle,
                Bounds = new Rectangle(14, 368, 552, 32)
            };

            btnAdd = new Button { Text = "إضافة جديد", Bounds = new Rectangle(14, 412, 130, 50) };
            Theme.StyleNewButton(btnAdd, "new.png");
            btnAdd.Click += BtnAdd_Click;

            btnRename = new Button { Text = "تعديل", Bounds = new Rectangle(154, 412, 130, 50) };
            Theme.StyleNeutralButton(btnRename, "edit.png");
            btnRename.Click += BtnRename_Click;

            btnDelete = new Button { Text = "حذف", Bounds = new Rectangle(294, 412, 130, 50) };
            Theme.StyleCancelButton(btnDelete, "delete.png");
            btnDelete.Click += BtnDelete_Click;

            // Setting DialogResult makes this button close the dialog without a click handler.
            btnClose = new Button { Text = "إغلاق", Bounds = new Rectangle(434, 412, 130, 50), DialogResult = DialogResult.OK };
            Theme.StyleNeutralButton(btnClose, "close.png");

            Controls.Add(lblTitle);
            Controls.Add(lblHint);
            Controls.Add(lstCategories);
            Controls.Add(txtName);
            Controls.Add(btnAdd);
            Controls.Add(btnRename);
            Controls.Add(btnDelete);
            Controls.Add(btnClose);
            // Enter runs the add handler and Escape acts as the close button.
            AcceptButton = btnAdd;
            CancelButton = btnClose;

            ReloadList();
        }

        void ReloadList() {
            // Clearing and refilling drops the current selection, so a rename or delete always
            // starts from a fresh pick.
            lstCategories.Items.Clear();
            foreach (Category c in Database.ListCategories()) lstCategories.Items.Add(c);
        }

        void BtnAdd_Click(object sender, EventArgs e) {
            // Trimming means a name like "  Drinks " is saved as "Drinks", and a whitespace-only
            // entry counts as empty.
            string name = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(name)) {
                MessageBox.Show(this, "اكتب اسم القسم أولاً.", "إضافة قسم", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                txtName.Focus();
                return;
            }
            // SaveCategory signals failure by throwing, while the rename and delete handlers get a
            // false return and read the reason from Database.LastError.
            try {
                Database.SaveCategory(name);
                // The box is cleared only after a successful save, so text that failed to save
                // stays in place for another try.
                txtName.Clear();
                ReloadList();
                txtName.Focus();
            } catch (Exception ex) {
                MessageBox.Show(this, "تعذّر الحفظ:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        void BtnRename_Click(object sender, EventArgs e) {
            Category c = lstCategories.SelectedItem as Category;
            if (c == null) { MessageBox.Show(this, "اختر قسماً من القائمة أولاً.", "تعديل", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading); return; }
            string name = (txtName.Text ?? "").Trim();
            // An empty name after trimming only moves focus back to the box and shows no message.
            if (string.IsNullOrEmpty(name)) { txtName.Focus(); return; }
            // When the rename fails the list is not reloaded and the text box keeps the attempted
            // name.
            if (!Database.RenameCategory(c.Id, name)) { MessageBox.Show(this, "تعذّر التعديل:\n" + Database.LastError, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading); return; }
            ReloadList();
        }

        void BtnDelete_Click(object sender, EventArgs e) {
            Category c = lstCategories.SelectedItem as Category;
            if (c == null) { MessageBox.Show(this, "اختر قسماً من القائمة أولاً.", "حذف", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading); return; }
            // Button2 makes No the default choice, so pressing Enter does not delete.
            if (MessageBox.Show(this, "حذف القسم \"" + c.Name + "\"؟\nالمنتجات التابعة له ستظل موجودة بدون قسم.", "تأكيد",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;
            if (!Database.DeleteCategory(c.Id)) { MessageBox.Show(this, "تعذّر الحذف:\n" + Database.LastError, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading); return; }
            // Clearing the box removes the deleted category's name, which the selection had copied
            // there.
            txtName.Clear();
            ReloadList();
        }
    }
}
