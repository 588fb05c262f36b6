/*
 * Modal dialog for choosing one company activity code from a tree built from ActivitySetupDisplay
 * rows. Categories are the roots, subcategories sit under them and numbered activities are the
 * leaves. The constructor lays out the search box, the tree and the buttons, then calls BuildTree,
 * which also preselects the code passed in. Picking a leaf stores its Tag in SelectedActivityCode,
 * which the caller reads after an OK result. Typing runs ApplyFilter, which highlights and expands
 * matches rather than removing nodes.
 */
using System.Windows.Forms;
using LanreRen.Core.Activity;

namespace LanreRen.Setup;

/// <summary>Scrollable tree picker for the company activity (no height cap).</summary>
internal sealed class SetupActivityPickerDialog : Form
{
    private readonly TreeView _tree = new();
    private readonly TextBox _search = new();
    private readonly Dictionary<TreeNode, string> _nodeCodes = new();

    /// <summary>
    /// Stays null until a leaf is selected or the initial code is found in the tree, and the OK
    /// handler will not close the dialog while it is blank.
    /// </summary>
    public string? SelectedActivityCode { get; private set; }

    public SetupActivityPickerDialog(string? selectedCode)
    {
        Text = $"اختيار نشاط الشركة ({ActivitySetupDisplay.ActivityCount} نشاط مدعوم)";
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
        Font = new Font("Segoe UI", 10F);
        MinimumSize = new Size(520, 560);
        Size = new Size(640, 720);
        StartPosition = FormStartPosition.CenterParent;
        BackColor = Color.White;

        var header = new Panel { Dock = DockStyle.Top, Height = 72, Padding = new Padding(8) };
        var headerLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2 };
        headerLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        headerLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

        var hint = new Label
        {
            Text = $"مرقّمة 1–{ActivitySetupDisplay.ActivityCount} حسب القطاع والمجموعة — انقر مرتين للاختيار.",
            AutoSize = true,
            Dock = DockStyle.Top,
            ForeColor = Color.FromArgb(90, 100, 115),
            Padding = new Padding(0, 0, 0, 6),
        };
        headerLayout.Controls.Add(hint, 0, 0);

        _search.Dock = DockStyle.Fill;
        _search.PlaceholderText = "بحث بالاسم أو الرمز أو الرقم أو القطاع…";
        // The text is trimmed first, so a query of only spaces clears the highlights just as an
        // empty one does.
        _search.TextChanged += (_, _) => ApplyFilter(_search.Text.Trim());
        headerLayout.Controls.Add(_search, 0, 1);

        header.Controls.Add(headerLayout);

