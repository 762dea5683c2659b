/*
 * Builds a fixed-size dialog with two panels that share one content area: a grid of check boxes
 * with one per permission and group, and a per-employee list where each permission has a three-way
 * drop-down. InitializeComponent creates every control up front and keeps the check boxes and
 * drop-downs in arrays indexed by position in Perm.All, and by position in Employee.Groups for
 * grid columns. OnLoad then fills those controls from Database. Saving the grid writes the ticked
 * keys of every group, while saving the employee tab writes only rows set to grant or withdraw.
 * SwitchTab picks which panel and which save button are visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// إدارة الصلاحيات — تبويبتان:
    ///   1. صلاحيات المجموعات: شبكة المجموعات × الصلاحيات
    ///   2. تخصيص موظف: قائمة منسدلة لكل صلاحية
    /// </summary>
    public class PermissionsForm : Form
    {
        /// <summary>
        /// Zero or less means no employee was requested, so the form opens on the groups tab; the
        /// same greater-than-zero rule filters the employee list.
        /// </summary>
        private readonly int _preselectedEmpId;
        /// <summary>
        /// Mirrors cboEmployee.Items in the same order, so a combo index is also an index into this
        /// list.
        /// </summary>
        private List<Employee> _employees = new List<Employee>();
        /// <summary>
        /// Maps a group name to the set of permission keys it holds; it is reloaded from the
        /// database on each employee selection, so the status column shows what is currently saved.
        /// </summary>
        private Dictionary<string, HashSet<string>> _groupPerms;
        private System.ComponentModel.IContainer components;

        // ── Controls ──────────────────────────────────────────────────────
        private Button btnTabGroups, btnTabEmployee;
        /// <summary>
        /// Both panels occupy the same rectangle below the tab bar; only one is visible at a time.
        /// </summary>
        private Panel  pnlGroups, pnlEmployee;
        private ComboBox cboEmployee;
        private Button btnSaveGroups, btnSaveEmployee, btnClose;

        // Groups grid — stored for event wiring
        private CheckBox[,] _groupChecks;

        // Per-employee combos — stored for event wiring
        private ComboBox[] _empCombos;

        // Layout constants
        private const int ROW_H   = 38;
        /// <summary>
        /// Heights and widths in pixels.
        /// </summary>
        private const int HDR_H   = 38;
        private const int PAD     = 16;
        private const int COL_LABEL_W = 200;
        private const int COL_CHK_W   = 130;
        private const int EMP_SEL_H   = 50;

        public PermissionsForm(int preselectedEmpId = 0)
        {
            _preselectedEmpId = preselectedEmpId;
            // Must run before OnLoad, because loading fills the check-box and drop-down arrays
            // that the build methods create here.
            InitializeComponent();
            this.Icon = Theme.LoadAppIcon();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Groups are loaded before employees because LoadEmployees selects the first employee,
            // which raises SelectedIndexChanged and runs LoadEmployeeOverrides against
            // already-built rows.
            LoadGroupPerms();
            LoadEmployees();
            if (_preselectedEmpId > 0)
            {
                SwitchTab(false);
                // If the id is not in the filtered list, the loop finds nothing and the first
                // employee chosen by LoadEmployees stays selected.
                SelectEmployee(_preselectedEmpId);
            }
            else
            {
                SwitchTab(true);
            }
        }

        // ── Load group perms from DB ──────────────────────────────────────

        private void LoadGroupPerms()
        {
            _groupPerms = Database.GetAllGroupPerms();
            // Rows follow Perm.All order and columns follow Employee.Groups order, the same order
            // BuildGroupsPanel used to fill _groupChecks.
            int pc = Perm.All.Length;
            int gc = Employee.Groups.Length;
            for (int r = 0; r < pc; r++)
            {
                string key = Perm.All[r].Item1;
                for (int c = 0; c < gc; c++)
                {
                    string grp = Employee.Groups[c];
                    if (_groupChecks[r, c] != null)
                    {
                        // A group missing from the dictionary leaves all its boxes unticked, as
                        // does a key absent from its set.
                        _groupChecks[r, c].Checked =
                            _groupPerms.TryGetValue(grp, out var set) && set.Contains(key);
                    }
                }
            }
        }

        // ── Save group perms ──────────────────────────────────────────────

        private void BtnSaveGroups_Click(object sender, EventArgs e)
        {
            int pc = Perm.All.Length;
            int gc = Employee.Groups.Length;
            // Every group is written, including ones the user did not touch; a column with no
            // ticks sends an empty list.
            for (int c = 0; c < gc; c++)
            {
                string grp = Employee.Groups[c];
                var keys = new List<string>();
                for (int r = 0; r < pc; r++)
                    if (_groupChecks[r, c]?.Checked == true)
                        keys.Add(Perm.All[r].Item1);
                Database.SaveGroupPerms(grp, keys);
            }
            System.Media.SystemSounds.Asterisk.Play();
            Toast.Show(this, "تم حفظ صلاحيات المجموعات بنجاح  ✔", true, 2800);
        }

        // ── Load employees ────────────────────────────────────────────────

        private void LoadEmployees()
        {
            // Employees with Id of zero or below are dropped, so they never appear in the selector
            // or the per-employee tab.
            _employees = Database.ListEmployees().Where(em => em.Id > 0).ToList();
            cboEmployee.Items.Clear();
            foreach (var em in _employees)
                cboEmployee.Items.Add(em);
            // Setting SelectedIndex raises SelectedIndexChanged, which immediately fills the rows
            // for the first employee; an empty list leaves every row untouched.
            if (cboEmployee.Items.Count > 0)
                cboEmployee.SelectedIndex = 0;
        }

        /// <summary>
        /// Linear search by Id; selecting a new index loads that employee's rows through the change
        /// handler.
        /// </summary>
        private void SelectEmployee(int empId)
        {
            for (int i = 0; i < _employees.Count; i++)
            {
                if (_employees[i].Id == empId)
                {
                    cboEmployee.SelectedIndex = i;
                    break;
                }
            }
        }

        // ── Employee combo selection changed ──────────────────────────────

        private void CboEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadEmployeeOverrides();
        }

        private void LoadEmployeeOverrides()
        {
            // Returns early when nothing is selected, leaving the rows showing the previous
            // employee.
            if (!(cboEmployee.SelectedItem is Employee emp)) return;

            _groupPerms = Database.GetAllGroupPerms();
            // An employee whose group has no saved entry is treated as having no group
            // permissions, so every status label reads as not enabled.
            var groupSet = _groupPerms.TryGetValue(emp.GroupName, out var gs)
                ? gs
                : new HashSet<string>();

            // Keys present in overrides are set explicitly; keys absent mean the employee follows
            // the group.
            var overrides = Database.GetEmployeePermOverrides(emp.Id);
            int pc = Perm.All.Length;

            for (int r = 0; r < pc; r++)
            {
                string key = Perm.All[r].Item1;

                // update effective-status label
                var rowPanel = FindRowPanel(pnlEmployee, r);
                if (rowPanel != null)
                {
                    var lblEff = rowPanel.Controls.Find("eff_" + r, false);
                    if (lblEff.Length > 0 && lblEff[0] is Label el)
                    {
                        // The status column reflects only the group's grant; the employee's own
                        // override appears in the drop-down, not here.
                        bool fromGroup = groupSet.Contains(key);
                        el.Text = fromGroup ? "مفعل" : "غير مفعل";
                        el.ForeColor = fromGroup
                            ? Color.FromArgb(16, 185, 129)
                            : Color.FromArgb(180, 50, 50);
                    }
                }

                // update combo
                if (_empCombos[r] != null)
                {
                    // true selects index 1 and false selects index 2, the same mapping
                    // BtnSaveEmployee_Click reverses when saving.
                    if (overrides.TryGetValue(key, out bool isGranted))
                        _empCombos[r].SelectedIndex = isGranted ? 1 : 2;
                    else
                        _empCombos[r].SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Locates a row by the status label BuildEmployeePanel named after its index, not by its
        /// position, which scrolling and DPI auto-scaling move.
        /// </summary>
        private Panel FindRowPanel(Panel parent, int rowIndex)
        {
            foreach (Control c in parent.Controls)
            {
                // Only the permission row holding "eff_" + rowIndex matches; the selector row and
                // the header labels hold no such label.
                if (c is Panel p && p.Controls.ContainsKey("eff_" + rowIndex))
                    return p;
            }
            return null;
        }

        // ── Save employee overrides ───────────────────────────────────────

        private void BtnSaveEmployee_Click(object sender, EventArgs e)
        {
            if (!(cboEmployee.SelectedItem is Employee emp)) return;

            int pc = Perm.All.Length;
            // Only grant (true) and withdraw (false) rows are collected; the full dictionary
            // replaces the employee's stored overrides in one call.
            var overrides = new Dictionary<string, bool>();
            for (int r = 0; r < pc; r++)
            {
                if (_empCombos[r] != null)
                {
                    // Index 0 adds nothing, so a row set back to following the group drops out of
                    // the saved overrides.
                    int si = _empCombos[r].SelectedIndex;
                    if (si == 1) overrides[Perm.All[r].Item1] = true;          // منح
                    else if (si == 2) overrides[Perm.All[r].Item1] = false;    // سحب
                    // si == 0 → متابعة المجموعة → no override stored
                }
            }
            Database.SaveEmployeePermOverrides(emp.Id, overrides);
            System.Media.SystemSounds.Asterisk.Play();
            Toast.Show(this, $"تم حفظ تخصيصات الموظف \"{emp.Name}\"  ✔", true, 2800);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the component container; child controls are disposed by the base form.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        // ── Helpers to build reusable widgets ────────────────────────────

        private Button MakeTabBtn(string text, int x)
        {
            // Tab buttons are 220 wide and fill the 46-pixel tab bar height.
            return new Button
            {
                Text = text,
                Font = new Font("Tahoma", 11F, FontStyle.Bold),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Bounds = new Rectangle(x, 0, 220, 46),
            };
        }

        /// <summary>
        /// Header cells share the HDR_H height so rows can start exactly HDR_H below them.
        /// </summary>
        private Label MakeHdrLabel(string text, int x, int y, int w)
        {
            return new Label
            {
                Text = text,
                Font = new Font("Tahoma", 10F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Theme.SidebarBg,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, w, HDR_H),
            };
        }

        private Label MakeRowLabel(string text, int x, int y)
        {
            return new Label
            {
                Text = text,
                Font = Theme.FontLabel,
                ForeColor = Theme.TextFg,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, COL_LABEL_W, ROW_H),
            };
        }

        /// <summary>
        /// Centres a 28-pixel box in a 130-pixel column: with x = 554, boxX = 554 + 51 = 605, and
        /// it sits 5 pixels below the row top.
        /// </summary>
        private CheckBox MakeCheckBox(int x, int y)
        {
            // x param here is the col left edge; CheckBox centered in its column
            const int boxW = 28, boxH = 28;
            int boxX = x + (COL_CHK_W - boxW) / 2;
            return new CheckBox
            {
                Font = Theme.FontInput,
                ForeColor = Theme.TextFg,
                BackColor = Color.Transparent,
                AutoSize = false,
                Width = boxW,
                Height = boxH,
                CheckAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(boxX, y + (ROW_H - boxH) / 2, boxW, boxH),
            };
        }

        /// <summary>
        /// Creates all controls before any data is loaded; the content area is 900 × 620 with a
        /// 60-pixel button bar below it, giving a 900 × 680 client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            const int CONTENT_PANEL_W = 900;
            const int CONTENT_PANEL_H = 620;
            const int TAB_BAR_H = 46;
            const int BTN_BAR_H = 60;

            // ── Tab bar ───────────────────────────────────────────────────
            var tabBar = new Panel
            {
                Bounds = new Rectangle(0, 0, CONTENT_PANEL_W, TAB_BAR_H),
                BackColor = Color.FromArgb(20, 30, 60),
            };

            btnTabGroups = MakeTabBtn("صلاحيات المجموعات", 664);
            btnTabEmployee = MakeTabBtn("تخصيص موظف", 424);
            btnTabGroups.FlatAppearance.BorderColor = Color.FromArgb(59, 130, 246);
            btnTabGroups.FlatAppearance.BorderSize = 2;
            btnTabEmployee.FlatAppearance.BorderColor = Color.FromArgb(100, 116, 139);
            btnTabEmployee.FlatAppearance.BorderSize = 1;
            btnTabGroups.Click += (s, e) => SwitchTab(true);
            btnTabEmployee.Click += (s, e) => SwitchTab(false);

            tabBar.Controls.Add(btnTabGroups);
            tabBar.Controls.Add(btnTabEmployee);

            // Groups panel — scrollable content below the tab bar
            pnlGroups = new Panel
            {
                Bounds    = new Rectangle(0, TAB_BAR_H, CONTENT_PANEL_W, CONTENT_PANEL_H - TAB_BAR_H),
                BackColor = Theme.WindowBg,
                AutoScroll = true,
            };
            BuildGroupsPanel();

            // Employee personalization panel
            pnlEmployee = new Panel
            {
                Bounds = new Rectangle(0, TAB_BAR_H, CONTENT_PANEL_W, CONTENT_PANEL_H - TAB_BAR_H),
                BackColor = Theme.WindowBg,
                AutoScroll = true,
                Visible = false,
            };
            BuildEmployeePanel();

            // Bottom button bar - FIXED height 60px
            var pnlBottom = new Panel
            {
                Bounds = new Rectangle(0, CONTENT_PANEL_H, CONTENT_PANEL_W, BTN_BAR_H),
                BackColor = Theme.SidebarBg,
            };

            // Save Groups
            btnSaveGroups = new Button
            {
                Text = "حفظ صلاحيات المجموعات",
                Font = Theme.FontButton,
                BackColor = Theme.ButtonBg,
                ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(624, 10, 260, 40),
            };
            Theme.StyleSaveButton(btnSaveGroups, "save.png");
            btnSaveGroups.Click += BtnSaveGroups_Click;

            // Save Employee
            btnSaveEmployee = new Button
            {
                Text = "حفظ تخصيص الموظف",
                Font = Theme.FontButton,
                BackColor = Theme.ButtonBg,
                ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(624, 10, 260, 40),
                Visible = false,
            };
            Theme.StyleSaveButton(btnSaveEmployee, "save.png");
            btnSaveEmployee.Click += BtnSaveEmployee_Click;

            // Close
            btnClose = new Button
            {
                Text = "إغلاق",
                Font = Theme.FontButton,
                BackColor = Theme.ButtonBg,
                ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(16, 10, 130, 40),
            };
            Theme.StyleNeutralButton(btnClose, "close.png");
            btnClose.Click += (s, e) => Close();

            pnlBottom.Controls.Add(btnSaveGroups);
            pnlBottom.Controls.Add(btnSaveEmployee);
            pnlBottom.Controls.Add(btnClose);

            // ── Form ──────────────────────────────────────────────────────
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(CONTENT_PANEL_W, CONTENT_PANEL_H + BTN_BAR_H);
            this.BackColor = Theme.WindowBg;
            this.Font = Theme.FontInput;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.RightToLeft = RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "إدارة الصلاحيات";
            Controls.Add(tabBar);
            Controls.Add(pnlGroups);
            Controls.Add(pnlEmployee);
            Controls.Add(pnlBottom);
            this.ResumeLayout(false);
        }

        // ── Build Groups Panel ────────────────────────────────────────────

        private void BuildGroupsPanel()
        {
            // Grid size is fixed here from the lengths of Perm.All and Employee.Groups.
            int pc = Perm.All.Length;
            int gc = Employee.Groups.Length;
            _groupChecks = new CheckBox[pc, gc];

            const int PANEL_W = 900;
            // Column layout (RTL): perm label on right, then the group columns
            // x of label = 900 - 16 - 200 = 684; x of group c = 684 - (c+1)*130

            // Header row
            int headerX = PANEL_W - PAD - COL_LABEL_W;
            pnlGroups.Controls.Add(MakeHdrLabel("الصلاحية", headerX, 0, COL_LABEL_W));
            for (int c = 0; c < gc; c++)
            {
                int gx = headerX - (c + 1) * COL_CHK_W;
                pnlGroups.Controls.Add(MakeHdrLabel(Employee.Groups[c], gx, 0, COL_CHK_W));
            }

            // Rows start directly below header inside scroll container
            for (int r = 0; r < pc; r++)
            {
                // Rows are placed directly under the header; row 0 starts at 38.
                int rowTop = HDR_H + r * ROW_H;
                var rowPanel = new Panel
                {
                    Bounds = new Rectangle(0, rowTop, PANEL_W, ROW_H),
                    BackColor = r % 2 == 0 ? Color.FromArgb(248, 250, 255) : Color.FromArgb(237, 242, 252),
                };
                pnlGroups.Controls.Add(rowPanel);

                // Label and check boxes use coordinates relative to the row panel, so they are
                // placed at y = 0.
                var lbl = MakeRowLabel(Perm.All[r].Item2, PANEL_W - PAD - COL_LABEL_W, 0);
                lbl.BackColor = Color.Transparent;
                rowPanel.Controls.Add(lbl);

                for (int c = 0; c < gc; c++)
                {
                    int gx = PANEL_W - PAD - COL_LABEL_W - (c + 1) * COL_CHK_W;
                    var chk = MakeCheckBox(gx, 0);
                    chk.BackColor = Color.Transparent;
                    _groupChecks[r, c] = chk;
                    rowPanel.Controls.Add(chk);
                }
            }
            // With 10 permissions this is 38 + 380 + 8 = 426, below the 574-pixel panel height, so
            // a scrollbar appears only for longer lists.
            pnlGroups.AutoScrollMinSize = new Size(PANEL_W, HDR_H + pc * ROW_H + 8);
        }

        // ── Build Employee Panel ──────────────────────────────────────────

        private void BuildEmployeePanel()
        {
            int pc = Perm.All.Length;
            // One drop-down per permission, indexed like Perm.All.
            _empCombos = new ComboBox[pc];
            const int PANEL_W = 900;

            // ── Employee selector row — INSIDE pnlEmployee ──────
            var empRow = new Panel
            {
                Bounds = new Rectangle(0, 0, PANEL_W, EMP_SEL_H),
                BackColor = Color.FromArgb(230, 238, 255),
            };

            var lblEmp = new Label
            {
                Text = "الموظف:",
                Font = new Font("Tahoma", 10F, FontStyle.Bold),
                ForeColor = Theme.TextFg,
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.Transparent,
                Bounds = new Rectangle(PANEL_W - PAD - 100, 11, 100, 28),
            };

            // DropDownList restricts the choice to listed employees, so SelectedItem is always an
            // Employee or null.
            cboEmployee = new ComboBox
            {
                Font = Theme.FontInput,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill,
                ForeColor = Theme.TextFg,
                Bounds = new Rectangle(PANEL_W - PAD - 100 - 10 - 340, 11, 340, 28),
            };
            // Wired before any items exist, so the first selection made by LoadEmployees loads
            // that employee's rows.
            cboEmployee.SelectedIndexChanged += CboEmployee_SelectedIndexChanged;

            empRow.Controls.Add(lblEmp);
            empRow.Controls.Add(cboEmployee);
            pnlEmployee.Controls.Add(empRow);

            // ── Header row ────────────────────────────────────────────
            int top = EMP_SEL_H;
            int headerX = PANEL_W - PAD - COL_LABEL_W;
            pnlEmployee.Controls.Add(MakeHdrLabel("الصلاحية", headerX, top, COL_LABEL_W));
            // Columns run leftward from the 684-pixel label column: status at 524 wide 160,
            // override at 354 wide 170.
            pnlEmployee.Controls.Add(MakeHdrLabel("الحالة من المجموعة",
                headerX - 160, top, 160));
            pnlEmployee.Controls.Add(MakeHdrLabel("تخصيص خاص",
                headerX - 160 - 170, top, 170));

            for (int r = 0; r < pc; r++)
            {
                // Rows start below both the 50-pixel selector and the header; row 0 is at 88.
                int rowTop = top + HDR_H + r * ROW_H;
                var rowPanel = new Panel
                {
                    Bounds = new Rectangle(0, rowTop, PANEL_W, ROW_H),
                    BackColor = r % 2 == 0 ? Color.FromArgb(248, 250, 255) : Color.FromArgb(237, 242, 252),
                };
                pnlEmployee.Controls.Add(rowPanel);

                var lbl = MakeRowLabel(Perm.All[r].Item2, PANEL_W - PAD - COL_LABEL_W, 0);
                lbl.BackColor = Color.Transparent;
                rowPanel.Controls.Add(lbl);

                // Effective status label
                var lblEff = new Label
                {
                    Name = "eff_" + r,
                    Font = Theme.FontLabel,
                    ForeColor = Color.FromArgb(80, 100, 130),
                    BackColor = Color.Transparent,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Bounds = new Rectangle(PANEL_W - PAD - COL_LABEL_W - 160, 0, 160, ROW_H),
                };
                rowPanel.Controls.Add(lblEff);

                // Override combo
                var cbo = new ComboBox
                {
                    Font = Theme.FontInput,
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    BackColor = Theme.FieldFill,
                    ForeColor = Theme.TextFg,
                    Bounds = new Rectangle(PANEL_W - PAD - COL_LABEL_W - 160 - 170 + 8, 5, 154, 28),
                };
                // Item order matters: index 0 means follow the group, 1 stores true, 2 stores
                // false when saving.
                cbo.Items.AddRange(new object[] { "متابع المجموعة", "منح الصلاحية", "سحب الصلاحية" });
                cbo.SelectedIndex = 0;
                _empCombos[r] = cbo;
                rowPanel.Controls.Add(cbo);
            }
            // Adds the selector height to the scroll extent so the last row can be scrolled into
            // view.
            pnlEmployee.AutoScrollMinSize = new Size(PANEL_W, top + HDR_H + pc * ROW_H + 8);
        }

        // ── Tab switching: panels, save buttons and tab borders ───────────

        private void SwitchTab(bool showGroups)
        {
            pnlGroups.Visible  = showGroups;
            pnlEmployee.Visible = !showGroups;
            // Both save buttons share one position, so exactly one is shown, matching the visible
            // panel.
            btnSaveGroups.Visible  = showGroups;
            btnSaveEmployee.Visible = !showGroups;

            // Update tab button borders
            btnTabGroups.FlatAppearance.BorderColor  = showGroups ? Color.FromArgb(59, 130, 246) : Color.FromArgb(100, 116, 139);
            // The active tab gets the blue two-pixel border and the other a one-pixel grey border.
            btnTabGroups.FlatAppearance.BorderSize   = showGroups ? 2 : 1;
            btnTabEmployee.FlatAppearance.BorderColor = !showGroups ? Color.FromArgb(59, 130, 246) : Color.FromArgb(100, 116, 139);
            btnTabEmployee.FlatAppearance.BorderSize  = !showGroups ? 2 : 1;
        }
    }
}
