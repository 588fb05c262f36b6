/*
 * Standalone window that runs UpdateEngine against a chosen install folder and shows its log and
 * progress. The folder box is prefilled from options, the registry or the role default, then
 * copied back into the shared options when the run starts. Log lines may arrive from worker
 * threads and are marshalled to the UI thread. In silent mode the update starts when the window is
 * shown and no message boxes appear. Success closes the form, and failure leaves it open with the
 * buttons re-enabled for a retry.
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
/// واجهة مستقلة لتحديث TELRINIA بدون معالج التثبيت الكامل.
/// </summary>
internal sealed class UpdateForm : Form
{
    private readonly SetupOptions _options;
    private readonly TextBox _dir = new();
    private readonly TextBox _log = new();
    private readonly ProgressBar _progress = new();
    private readonly Label _step = new();
    private readonly Button _browse = new();
    private readonly Button _run = new();

    public UpdateForm(SetupOptions options)
    {
        _options = options;
        Text = "تحديث TELRINIA";
        Font = new Font("Segoe UI", 10f);
        RightToLeft = RightToLeft.Yes;
        RightToLeftLayout = true;
        SetupFormChrome.Apply(this, new Size(640, 520), new Size(520, 440));

        var title = new Label
        {
            Text = "تحديث TELRINIA (ملفات + قاعدة البيانات)",
            Dock = DockStyle.Top,
            Height = 44,
            Font = new Font("Segoe UI", 13f, FontStyle.Bold),
            ForeColor = Color.FromArgb(22, 58, 114),
            TextAlign = ContentAlignment.MiddleRight,
            Padding = new Padding(16, 8, 16, 0),
        };

        var hint = new Label
        {
            Text = "يُحدّث التطبيق دون حذف lanreren.db أو المرفقات. يُفحص الهيكل ويُطبَّق أي تغييرات تلقائياً.",
            Dock = DockStyle.Top,
            Height = 36,
            ForeColor = Color.FromArgb(91, 107, 124),
            Padding = new Padding(16, 0, 16, 0),
            TextAlign = ContentAlignment.TopRight,
        };

        var rowDir = new Panel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(16, 6, 16, 0) };
        _dir.Dock = DockStyle.Fill;
        // Unlike the engine's own resolution, this accepts the default folder as given and returns
        // a registered path without checking that it exists. The engine re-resolves whatever the
        // box holds at run time.
        _dir.Text = ResolveInitialDirectory(options);
        _browse.Text = "...";
        _browse.Dock = DockStyle.Left;
        _browse.Width = 44;
        _browse.Click += (_, _) => BrowseDirectory();
        rowDir.Controls.Add(_dir);
        rowDir.Controls.Add(_browse);

        _step.Dock = DockStyle.Top;
        _step.Height = 24;
        _step.Padding = new Padding(16, 4, 16, 0);
        _step.TextAlign = ContentAlignment.MiddleRight;

        _progress.Dock = DockStyle.Top;
        _progress.Height = 22;
        _progress.Style = ProgressBarStyle.Continuous;

        _log.Multiline = true;
        _log.ReadOnly = true;
        _log.Dock = DockStyle.Fill;
        _log.Font = new Font("Consolas", 9f);
        _log.ScrollBars = ScrollBars.Vertical;

        _run.Text = "بدء التحديث";
        _run.Dock = DockStyle.Bottom;
        _run.Height = 44;
        _run.BackColor = Color.FromArgb(22, 120, 72);
        _run.ForeColor = Color.White;
        _run.FlatStyle = FlatStyle.Flat;
        // The returned task is discarded. RunUpdateAsync catches its own exceptions, so failures
        // surface in the log and a message box.
        _run.Click += (_, _) => RunUpdateAsync();

        // WinForms docks controls from the last added to the first. So the title takes the top
        // edge, the run button the bottom, then hint, folder row, step label and progress bar
        // stack downward, and the log fills what remains.
        Controls.Add(_log);
        Controls.Add(_progress);
        Controls.Add(_step);
        Controls.Add(rowDir);
        Controls.Add(hint);
        Controls.Add(_run);
        Controls.Add(title);

        if (_options.Silent)
        {
            // Silent mode starts on Shown rather than in the constructor, so the window handle
            // exists before progress and log updates touch the controls.
            Shown += (_, _) => RunUpdateAsync();
        }
    }

    private static string ResolveInitialDirectory(SetupOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.InstallDirectory) && Directory.Exists(options.InstallDirectory))
        {
            return options.InstallDirectory;
        }

        var registered = UninstallRegistry.ReadInstallLocation();
        if (!string.IsNullOrWhiteSpace(registered))
        {
            return registered;
        }

        return WindowsInstallRules.DefaultInstallDirectoryFor(options.Role);
    }

    private void BrowseDirectory()
    {
        using var dlg = new FolderBrowserDialog
        {
            SelectedPath = Directory.Exists(_dir.Text) ? _dir.Text : WindowsInstallRules.DefaultInstallDirectory,
            Description = "اختر مجلد تثبيت TELRINIA",
        };
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            _dir.Text = dlg.SelectedPath;
        }
    }

    private async Task RunUpdateAsync()
    {
        // Disables the buttons for the whole run so a second click cannot start a concurrent
        // update.
        _run.Enabled = false;
        _browse.Enabled = false;
        _log.Clear();
        // Written into the shared options. The engine ignores it if it equals the default path or
        // does not exist, and falls back to the registered location.
        _options.InstallDirectory = _dir.Text.Trim();

        // Created on the UI thread, so Progress<T> posts each report back to it and the controls
        // can be set directly.
        var progress = new Progress<InstallProgress>(p =>
        {
            _progress.Value = Math.Clamp(p.Percent, 0, 100);
            _step.Text = p.Step;
        });

        try
        {
            var engine = new UpdateEngine();
            await engine.UpdateAsync(
                _options,
                line =>
                {
                    // The engine calls the log from thread-pool work, so those lines are appended
                    // through BeginInvoke. Calls already on the UI thread append directly.
                    if (InvokeRequired)
                    {
                        BeginInvoke(new Action(() => _log.AppendText(line + Environment.NewLine)));
                    }
                    else
                    {
                        _log.AppendText(line + Environment.NewLine);
                    }
                },
                progress,
                CancellationToken.None);

            if (!_options.Silent)
            {
                MessageBox.Show(this, "اكتمل تحديث TELRINIA.", "TELRINIA", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            Close();
        }
        catch (Exception ex)
        {
            _log.AppendText(Environment.NewLine + "فشل التحديث: " + ex.Message + Environment.NewLine);
            if (!_options.Silent)
            {
                MessageBox.Show(this, ex.Message, "فشل التحديث", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Re-enabled only on failure, so the user can correct the folder and retry. On success
            // the form closes instead.
            _run.Enabled = true;
            _browse.Enabled = true;
        }
    }
}
