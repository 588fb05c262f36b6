/*
 * A right-to-left Windows Forms installer window. The constructor fills its fields from a shared
 * SetupOptions. ReadFields copies the fields back into those options before a connection test or
 * an install. RunInstallAsync locks the form, hands the options, a thread-marshalled log and a
 * progress reporter to InstallerEngine.InstallAsync, and on failure opens the form again for
 * another try. With Silent set, the install starts as soon as the window shows, the command-line
 * options are used unread from the fields, and message boxes are skipped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanreRen.Core.Desktop;

namespace LanreRen.Setup;

/// <summary>
/// معالج تثبيت البرنامج: مجلد التثبيت، قاعدة البيانات، الشركة ونشاطها، والمدير.
/// </summary>
internal sealed class SetupForm : Form
{
    /// <summary>
    /// These are the combo's entries; ShowProviderFields compares the normalized selection against
    /// the first.
    /// </summary>
    private static readonly string[] Providers = { "SqlAnywhere", "SqlServer", "MySql" };

    /// <summary>
    /// This is the caller's object: ReadFields writes the edits into it, and the engine and
    /// validator read them from it.
    /// </summary>
    private readonly SetupOptions _options;
    /// <summary>
    /// A two-column grid in which AddRow appends a label and a control per row.
    /// </summary>
    private readonly TableLayoutPanel _fields = new();
    private readonly TextBox _dir = new();
    private readonly ComboBox _provider = new();
    private readonly TextBox _server = new();
    private readonly NumericUpDown _port = new();
    private readonly TextBox _dbName = new();
    private readonly TextBox _dbUser = new();
    private readonly TextBox _dbPassword = new();
    private readonly TextBox _dbaUser = new();
    private readonly TextBox _dbaPassword = new();
    private readonly CheckBox _createNew = new();
    private readonly TextBox _companyName = new();
    private readonly TextBox _companyCode = new();
    private readonly ComboBox _industry = new();
    private readonly TextBox _adminEmail = new();
    private readonly TextBox _adminPassword = new();
    private readonly CheckBox _sampleData = new();
    private readonly CheckBox _activityCoa = new();
    private readonly TextBox _log = new();
    private readonly ProgressBar _progress = new();
    private readonly Label _step = new();
    private readonly Button _test = new();
    private readonly Button _run = new();

    public SetupForm(SetupOptions options)
    {
        _options = options;
        Text = $"تثبيت {WindowsInstallRules.ProductName}";
        Font = new Font("Segoe UI", 10f);
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
        SetupFormChrome.Apply(this, new Size(760, 760), new Size(600, 560));

        var title = new Label
        {
            Text = $"تثبيت {WindowsInstallRules.ProductName} (النظام + قاعدة البيانات + الشركة)",
            Dock = DockStyle.Top,
            Height = 44,
            Font = new Font("Segoe UI", 13f, FontStyle.Bold),
            ForeColor = Color.FromArgb(22, 58, 114),
            TextAlign = ContentAlignment.MiddleRight,
            Padding = new Padding(16, 8, 16, 0),
        };

        _fields.Dock = DockStyle.Fill;
        _fields.AutoScroll = true;
        _fields.ColumnCount = 2;
        _fields.Padding = new Padding(16, 4, 16, 4);
        _fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        _fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

        _dir.Text = options.InstallDirectory;
        AddRow("مجلد التثبيت", WithButton(_dir, "...", BrowseDirectory));

        _provider.DropDownStyle = ComboBoxStyle.DropDownList;
        _provider.Items.AddRange(Providers);
        // The handler is attached only after the initial selection, so this assignment does not
        // fire it; the constructor calls ShowProviderFields itself further down.
        _provider.SelectedItem = SetupConnectionBuilder.NormalizeProvider(options.DbProvider);
        _provider.SelectedIndexChanged += (_, _) => ShowProviderFields();
        AddRow("محرك قاعدة البيانات", _provider);

        _server.Text = options.DbServer;
        // Maximum is raised before Value is set, because the default Maximum of 100 would make a
        // port such as 2638 throw.
        _port.Maximum = 65535;
        // NumericUpDown.Value throws outside Minimum..Maximum, so the option is clamped first: -1
        // becomes 0 and 70000 becomes 65535.
        _port.Value = Math.Clamp(options.DbPort, 0, 65535);
        _dbName.Text = options.DbName;
        _dbUser.Text = options.DbUser;
        _dbPassword.Text = options.DbPassword;
        _dbPassword.UseSystemPasswordChar = true;
        AddRow("الخادم", _server);
        AddRow("المنفذ", _port);
        AddRow("اسم القاعدة", _dbName);
        AddRow("المستخدم", _dbUser);
        AddRow("كلمة المرور", _dbPassword);

        _dbaUser.Text = options.DbaUser;
        _dbaPassword.Text = options.DbaPassword;
        _dbaPassword.UseSystemPasswordChar = true;
        AddRow("مستخدم DBA", _dbaUser);
        AddRow("كلمة مرور DBA", _dbaPassword);

        _createNew.Text = "إنشاء القاعدة إن لم تكن موجودة (لا يُحذف شيء)";
        _createNew.Checked = options.CreateNewDatabase;
        _createNew.AutoSize = true;
        AddRow("", _createNew);

        _companyName.Text = options.CompanyName;
        _companyCode.Text = options.CompanyCode;
        AddRow("اسم الشركة", _companyName);
        AddRow("رمز الشركة", _companyCode);

        SetupActivityCatalog.BindCombo(_industry, options.IndustryCode);
        AddRow("نشاط الشركة", WithButton(_industry, "...", PickActivity));

        _adminEmail.Text = options.AdminEmail;
        _adminPassword.Text = options.AdminPassword;
        _adminPassword.UseSystemPasswordChar = true;
        AddRow("بريد المدير", _adminEmail);
        AddRow("كلمة مرور المدير", _adminPassword);

        _sampleData.Text = "تحميل بيانات تجريبية";
        _sampleData.Checked = options.LoadSampleData;
        _sampleData.AutoSize = true;
        _activityCoa.Text = "دليل حسابات النشاط";
        _activityCoa.Checked = options.LoadActivityCoa;
        _activityCoa.AutoSize = true;
        AddRow("", _sampleData);
        AddRow("", _activityCoa);

        _step.Dock = DockStyle.Bottom;
        _step.Height = 24;
        _step.Padding = new Padding(16, 4, 16, 0);
        _step.TextAlign = ContentAlignment.MiddleRight;

        _progress.Dock = DockStyle.Bottom;
        _progress.Height = 22;
        _progress.Style = ProgressBarStyle.Continuous;

        _log.Multiline = true;
        _log.ReadOnly = true;
        _log.Dock = DockStyle.Bottom;
        _log.Height = 140;
        _log.Font = new Font("Consolas", 9f);
        _log.ScrollBars = ScrollBars.Vertical;

        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 52,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(8),
        };
        _run.Text = "تثبيت";
        _run.AutoSize = true;
        _run.BackColor = Color.FromArgb(22, 120, 72);
        _run.ForeColor = Color.White;
        _run.FlatStyle = FlatStyle.Flat;
        // As in UpdateForm, the returned Task is discarded: RunInstallAsync catches everything.
        _run.Click += (_, _) => _ = RunInstallAsync();
        _test.Text = "اختبار الاتصال";
        _test.AutoSize = true;
        _test.Click += (_, _) => _ = TestConnectionAsync();
        buttons.Controls.Add(_run);
        buttons.Controls.Add(_test);

        // Docked controls are laid out in reverse order of adding: the fields take what the title
        // above and the step, progress, log and buttons below leave.
        Controls.Add(_fields);
        Controls.Add(_step);
        Controls.Add(_progress);
        Controls.Add(_log);
        Controls.Add(buttons);
        Controls.Add(title);

        // This applies the enabled state for the initial provider, because the
        // SelectedIndexChanged handler missed that first selection.
        ShowProviderFields();
        // A missing payload is only logged; the install button stays enabled.
        if (InstallerEngine.FindPayload() is null)
        {
            AppendLog(InstallerEngine.MissingPayloadMessage());
        }

        // /SILENT installs with the options from the command line as soon as the window shows.
        if (_options.Silent)
        {
            Shown += (_, _) => _ = RunInstallAsync();
        }
    }

    private void AddRow(string label, Control control)
    {
        // The post-increment returns the old count as this row's index: the first call uses row 0
        // and leaves RowCount at 1. Each row is a fixed 34 pixels high.
        var row = _fields.RowCount++;
        _fields.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
        _fields.Controls.Add(new Label
        {
            Text = label,
            AutoSize = true,
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
            TextAlign = ContentAlignment.MiddleRight,
        }, 0, row);
        control.Dock = DockStyle.Fill;
        _fields.Controls.Add(control, 1, row);
    }

    /// <summary>
    /// The button is added after the field. It is laid out first, takes its 44 pixels on the left,
    /// and the field fills what remains.
    /// </summary>
    private static Panel WithButton(Control field, string text, Action onClick)
    {
        var panel = new Panel { Height = 30 };
        var button = new Button { Text = text, Dock = DockStyle.Left, Width = 44 };
        button.Click += (_, _) => onClick();
        field.Dock = DockStyle.Fill;
        panel.Controls.Add(field);
        panel.Controls.Add(button);
        return panel;
    }

    /// <summary>SQL Anywhere needs only the DBA account; the server engines need server, port and login.</summary>
    private void ShowProviderFields()
    {
        // The test button is enabled only for SQL Anywhere, because TestConnectionAsync only runs
        // the SQL Anywhere check.
        var sqlAnywhere = SelectedProvider() == "SqlAnywhere";
        foreach (var box in new Control[] { _server, _port, _dbName, _dbUser, _dbPassword })
            box.Enabled = !sqlAnywhere;
        _dbaUser.Enabled = sqlAnywhere;
        _dbaPassword.Enabled = sqlAnywhere;
        _test.Enabled = sqlAnywhere;
    }

    private string SelectedProvider() => SetupConnectionBuilder.NormalizeProvider(_provider.SelectedItem as string);

    private void BrowseDirectory()
    {
        // If the typed folder does not exist yet, the dialog opens on the default install
        // directory.
        using var dlg = new FolderBrowserDialog
        {
            SelectedPath = Directory.Exists(_dir.Text) ? _dir.Text : WindowsInstallRules.DefaultInstallDirectory,
            Description = $"اختر مجلد تثبيت {WindowsInstallRules.ProductName}",
        };
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            _dir.Text = dlg.SelectedPath;
        }
    }

    private void PickActivity()
    {
        // The picker opens on the current code. The combo is rebound only when the user confirms
        // and a code was chosen.
        using var dlg = new SetupActivityPickerDialog(SetupActivityCatalog.ResolveCode(_industry));
        if (dlg.ShowDialog(this) == DialogResult.OK && dlg.SelectedActivityCode is { } code)
        {
            SetupActivityCatalog.BindCombo(_industry, code);
        }
    }

    /// <summary>Copies what the form shows into the options the engine reads.</summary>
    private void ReadFields()
    {
        // Text fields are trimmed, but the passwords are copied untouched, so leading or trailing
        // spaces stay part of them.
        _options.InstallDirectory = _dir.Text.Trim();
        _options.DbProvider = SelectedProvider();
        _options.DbServer = _server.Text.Trim();
        _options.DbPort = (int)_port.Value;
        _options.DbName = _dbName.Text.Trim();
        _options.DbUser = _dbUser.Text.Trim();
        _options.DbPassword = _dbPassword.Text;
        _options.DbaUser = _dbaUser.Text.Trim();
        _options.DbaPassword = _dbaPassword.Text;
        _options.CreateNewDatabase = _createNew.Checked;
        _options.CompanyName = _companyName.Text.Trim();
        _options.CompanyCode = _companyCode.Text.Trim();
        _options.IndustryCode = SetupActivityCatalog.ResolveCode(_industry);
        _options.AdminEmail = _adminEmail.Text.Trim();
        _options.AdminPassword = _adminPassword.Text;
        _options.LoadSampleData = _sampleData.Checked;
        _options.LoadActivityCoa = _activityCoa.Checked;
    }

    private async Task TestConnectionAsync()
    {
        // The test uses what is on screen, so it writes the fields into the shared options even if
        // no install follows.
        ReadFields();
        // Disabled for the duration so that a second test cannot overlap. The await resumes on the
        // UI thread, where the button is re-enabled and the message box is shown.
        _test.Enabled = false;
        // The check starts the engine and may wait for it, so it runs off the UI thread.
        var result = await Task.Run(() => SetupConnectionValidator.TestSqlAnywhere(_options.InstallDirectory, _options));
        _test.Enabled = true;
        AppendLog(result.Message);
        MessageBox.Show(this, result.Message, "اختبار الاتصال", MessageBoxButtons.OK,
            result.Success ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
    }

    private async Task RunInstallAsync()
    {
        // A silent install takes the command line as given; the fields only show it.
        if (!_options.Silent)
        {
            ReadFields();
        }

        // The whole field grid is disabled along with both buttons, so the options cannot change
        // while the engine reads them.
        _run.Enabled = false;
        _test.Enabled = false;
        _fields.Enabled = false;
        // Clearing the log also removes earlier test output and the missing-payload message.
        _log.Clear();

        // Progress<T> is created on the UI thread and posts its callback there, so the controls
        // are set directly. The percent is clamped because ProgressBar.Value throws outside
        // 0..100.
        var progress = new Progress<InstallProgress>(p =>
        {
            _progress.Value = Math.Clamp(p.Percent, 0, 100);
            _step.Text = p.Step;
        });

        try
        {
            // Nothing cancels the install. AppendLog is passed as the log callback because it
            // marshals lines from worker threads.
            await new InstallerEngine().InstallAsync(_options, AppendLog, progress, CancellationToken.None);

            if (!_options.Silent)
            {
                MessageBox.Show(this, $"اكتمل تثبيت {WindowsInstallRules.ProductName}.\nبيانات الدخول في data\\LOGIN.txt.", WindowsInstallRules.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // The window closes on success in both modes; a silent install closes without a
            // message.
            Close();
        }
        catch (Exception ex)
        {
            // Back on the UI thread after await: the fields open again so another try can follow.
            _log.AppendText(Environment.NewLine + "فشل التثبيت: " + ex.Message + Environment.NewLine);
            if (!_options.Silent)
            {
                MessageBox.Show(this, ex.Message, "فشل التثبيت", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The test button is not enabled here; ShowProviderFields turns it on again only when
            // SQL Anywhere is selected.
            _run.Enabled = true;
            _fields.Enabled = true;
            ShowProviderFields();
        }
    }

    /// <summary>The engine logs from worker threads, so lines are marshalled to the UI thread.</summary>
    private void AppendLog(string line)
    {
        // Off the UI thread, BeginInvoke queues the append without waiting, so the engine's worker
        // is not held up. Lines are posted in call order, so they keep their order.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => _log.AppendText(line + Environment.NewLine)));
        }
        else
        {
            _log.AppendText(line + Environment.NewLine);
        }
    }
}
