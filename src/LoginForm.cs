/*
 * The login window Program shows before MainForm. It tries the users table first, then the
 * employees table; a match signs the Session in and closes with OK. A wrong pair shows
 * Database.LastError and stays open for another try; Cancel closes without signing in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class LoginForm : Form
    {
        private TextBox txtUser, txtPass;
        private Button btnLogin, btnCancel;

        /// <summary>
        /// Builds a fixed-size right-to-left dialog whose controls sit at absolute positions.
        /// AcceptButton lets Enter run the login check. CancelButton lets Escape press btnCancel,
        /// whose DialogResult of Cancel closes the form without any handler.
        /// </summary>
        public LoginForm()
        {
            Text = "CASHIR-C — تسجيل الدخول";
            Icon = Theme.LoadAppIcon();
            ClientSize = new Size(420, 250);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            BackColor = Theme.WindowBg; Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes; RightToLeftLayout = true;

            var lblTitle = new Label
            {
                Text = "🔐  تسجيل الدخول", Font = Theme.FontTitle, ForeColor = Color.White, BackColor = Theme.SidebarTitleBg,
                TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Top, Height = 56
            };
            var lblUser = new Label { Text = "اسم المستخدم:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, Bounds = new Rectangle(20, 78, 120, 28) };
            txtUser = new TextBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, Bounds = new Rectangle(150, 76, 250, 28) };
            var lblPass = new Label { Text = "كلمة المرور:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, Bounds = new Rectangle(20, 122, 120, 28) };
            txtPass = new TextBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, UseSystemPasswordChar = true, Bounds = new Rectangle(150, 120, 250, 28) };
            btnLogin = new Button { Text = "دخول", Bounds = new Rectangle(150, 180, 120, 42) };
            btnCancel = new Button { Text = "إلغاء", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(280, 180, 120, 42) };
            Theme.StyleSaveButton(btnLogin);
            Theme.StyleNeutralButton(btnCancel);
            btnLogin.Click += BtnLogin_Click;

            // lblTitle is docked to the top at 56 high, so the absolutely placed rows start at y
            // 76 and 78, just below it.
            Controls.AddRange(new Control[] { lblTitle, lblUser, txtUser, lblPass, txtPass, btnLogin, btnCancel });
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Only the name is trimmed. Spaces typed in the password stay part of it.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e)
        {
            string name = txtUser.Text.Trim(), pass = txtPass.Text;
            // An empty name or password is refused here, before either table is asked.
            if (name.Length == 0 || pass.Length == 0)
            {
                MessageBox.Show(this, "أدخل اسم المستخدم وكلمة المرور", "تسجيل الدخول",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The users table is tried first. A name and password that match there sign in as that
            // user, and the employees table is not checked. Session.SignIn is called with either a
            // UserInfo or an Employee, depending on which lookup matched.
            if (Database.AuthenticateUser(name, pass, out UserInfo user)) Session.SignIn(user);
            else if (Database.AuthenticateEmployee(name, pass, out Employee emp)) Session.SignIn(emp);
            else
            {
                // The form stays open for another try. The password is selected and focused so it
                // can be retyped at once, while the name is kept.
                MessageBox.Show(this, Database.LastError, "تسجيل الدخول", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtPass.SelectAll(); txtPass.Focus();
                return;
            }
            // On a form shown with ShowDialog, setting DialogResult closes it, and the caller sees
            // OK only after a successful SignIn.
            DialogResult = DialogResult.OK;
        }
    }
}