        _tree.Dock = DockStyle.Fill;
        _tree.HideSelection = false;
        _tree.BorderStyle = BorderStyle.FixedSingle;
        _tree.FullRowSelect = true;
        _tree.ShowLines = true;
        _tree.ShowPlusMinus = true;
        _tree.AfterSelect += (_, e) =>
        {
            // Category and subcategory nodes carry an empty Tag, so selecting them leaves the
            // previous choice in place.
            var code = e.Node?.Tag as string;
            if (!string.IsNullOrWhiteSpace(code))
                SelectedActivityCode = code;
        };
        _tree.NodeMouseDoubleClick += (_, e) =>
        {
            var code = e.Node?.Tag as string;
            if (!string.IsNullOrWhiteSpace(code))
            {
                SelectedActivityCode = code;
                DialogResult = DialogResult.OK;
                Close();
            }
        };

        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 48,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(8),
        };
        var ok = new Button { Text = "اختيار", DialogResult = DialogResult.OK, AutoSize = true };
        var cancel = new Button { Text = "إلغاء", DialogResult = DialogResult.Cancel, AutoSize = true };
        ok.Click += (_, _) =>
        {
            // The OK button has already set DialogResult to OK when Click fires, and resetting it
            // to None keeps the dialog open.
            if (string.IsNullOrWhiteSpace(SelectedActivityCode))
            {
                MessageBox.Show(this, "اختر نشاطاً من القائمة.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.None;
            }
        };
        buttons.Controls.Add(ok);
        buttons.Controls.Add(cancel);

        // Docked controls are laid out starting from the last one added: the header takes the top,
        // the buttons take the bottom, and the tree, added first, fills what is left.
        Controls.Add(_tree);
        Controls.Add(buttons);
        Controls.Add(header);

        BuildTree(selectedCode);
    }

    private void BuildTree(string? selectedCode)
    {
        _tree.BeginUpdate();
        _tree.Nodes.Clear();
        _nodeCodes.Clear();

        var categoryNodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
        // Only selectable rows are counted, grouped without regard to case to match the category
        // lookup.
        var counts = ActivitySetupDisplay.AllRows()
            .Where(r => r.IsSelectable)
            .GroupBy(r => r.Category, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.OrdinalIgnoreCase);

        TreeNode? selectedNode = null;
        TreeNode? activeSubcategory = null;
        var activityNumber = 0;

        // Rows are read in order and each activity attaches to the most recent subcategory, so the
        // sequence AllRows returns shapes the tree.
        foreach (var row in ActivitySetupDisplay.AllRows())
        {
            switch (row.Kind)
            {
                case ActivitySetupRowKind.Category:
                    activeSubcategory = null;
                    if (!categoryNodes.TryGetValue(row.Category, out var catNode))
                    {
                        var cnt = counts.TryGetValue(row.Category, out var c) ? c : 0;
                        // A category with 12 selectable rows shows its trimmed label, two spaces
                        // and (12), while one with none shows its label unchanged.
                        var title = cnt > 0 ? $"{row.Label.Trim()}  ({cnt})" : row.Label;
                        catNode = new TreeNode(title)
                        {
                            Tag = "",
                            NodeFont = new Font(_tree.Font, FontStyle.Bold),
                        };
                        categoryNodes[row.Category] = catNode;
                        _tree.Nodes.Add(catNode);
                    }

                    break;

                case ActivitySetupRowKind.Subcategory:
                    activeSubcategory = null;
                    // A subcategory whose category has not appeared yet is dropped, and the
                    // activities after it go straight under their category.
                    if (categoryNodes.TryGetValue(row.Category, out var parentCat))
                    {
                        var subNode = new TreeNode(row.Label)
                        {
                            Tag = "",
                            ForeColor = Color.FromArgb(30, 70, 130),
                        };
                        parentCat.Nodes.Add(subNode);
                        activeSubcategory = subNode;
                    }

                    break;

                case ActivitySetupRowKind.Activity:
                    // An activity whose category row never appeared gets a fallback root node
                    // titled through ActivityCategoryCatalog.LabelAr, with no count and no bold
                    // font.
                    if (!categoryNodes.TryGetValue(row.Category, out var catNodeForActivity))
                    {
                        catNodeForActivity = new TreeNode(ActivityCategoryCatalog.LabelAr(row.Category))
                        {
                            Tag = "",
                        };
                        categoryNodes[row.Category] = catNodeForActivity;
                        _tree.Nodes.Add(catNodeForActivity);
                    }

                    // Every activity row is numbered in tree order, so the seventh one reads 007,
                    // two spaces, then its label.
                    activityNumber++;
                    var numberedLabel = $"{activityNumber:000}  {row.Label}";
                    // Together with the next check, an active subcategory becomes the parent for
                    // any Depth of zero or more; a leaf goes under its category only when Depth is
                    // negative or no subcategory is active.
                    var parent = row.Depth > 0 && activeSubcategory is not null
                        ? activeSubcategory
                        : catNodeForActivity;
                    if (row.Depth == 0 && activeSubcategory is not null)
                        parent = activeSubcategory;

                    var actNode = new TreeNode(numberedLabel) { Tag = row.Code };
                    _nodeCodes[actNode] = row.Code;
                    parent.Nodes.Add(actNode);

                    // The match ignores case, and if several rows share the code the last one is
                    // preselected.
                    if (selectedCode is not null &&
                        row.Code.Equals(selectedCode, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedNode = actNode;
                    }

                    break;
            }
        }

        // Expand opens only the root itself, so subcategories start collapsed.
        foreach (TreeNode root in _tree.Nodes)
            root.Expand();

        if (selectedNode is not null)
        {
            _tree.SelectedNode = selectedNode;
            selectedNode.EnsureVisible();
            // The caller's own string is stored, so pressing OK without touching the tree returns
            // the code that was passed in.
            SelectedActivityCode = selectedCode;
        }

        _tree.EndUpdate();
    }

    private void ApplyFilter(string query)
    {
        // An empty query resets every background to white and re-expands the roots, while nodes
        // opened by an earlier search stay open.
        if (string.IsNullOrWhiteSpace(query))
        {
            foreach (TreeNode node in _tree.Nodes)
            {
                SetVisibleRecursive(node, true);
                node.Expand();
            }

            return;
        }

        foreach (TreeNode node in _tree.Nodes)
            FilterNode(node, query);
    }

    private static bool FilterNode(TreeNode node, string query)
    {
        var selfMatch = false;
        // Only nodes with a non-empty code Tag can match themselves, so headers count only through
        // their leaves. Text includes the number prefix, so typing 007 finds the seventh activity.
        if (node.Tag is string code && !string.IsNullOrWhiteSpace(code))
        {
            selfMatch = node.Text.Contains(query, StringComparison.CurrentCultureIgnoreCase)
                || code.Contains(query, StringComparison.OrdinalIgnoreCase);
        }

        var childMatch = false;
        foreach (TreeNode child in node.Nodes)
        {
            // Children are all visited with no early exit, so every node's highlight is refreshed
            // on each keystroke.
            if (FilterNode(child, query))
                childMatch = true;
        }

        var visible = selfMatch || childMatch;
        // Matches turn pale yellow and every other node, including ancestors expanded for a match,
        // turns white. No node is hidden or collapsed here.
        node.BackColor = selfMatch ? Color.FromArgb(255, 249, 196) : Color.White;
        if (visible)
            node.Expand();
        return visible;
    }

    private static void SetVisibleRecursive(TreeNode node, bool visible)
    {
        node.BackColor = Color.White;
        foreach (TreeNode child in node.Nodes)
            SetVisibleRecursive(child, visible);
    }
}
