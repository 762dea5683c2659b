/*
 * Keeps a full copy of the product table in memory and shows a filtered, searched view of it in
 * the grid, next to an edit panel bound to a detached working copy. Selecting a row copies that
 * product into the working copy and the form, and the form is read-only until New or Edit turns on
 * edit mode. Save checks the fields, copies them back into the working copy and writes it to the
 * database, then reloads everything. The in-memory list also drives the duplicate-barcode check
 * and the CSV export. CSV import goes row by row through the same save call and then reloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Globalization;

namespace CASHIR_C
{
    public partial class ProductsForm : Form
    {
        /// <summary>
        /// The list currently bound to the grid. It is rebuilt from the filtered results on every
        /// search or filter change, so it never holds products that are hidden by the current view.
        /// </summary>
        BindingList<Product> _list;
        List<Supplier> _suppliers;
        /// <summary>
        /// True while New or Edit is active. The button states and field validation both read this
        /// flag, and SetEditMode is the only place that writes it.
        /// </summary>
        bool _isEditMode;

        /// <summary>
        /// Order matters here. The supplier, category and unit combos must be filled before
        /// ReloadGrid, because binding the grid can fire SelectionChanged, which runs FillFormFrom
        /// and searches those combos. ClearForm also sets SelectedIndex to 0, so it needs the
        /// placeholder items to exist. ClearForm then wipes whatever the first row put into the
        /// form.
        /// </summary>
        public ProductsForm()
        {
            InitializeComponent();
            Icon = Theme.LoadAppIcon();
            LoadSuppliers();
            LoadCategories();
            LoadUnits();
            ReloadGrid();
            ClearForm();
            SetEditMode(false);
            // The validation handlers are attached last. ValidateFields returns early outside edit
            // mode anyway, so the field resets made during construction never paint anything.
            txtName.TextChanged += (s, e) => ValidateFields();
            txtBarcode.TextChanged += (s, e) => ValidateFields();
            cboCategory.SelectedIndexChanged += (s, e) => ValidateFields();
        }

        /// <summary>Edit-mode only: paints Name/Barcode/Category normal when valid,
        /// light-red when missing or duplicated, and enables Save only when all
        /// three are valid.</summary>
        private bool ValidateFields()
        {
            // Outside edit mode the fields are locked, so nothing is coloured and Save keeps the
            // state RefreshButtonStates gave it.
            if (!_isEditMode) return true;

            bool ok = true;

            // Name — must not be blank
            bool nameOk = !string.IsNullOrWhiteSpace(txtName.Text);
            txtName.BackColor = nameOk ? Theme.FieldFill : Color.FromArgb(255, 220, 220);
            ok &= nameOk;

            // Barcode — blank is OK (no barcode), but BLOCK a duplicate of another
            // product's barcode (it must be unique). The current product's own
            // barcode is excluded so editing doesn't flag itself.
            string bc = (txtBarcode.Text ?? "").Trim();
            // An empty barcode is allowed. Only a non-empty one is checked against the other
            // products.
            bool barcodeOk = true;
            if (!string.IsNullOrEmpty(bc))
            {
                // The check is trimmed and case-insensitive against the last list loaded from the
                // database. The product being edited is skipped by Id, so "ab1" typed on a product
                // whose saved barcode is "AB1 " only passes if both are the same product. A new
                // product has Id 0, so it is compared against every saved row.
                barcodeOk = _allProducts.Find(p =>
                    p.Barcode != null &&
                    string.Equals(p.Barcode.Trim(), bc, StringComparison.OrdinalIgnoreCase) &&
                    p.Id != _editing.Id) == null;
            }
            txtBarcode.BackColor = barcodeOk ? Theme.FieldFill : Color.FromArgb(255, 220, 220);
            ok &= barcodeOk;

            // Category (القسم) — must be set (not the blank "(بدون قسم)" placeholder)
            bool cat = cboCategory.SelectedItem is Category cc && cc.Id > 0;
            // The placeholder category has Id 0, so choosing it or having no selection fails the
            // check.
            cboCategory.BackColor = cat ? Theme.FieldFill : Color.FromArgb(255, 220, 220);
            ok &= cat;

            // Save is enabled only when name, barcode and category all pass. This overrides the
            // plain enabled state that SetEditMode sets through RefreshButtonStates until the next
            // keystroke or category change.
            btnSave.Enabled = ok;
            return ok;
        }

        /// <summary>
        /// Theme.LockControls gets the edit group with true when leaving edit mode and false when
        /// entering it. The button states are then recomputed for the new mode.
        /// </summary>
        private void SetEditMode(bool editMode)
        {
            _isEditMode = editMode;
            Theme.LockControls(grpEdit, !editMode);
            RefreshButtonStates();
        }

        /// <summary>
        /// In edit mode only Save is enabled. Outside it, New is always enabled, while Edit, Delete
        /// and Print Label also need the current grid row to be bound to a Product.
        /// </summary>
        private void RefreshButtonStates()
        {
            bool hasSelection = (grid.CurrentRow?.DataBoundItem as Product) != null;
            btnNew.Enabled = !_isEditMode;
            btnEdit.Enabled = !_isEditMode && hasSelection;
            btnSave.Enabled = _isEditMode;
            btnDelete.Enabled = !_isEditMode && hasSelection;
            btnPrintLabel.Enabled = !_isEditMode && hasSelection;
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            // Edit needs a current row. Without one it shows a message and stays in browse mode.
            if ((grid.CurrentRow?.DataBoundItem as Product) == null)
            {
                MessageBox.Show(this, "اختر منتجاً من القائمة أولاً.", "تعديل", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // A reload leaves the first row highlighted but the form cleared, so the row is filled
            // in here.
            FillFormFrom((Product)grid.CurrentRow.DataBoundItem);
            SetEditMode(true);
            txtName.Focus();
        }

        // ---------- Loaders ----------

        private void LoadCategories()
        {
            cboCategory.Items.Clear();
            // The placeholder with Id 0 always sits at index 0. ClearForm, FillFormFrom's fallback
            // and the category check all rely on that position and Id.
            cboCategory.Items.Add(new Category { Id = 0, Name = "(بدون قسم)" });
            foreach (var c in Database.ListCategories())
                cboCategory.Items.Add(c);
            cboCategory.SelectedIndex = 0;
        }

        private void LoadSuppliers()
        {
            // The supplier list is loaded once here. A new supplier only appears after the form is
            // opened again.
            _suppliers = Database.ListSuppliers();
            cboSupplier.Items.Clear();
            // Same layout as categories: a placeholder with Id 0 at index 0, which Save turns into
            // a null SupplierId.
            cboSupplier.Items.Add(new Supplier { Id = 0, Name = "(بدون مورد)" });
            foreach (var s in _suppliers)
                cboSupplier.Items.Add(s);
            cboSupplier.SelectedIndex = 0;
        }

        /// <summary>Loads the saved units list into the editable Unit combo, then
        /// (re)selects a wanted value — or refreshes the list while keeping the
        /// current selection.</summary>
        private void LoadUnits(string selectName = null)
        {
            // When no name is passed, the combo's current text is kept, so a refresh does not lose
            // what the user typed.
            string keep = selectName ?? cboUnit.Text ?? "";
            cboUnit.Items.Clear();
            foreach (var u in Database.ListUnits())
                cboUnit.Items.Add(u.Name);

            if (!string.IsNullOrEmpty(keep))
            {
                // The combo is free-text. A unit that is not in the saved list, such as one read
                // from an older product, is kept as plain text instead of being dropped. With
                // nothing to keep, the first saved unit is picked.
                int idx = cboUnit.Items.IndexOf(keep);
                if (idx >= 0) cboUnit.SelectedIndex = idx;
                else cboUnit.Text = keep;   // free-text value (e.g. came from a product) — kept
            }
            else if (cboUnit.Items.Count > 0)
            {
                cboUnit.SelectedIndex = 0;
            }
        }

        /// <summary>Asks for a new unit name, saves it to the database so it joins
        /// the dropdown list (available to every product), then selects it.</summary>
        private void BtnAddUnit_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog or leaving it blank does nothing.
            string name = Theme.ShowInputDialog(this, "أدخل اسم الوحدة الجديدة:", "إضافة وحدة", "");
            if (string.IsNullOrWhiteSpace(name)) return;

            try
            {
                Database.SaveUnit(name);
                // The trimmed name is used to reselect, so "  box " is found as "box" in the
                // reloaded list.
                LoadUnits(name.Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر إضافة الوحدة:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        /// <summary>
        /// The full, unfiltered product list from the last reload. The view filter, search,
        /// duplicate-barcode checks and CSV export all read it, so it goes stale between reloads.
        /// </summary>
        private List<Product> _allProducts = new List<Product>();

        private void ReloadGrid()
        {
            // Reloading replaces the cache, rebinds the grid through the current filter and
            // search, and refreshes the counters, in that order.
            _allProducts = Database.ListProducts();
            ApplyProductFilter();
            RefreshStats();
        }

        /// <summary>Refreshes the stat cards (counts).</summary>
        private void RefreshStats()
        {
            // The counters come from separate database counts, not from the cached or filtered
            // lists, so they show totals whatever search or filter is active.
            statCategoriesNum.Text = Database.CountCategoriesTotal().ToString();
            statProductsNum.Text = Database.CountProductsTotal().ToString();
            statOutNum.Text = Database.CountOutOfStock().ToString();
            statExpiredNum.Text = Database.CountExpired().ToString();
        }

        /// <summary>One font for the row numbers, however often the grid is rebound.</summary>
        private static readonly Font RowNumberFont = new Font("Tahoma", 10f, FontStyle.Bold);

        /// <summary>Narrows <c>_allProducts</c> by the selected view filter, then searches it by Code (or Name)
        /// and rebinds the grid to whatever matches.</summary>
        private void ApplyProductFilter()
        {
            // The null-conditional guards cover calls made before InitializeComponent has created
            // the search box or the filter combo.
            string term = (txtSearchProduct?.Text ?? "").Trim();
            int filter = cmbFilter?.SelectedIndex ?? 0;
            DateTime today = DateTime.Today;
            DateTime soonCutoff = today.AddDays(7);
            IEnumerable<Product> pool = _allProducts;
            // Filter indexes follow the combo items: 0 all, 1 out of stock, 2 expired, 3 expiring
            // within seven days. Any other index keeps the whole list.
            switch (filter)
            {
                case 1: // out of stock
                    // Products marked as not tracking quantity never count as out of stock, even
                    // with quantity 0.
                    pool = _allProducts.FindAll(p => !p.AllowNoQty && p.Quantity <= 0);
                    break;
                case 2: // expired
                    // Expiry dates that are empty or cannot be parsed are left out of both date
                    // filters, never counted as expired.
                    pool = _allProducts.FindAll(p =>
                        !string.IsNullOrEmpty(p.ExpiryDate) && DateTime.TryParse(p.ExpiryDate, out DateTime d) && d < today);
                    break;
                case 3: // expiring within 7 days
                    pool = _allProducts.FindAll(p =>
                        !string.IsNullOrEmpty(p.ExpiryDate) && DateTime.TryParse(p.ExpiryDate, out DateTime d) && d >= today && d <= soonCutoff);
                    break;
            }

            // The search is a case-insensitive prefix match on barcode or name. "12" matches
            // barcode "1234" but not "5123".
            List<Product> filtered = term.Length == 0
                ? new List<Product>(pool)
                : new List<Product>(pool).FindAll(p =>
                    (p.Barcode != null && p.Barcode.StartsWith(term, StringComparison.OrdinalIgnoreCase)) ||
                    (p.Name != null && p.Name.StartsWith(term, StringComparison.OrdinalIgnoreCase)));
            // A fresh BindingList is bound each time. Column headers, hidden columns and the
            // row-number header are reapplied after every rebind.
            _list = new BindingList<Product>(filtered);
            grid.DataSource = _list;
            if (grid.Columns.Count > 0)
            {
                if (grid.Columns.Contains("Id")) grid.Columns["Id"].Visible = false;
                grid.Columns["Barcode"].HeaderText = "الباركود";
                grid.Columns["Name"].HeaderText = "الاسم";
                if (grid.Columns.Contains("CategoryName")) grid.Columns["CategoryName"].HeaderText = "القسم";
                grid.Columns["SupplierName"].HeaderText = "المورد";
                grid.Columns["CostPrice"].HeaderText = "التكلفة";
                grid.Columns["SellPrice"].HeaderText = "البيع";
                grid.Columns["Quantity"].HeaderText = "الكمية";
                grid.Columns["Unit"].HeaderText = "الوحدة";
                if (grid.Columns.Contains("SupplierId")) grid.Columns["SupplierId"].Visible = false;
                if (grid.Columns.Contains("CategoryId")) grid.Columns["CategoryId"].Visible = false;
                if (grid.Columns.Contains("Notes")) grid.Columns["Notes"].Visible = false;
                if (grid.Columns.Contains("AllowNoQty")) grid.Columns["AllowNoQty"].Visible = false;
                if (grid.Columns.Contains("IsTaxable")) grid.Columns["IsTaxable"].HeaderText = "ضريبة";
                if (grid.Columns.Contains("ExpiryDate")) grid.Columns["ExpiryDate"].HeaderText = "تاريخ الانتهاء";
                if (grid.Columns.Contains("ImagePath")) grid.Columns["ImagePath"].Visible = false;
                if (grid.Columns.Contains("DiscountValue")) grid.Columns["DiscountValue"].HeaderText = "الخصم %";
                if (grid.Columns.Contains("DiscountType")) grid.Columns["DiscountType"].Visible = false;
                if (grid.Columns.Contains("DiscountFrom")) grid.Columns["DiscountFrom"].Visible = false;
                if (grid.Columns.Contains("DiscountTo")) grid.Columns["DiscountTo"].Visible = false;

                // Row-number column drawn in the grid's own row header.
                grid.RowHeadersVisible = true;
                grid.RowHeadersWidth = 56;
                grid.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                grid.RowHeadersDefaultCellStyle.Font = RowNumberFont;
                grid.RowHeadersDefaultCellStyle.BackColor = Theme.SidebarBg; // different visual style from column headers
                grid.TopLeftHeaderCell.Value = "م.";
                // Unsubscribing before subscribing keeps exactly one RowPostPaint handler, even
                // though this method runs on every keystroke in the search box.
                grid.RowPostPaint -= Grid_RowPostPaint;
                grid.RowPostPaint += Grid_RowPostPaint;
            }
        }

        private void Grid_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            // Row numbers count the visible, filtered rows from 1. They are not product Ids.
            string idx = (e.RowIndex + 1).ToString();
            // Column index -1 asks the grid for the row-header cell. An empty rectangle means that
            // header is not currently on screen, so nothing is drawn.
            Rectangle rect = grid.GetCellDisplayRectangle(-1 /* the row-header column */, e.RowIndex, true);
            if (rect.Width == 0 || rect.Height == 0) return;
            TextRenderer.DrawText(e.Graphics, idx, grid.RowHeadersDefaultCellStyle.Font,
                                  rect, Theme.TextFg,
                                  TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        // ---------- Events ----------

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            // A change with no bound row, such as after clearing, or any change in edit mode (a row
            // click, or a search that rebinds the grid) leaves the form as it is and only updates
            // the buttons.
            Product p = grid.CurrentRow?.DataBoundItem as Product;
            if (p != null && !_isEditMode) FillFormFrom(p);
            RefreshButtonStates();
        }

        private void FillFormFrom(Product p)
        {
            // A separate copy is edited, so typing never changes the Product bound to the grid.
            // Image changes and Save write into this copy, and its Id decides which row Save and
            // the duplicate check refer to.
            _editing = new Product
            {
                Id = p.Id,
                Barcode = p.Barcode,
                Name = p.Name,
                SupplierId = p.SupplierId,
                CostPrice = p.CostPrice,
                SellPrice = p.SellPrice,
                Quantity = p.Quantity,
                Unit = p.Unit,
                Notes = p.Notes,
                AllowNoQty = p.AllowNoQty,
                ExpiryDate = p.ExpiryDate,
                ImagePath = p.ImagePath,
                CategoryId = p.CategoryId,
                CategoryName = p.CategoryName,
                IsTaxable = p.IsTaxable,
                DiscountValue = p.DiscountValue,
                DiscountType = p.DiscountType,
                DiscountFrom = p.DiscountFrom,
                DiscountTo = p.DiscountTo
            };

            txtBarcode.Text = p.Barcode;
            txtName.Text = p.Name;
            txtNotes.Text = p.Notes;
            cboUnit.Text = p.Unit ?? "";
            // NumericUpDown throws ArgumentOutOfRangeException when Value is outside its range, so
            // values are clamped first. A quantity of -3 loads as 0, and a cost of 2,000,000 loads
            // as 999999.
            numCost.Value = (decimal)Math.Min(999999, Math.Max(0, p.CostPrice));
            numSell.Value = (decimal)Math.Min(999999, Math.Max(0, p.SellPrice));
            numQty.Value = (decimal)Math.Min(999999, Math.Max(0, p.Quantity));
            chkNoQty.Checked = p.AllowNoQty;
            numQty.Enabled = !p.AllowNoQty;
            chkTaxable.Checked = p.IsTaxable;
            // Dates are stored as text. An empty or unparsable value leaves the picker unchecked
            // and resets it to today, so ticking it later starts from today.
            if (!string.IsNullOrEmpty(p.ExpiryDate) && DateTime.TryParse(p.ExpiryDate, out DateTime ed))
            {
                dtExpiry.Value = ed;
                dtExpiry.Checked = true;
            }
            else
            {
                dtExpiry.Checked = false;
                dtExpiry.Value = DateTime.Today;
            }

            // select supplier
            int sidx = 0;
            // A supplier Id missing from the combo, or a null one, falls back to index 0, the
            // placeholder.
            if (p.SupplierId != null)
            {
                for (int i = 0; i < cboSupplier.Items.Count; i++)
                {
                    if (cboSupplier.Items[i] is Supplier s && s.Id == p.SupplierId.Value)
                    { sidx = i; break; }
                }
            }
            cboSupplier.SelectedIndex = sidx;

            // select category
            int cidx = 0;
            if (p.CategoryId != null)
            {
                for (int i = 0; i < cboCategory.Items.Count; i++)
                {
                    if (cboCategory.Items[i] is Category c && c.Id == p.CategoryId.Value)
                    { cidx = i; break; }
                }
            }
            // The category works the same way: an unknown or null Id falls back to the
            // placeholder, which makes the category check fail in edit mode.
            cboCategory.SelectedIndex = cidx;

            // load image preview
            LoadImagePreview();

            // ---- Discount + fixed date range ----
            numDiscount.Value = (decimal)Math.Min((double)numDiscount.Maximum, Math.Max(0, p.DiscountValue));
            // The discount dates follow the expiry pattern. An unchecked "to" picker is reset to
            // one month ahead so that ticking it gives a forward range.
            if (!string.IsNullOrEmpty(p.DiscountFrom) && DateTime.TryParse(p.DiscountFrom, out DateTime df))
                { dtDiscountFrom.Value = df; dtDiscountFrom.Checked = true; }
            else { dtDiscountFrom.Checked = false; dtDiscountFrom.Value = DateTime.Today; }
            if (!string.IsNullOrEmpty(p.DiscountTo) && DateTime.TryParse(p.DiscountTo, out DateTime dt))
                { dtDiscountTo.Value = dt; dtDiscountTo.Checked = true; }
            else { dtDiscountTo.Checked = false; dtDiscountTo.Value = DateTime.Today.AddMonths(1); }

            grpEdit.Text = "بيانات المنتج: " + p.Name;
            btnSave.Text = "حفظ";
        }

        private void ClearForm()
        {
            // A new working copy with the default unit and no Id, which is what the next Save
            // treats as an unsaved product.
            _editing = new Product { Unit = "حبة" };
            txtBarcode.Text = txtName.Text = txtNotes.Text = "";
            numCost.Value = numSell.Value = numQty.Value = 0;
            // This needs the placeholder items at index 0, so the combos must already be loaded.
            cboSupplier.SelectedIndex = 0;
            cboCategory.SelectedIndex = 0;
            cboUnit.Text = "حبة";
            chkNoQty.Checked = false;
            numQty.Enabled = true;
            chkTaxable.Checked = true;
            dtExpiry.Checked = false;
            dtExpiry.Value = DateTime.Today;
            numDiscount.Value = 0;
            dtDiscountFrom.Checked = false; dtDiscountFrom.Value = DateTime.Today;
            dtDiscountTo.Checked = false; dtDiscountTo.Value = DateTime.Today.AddMonths(1);
            // The old preview bitmap is disposed before it is dropped so its GDI handle is
            // released. The Invalidate that follows makes the paint handler draw the empty
            // placeholder.
            picImage.Image?.Dispose();
            picImage.Image = null;
            picImage.Invalidate();
            grpEdit.Text = "إضافة منتج جديد";
            btnSave.Text = "حفظ";
            txtBarcode.Focus();
        }

        /// <summary>Loads the saved image (if any) from disk into the preview box, or
        /// leaves it blank if missing/broken, then repaints the box.</summary>
        private void LoadImagePreview()
        {
            picImage.Image?.Dispose();
            picImage.Image = null;

            // A missing path or file simply leaves the preview empty.
            if (!string.IsNullOrEmpty(_editing.ImagePath) && File.Exists(_editing.ImagePath))
            {
                try
                {
                    // Copying into a new Bitmap lets both streams close, so the image file is not
                    // kept open after loading and can later be overwritten.
                    using (var fs = new FileStream(_editing.ImagePath, FileMode.Open, FileAccess.Read))
                    using (var img = Image.FromStream(fs))
                        picImage.Image = new Bitmap(img);
                }
                catch { /* file isn't a valid image — show placeholder */ }
            }
            picImage.Invalidate();
        }

        /// <summary>Placeholder for the PictureBox while no image is loaded — an
        /// anti-aliased outline icon with a "no image" caption.</summary>
        private void PicImage_Paint(object sender, PaintEventArgs e)
        {
            // The placeholder is drawn only when there is no image. A real image is painted by the
            // PictureBox itself.
            if (picImage.Image != null) return;   // a real image is showing — nothing to draw

            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Rectangle r = picImage.ClientRectangle;
            g.Clear(Color.FromArgb(245, 245, 245));

            // Outlined square (the "no image" icon), crisp 2px pen.
            int pad = 18;
            using (var pen = new Pen(Color.FromArgb(140, 140, 140), 2f))
            {
                // For a 118×88 client area, the square runs from (18,24) to (100,56), with its
                // divider at y 38. The 14-pixel gap at the bottom leaves room for the caption.
                Rectangle sq = Rectangle.FromLTRB(pad, pad + 6, r.Right - pad, r.Bottom - pad - 14);
                g.DrawRectangle(pen, sq);
                g.DrawLine(pen, sq.Left, sq.Top + 14, sq.Right, sq.Top + 14);          // horizontal divider
                g.DrawLine(pen, (sq.Left + sq.Right) / 2, sq.Top, (sq.Left + sq.Right) / 2, sq.Top + 14); // vertical stem
            }

            // Caption centred along the bottom edge.
            using (var f = new Font("Tahoma", 8f, FontStyle.Regular))
            using (var b = new SolidBrush(Color.FromArgb(110, 110, 110)))
            {
                string cap = "لا توجد صورة";
                SizeF sz = g.MeasureString(cap, f);
                g.DrawString(cap, f, b, (r.Width - sz.Width) / 2f, r.Bottom - sz.Height - 2f);
            }
        }

        private void BtnBrowseImage_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog
            {
                Title = "اختر صورة المنتج",
                Filter = "الصور (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|كل الملفات|*.*",
                CheckFileExists = true
            })
            {
                if (ofd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Images are copied into a product_images folder next to the executable. The
                    // product then points at the copy, not at the file the user picked.
                    string imagesDir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? ".", "product_images");
                    Directory.CreateDirectory(imagesDir);
                    string ext = Path.GetExtension(ofd.FileName);
                    // The timestamp runs to milliseconds, for example
                    // product_20250101_093015123.jpg. The original extension is kept.
                    string fileName = $"product_{DateTime.Now:yyyyMMdd_HHmmssfff}{ext}";
                    string destPath = Path.Combine(imagesDir, fileName);

                    // The current preview is released before the copy, so an earlier copy loaded
                    // here is not still held.
                    picImage.Image?.Dispose();
                    picImage.Image = null;

                    File.Copy(ofd.FileName, destPath, overwrite: true);
                    // Only the working copy changes here. The path reaches the database on Save,
                    // and cancelling leaves the copied file on disk without any product pointing
                    // to it.
                    _editing.ImagePath = destPath;
                    LoadImagePreview();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "تعذّر نسخ الصورة:\n" + ex.Message, "خطأ",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
            }
        }

        private void BtnClearImage_Click(object sender, EventArgs e)
        {
            // This clears the path in the working copy only. The copied image file stays on disk.
            _editing.ImagePath = "";
            picImage.Image?.Dispose();
            picImage.Image = null;
            picImage.Invalidate();
        }

        private void ChkNoQty_CheckedChanged(object sender, EventArgs e)
        {
            numQty.Enabled = !chkNoQty.Checked;
            // Ticking the box forces the quantity to 0, and Save also stores 0 for products that
            // do not track quantity.
            if (chkNoQty.Checked) numQty.Value = 0;
        }

        private void BtnNew_Click(object sender, EventArgs e)
        {
            // The selection is cleared first, so the row that was selected stays out of the form
            // while ClearForm resets it for a new product.
            grid.ClearSelection();
            ClearForm();
            SetEditMode(true);
            txtBarcode.Focus();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // ---------- Required-field check.
            string name = (txtName.Text ?? "").Trim();
            // Required fields are checked before the barcode. If both fail, only the
            // missing-fields message is shown, and focus goes to the first missing field: name,
            // then category.
            string barcode = (txtBarcode.Text ?? "").Trim();
            bool cat = cboCategory.SelectedItem is Category cc && cc.Id > 0;
            var missing = new List<string>();
            if (string.IsNullOrEmpty(name)) missing.Add("• اسم المنتج");
            if (!cat) missing.Add("• القسم");
            // --- Barcode must NOT repeat on a different product (always enforced).
            // (Editing the same product's own barcode is allowed — same Id.)
            string bcErr = null;
            if (!string.IsNullOrEmpty(barcode))
            {
                // Same rule as ValidateFields: trimmed, case-insensitive, and skipping the
                // product's own Id. It repeats here because a Save click can arrive without the
                // live check having run.
                var dup = _allProducts.Find(p =>
                    p.Barcode != null &&
                    string.Equals(p.Barcode.Trim(), barcode, StringComparison.OrdinalIgnoreCase) &&
                    p.Id != _editing.Id);
                if (dup != null)
                    bcErr = "الباركود \"" + barcode + "\" مستخدم مسبقاً للمنتج: " + dup.Name;
            }

            if (missing.Count > 0)
            {
                System.Media.SystemSounds.Exclamation.Play();
                MessageBox.Show(this, "حقول مطلوبة ناقصة:\n\n" + string.Join("\n", missing),
                    "تنبيه — حقول ناقصة", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                if (string.IsNullOrEmpty(name)) txtName.Focus();
                else if (!cat) cboCategory.Focus();
                return;
            }

            if (bcErr != null)
            {
                System.Media.SystemSounds.Hand.Play();
                MessageBox.Show(this, bcErr,
                    "خطأ — باركود مكرر", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                txtBarcode.Focus();
                txtBarcode.SelectAll();
                return;
            }

            _editing.Barcode = barcode;
            _editing.Name = name;
            // An empty unit falls back to the default unit text, so a product is never saved
            // without a unit.
            _editing.Unit = string.IsNullOrWhiteSpace(cboUnit.Text) ? "حبة" : cboUnit.Text.Trim();
            _editing.Notes = (txtNotes.Text ?? "").Trim();
            _editing.CostPrice = (double)numCost.Value;
            _editing.SellPrice = (double)numSell.Value;
            // Products that do not track quantity always store 0, whatever the disabled box shows.
            _editing.Quantity = chkNoQty.Checked ? 0 : (double)numQty.Value;
            _editing.AllowNoQty = chkNoQty.Checked;
            // Dates are written as invariant yyyy-MM-dd, or as empty text when unchecked. That is
            // the form the date filters and FillFormFrom parse back.
            _editing.ExpiryDate = dtExpiry.Checked ? dtExpiry.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
            // Picking a placeholder (Id 0) stores null, not 0.
            _editing.SupplierId = cboSupplier.SelectedItem is Supplier s && s.Id > 0 ? s.Id : (int?)null;
            _editing.CategoryId = cboCategory.SelectedItem is Category c && c.Id > 0 ? c.Id : (int?)null;
            _editing.IsTaxable = chkTaxable.Checked;
            _editing.DiscountValue = (double)numDiscount.Value;
            // The discount is always stored as a percentage from 0 to 100, limited by
            // numDiscount's range.
            _editing.DiscountType = "%";
            _editing.DiscountFrom = dtDiscountFrom.Checked ? dtDiscountFrom.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";
            _editing.DiscountTo = dtDiscountTo.Checked ? dtDiscountTo.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "";

            // Persist the unit (if one was typed) so it shows up in the dropdown everywhere next time.
            if (!string.IsNullOrEmpty(_editing.Unit))
            {
                // A failure to save the unit is ignored, so the product save below still runs.
                try { Database.SaveUnit(_editing.Unit); } catch { /* list is optional — don't block the product save */ }
            }

            try
            {
                Database.SaveProduct(_editing);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحفظ:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                // On failure the form stays in edit mode with its values, so the user can correct
                // them and try again.
                return;
            }

            // The units are reloaded before ClearForm. LoadUnits keeps the combo's current text,
            // and ClearForm then resets it to the default.
            ReloadGrid();
            LoadUnits();   // the dropdown may have just gained a new unit from above
            ClearForm();
            SetEditMode(false);
            Toast.Show(this, "تم حفظ بيانات المنتج بنجاح  ✔", true, 2800);
        }

        private void TxtSearchProduct_TextChanged(object sender, EventArgs e) => ApplyProductFilter();

        private void BtnExportCsv_Click(object sender, EventArgs e)
        {
            using (var sfd = new SaveFileDialog
            {
                Title = "تصدير المنتجات إلى Excel (CSV)",
                Filter = "ملف Excel CSV (*.csv)|*.csv",
                FileName = $"products_{DateTime.Now:yyyyMMdd_HHmm}.csv"
            })
            {
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    var sb = new StringBuilder();
                    // The header row uses CsvHeaders, the same 13 columns import expects by
                    // position. Discount fields and the image path are not part of the file.
                    sb.AppendLine(string.Join(",", CsvHeaders));
                    // The whole cached list is exported, not the filtered grid view.
                    foreach (var p in _allProducts)
                    {
                        // Numbers use the invariant culture, so decimals always use a dot and
                        // never a comma that would split the cell. ParseD reads them back the same
                        // way.
                        sb.AppendLine(string.Join(",", new[]
                        {
                            p.Id.ToString(),
                            QuoteCsvCell(p.Barcode),
                            QuoteCsvCell(p.Name),
                            QuoteCsvCell(p.CategoryName),
                            QuoteCsvCell(p.SupplierName),
                            p.CostPrice.ToString(CultureInfo.InvariantCulture),
                            p.SellPrice.ToString(CultureInfo.InvariantCulture),
                            p.Quantity.ToString(CultureInfo.InvariantCulture),
                            QuoteCsvCell(p.Unit),
                            p.IsTaxable ? "1" : "0",
                            p.AllowNoQty ? "1" : "0",
                            QuoteCsvCell(p.ExpiryDate),
                            QuoteCsvCell(p.Notes)
                        }));
                    }
                    // The byte-order mark makes the file read as UTF-8. Import reads it back with
                    // Encoding.UTF8, which skips that mark.
                    File.WriteAllText(sfd.FileName, sb.ToString(), new UTF8Encoding(true));   // UTF-8 BOM so Excel shows Arabic right
                    MessageBox.Show(this, $"تم تصدير {_allProducts.Count} منتج إلى:\n{sfd.FileName}", "تصدير",
                        MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "تعذّر التصدير:\n" + ex.Message, "خطأ",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
            }
        }

        private void BtnImportCsv_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog
            {
                Title = "استيراد منتجات من Excel (CSV)",
                Filter = "ملف Excel CSV (*.csv)|*.csv"
            })
            {
                if (ofd.ShowDialog(this) != DialogResult.OK) return;
                int added = 0, updated = 0, skipped = 0;
                try
                {
                    string[] lines = File.ReadAllLines(ofd.FileName, Encoding.UTF8);
                    // A file with only a header line, or nothing at all, is reported and stops
                    // here.
                    if (lines.Length < 2)
                    {
                        MessageBox.Show(this, "الملف فارغ أو يحتوي عنواناً فقط.", "استيراد", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                        return;
                    }

                    // remember categories/suppliers by display name → id
                    var existingCats = Database.ListCategories();
                    var existingSups = Database.ListSuppliers();

                    for (int i = 1; i < lines.Length; i++)
                    {
                        string line = lines[i];
                        // A quoted cell may hold line breaks (notes): while a quote is left open, the
                        // record goes on in the next line.
                        while (line.Split('"').Length % 2 == 0 && i + 1 < lines.Length) line += Environment.NewLine + lines[++i];
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        var f = ParseCsvLine(line);
                        // Rows with fewer than 13 cells are counted as skipped. Extra cells past
                        // the 13th are ignored.
                        if (f.Count < CsvHeaders.Length) { skipped++; continue; }

                        // A missing or non-numeric ID, or one no saved product has, becomes 0, so that
                        // row is counted as added, not updated.
                        int.TryParse(f[0], out int id);
                        string catName = (f[3] ?? "").Trim();
                        string supName = (f[4] ?? "").Trim();
                        int? catId = null, supId = null;
                        if (!string.IsNullOrEmpty(catName))
                        {
                            // Names are matched exactly and are case-sensitive after trimming the
                            // cell.
                            var ec = existingCats.Find(c => c.Name == catName);
                            if (ec != null) catId = ec.Id;
                        }
                        if (!string.IsNullOrEmpty(supName))
                        {
                            var es = existingSups.Find(s => s.Name == supName);
                            if (es != null) supId = es.Id;
                        }
                        // Unknown category names are created. The list is then reloaded so later
                        // rows with the same name reuse the new Id and do not create it again.
                        // Unknown supplier names are not created: they leave the supplier empty.
                        if (catId == null && !string.IsNullOrEmpty(catName))
                        {
                            // auto-create a category row so the user doesn't have to retype them on every import
                            catId = Database.SaveCategory(catName);
                            existingCats = Database.ListCategories();
                        }

                        // The file has no image or discount columns, so a saved product keeps its own.
                        var old = _allProducts.Find(x => x.Id == id);
                        var p = new Product
                        {
                            Id = old?.Id ?? 0,
                            Barcode = f[1] ?? "",
                            Name = f[2] ?? "",
                            CategoryId = catId,
                            SupplierId = supId,
                            CostPrice = ParseD(f[5]),
                            SellPrice = ParseD(f[6]),
                            Quantity = ParseD(f[7]),
                            Unit = string.IsNullOrWhiteSpace(f[8]) ? "حبة" : f[8].Trim(),
                            IsTaxable = (f[9] ?? "1") != "0",
                            AllowNoQty = (f[10] ?? "0") == "1",
                            ExpiryDate = f[11] ?? "",
                            Notes = f[12] ?? "",
                            ImagePath = old?.ImagePath ?? "",
                            DiscountValue = old?.DiscountValue ?? 0,
                            DiscountType = old?.DiscountType ?? "%",
                            DiscountFrom = old?.DiscountFrom ?? "",
                            DiscountTo = old?.DiscountTo ?? ""
                        };
                        // A blank name skips the row. The check runs after the category lookup, so
                        // a category named on such a row may already have been created.
                        if (string.IsNullOrWhiteSpace(p.Name)) { skipped++; continue; }
                        // A row counts as updated when its ID is a saved product's, and as added
                        // otherwise.
                        bool existed = p.Id != 0;
                        // A barcode another product has is refused, and that row counts as skipped.
                        if (Database.SaveProduct(p) == 0) { skipped++; continue; }
                        if (existed) updated++; else added++;
                    }
                    // The categories and the grid reload once after all rows, so new categories can
                    // be chosen. An exception inside the loop skips this and shows the error
                    // message, not the summary.
                    LoadCategories();
                    ReloadGrid();
                    MessageBox.Show(this, $"تم استيراد {added + updated} منتج\n"
                                        + $"   • جديد:   {added}\n"
                                        + $"   • محدّث:  {updated}\n"
                                        + (skipped > 0 ? $"   • متخطّى: {skipped}\n" : ""),
                        "استيراد", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "تعذّر الاستيراد:\n" + ex.Message, "خطأ",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
            }
        }

        /// <summary>Quote a cell for CSV (wraps in quotes, escapes embedded quotes).</summary>
        private static string QuoteCsvCell(string s)
        {
            s = s ?? "";
            // Only cells containing a comma, quote or line break are wrapped. For example, say
            // "hi" becomes "say ""hi""", and a,b becomes "a,b".
            if (s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0)
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        /// <summary>Split one CSV line into cells, handling quoted cells with embedded commas and doubled quotes.</summary>
        private static List<string> ParseCsvLine(string line)
        {
            var f = new List<string>();
            var sb = new StringBuilder();
            // Tracks whether the parser is inside a quoted cell. A comma only ends a cell when
            // this is false.
            bool inQ = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQ)
                {
                    if (c == '"')
                    {
                        // Inside quotes, a doubled quote is one literal quote and a single quote
                        // closes the quoted part. "a,""b""",c parses to [a,"b"] and [c].
                        if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                        else inQ = false;
                    }
                    else sb.Append(c);
                }
                else
                {
                    if (c == ',') { f.Add(sb.ToString()); sb.Clear(); }
                    else if (c == '"') inQ = true;
                    else sb.Append(c);
                }
            }
            // The last cell is added after the loop, so a line ending in a comma yields an empty
            // final cell, and an empty line yields one empty cell.
            f.Add(sb.ToString());
            return f;
        }

        private static double ParseD(string s)
        {
            // The invariant culture with NumberStyles.Any accepts values such as 1,234.5 as
            // 1234.5. Anything that does not parse, including null, becomes 0.
            if (!double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double v)) return 0;
            return v;
        }

        private void BtnPrintLabel_Click(object sender, EventArgs e)
        {
            Product p = grid.CurrentRow?.DataBoundItem as Product;
            // Rows with Id 0 have never been saved, so they are refused just like having no
            // selection.
            if (p == null || p.Id == 0)
            {
                MessageBox.Show(this, "اختر منتجاً من القائمة أولاً.", "طباعة ملصق", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            string raw = Theme.ShowInputDialog(this, $"عدد النسخ من ملصق \"{p.Name}\":", "طباعة ملصق", "1");
            if (string.IsNullOrWhiteSpace(raw)) return;
            // The copy count must be a whole number from 1 to 500. An empty or cancelled dialog
            // exits silently before this check.
            if (!int.TryParse(raw.Trim(), out int copies) || copies <= 0 || copies > 500)
            {
                MessageBox.Show(this, "أدخل عدد نسخ صحيح بين 1 و 500.", "طباعة ملصق", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            try
            {
                LabelPrinter.Print(this, p, copies);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر فتح المعاينة:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            Product p = grid.CurrentRow?.DataBoundItem as Product;
            // No selection, or an unsaved row, returns without a message.
            if (p == null || p.Id <= 0) return;
            // The default button is the second one, No, so pressing Enter does not delete.
            if (MessageBox.Show(this, "حذف المنتج \"" + p.Name + "\"؟", "تأكيد",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;
            try
            {
                Database.DeleteProduct(p.Id);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحذف:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // After deleting, the cache and counters are reloaded and the form returns to a
            // cleared, read-only state.
            ReloadGrid();
            ClearForm();
            SetEditMode(false);
        }
    }
}
