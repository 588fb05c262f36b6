/*
 * Renders an HTML string in an off-screen WebView2 and prints it silently, either to a named
 * installed printer or to the default one. PrintAsync checks the printer name through
 * KitchenReceiptPrinter.ResolvePrinterName and then writes the markup, after NormalizePrintHtml,
 * to a temporary file. It navigates the view to that file and waits for navigation, then polls
 * WaitForDocumentReadyAsync until the page has content. If the silent print fails and fallback is
 * allowed, it opens the system print dialog instead. The host form is closed on every path.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace LanreRen.Desktop;

internal static class HtmlDocumentPrinter
{
    /// <summary>
    /// Returns false for blank HTML, an unknown printer name, a failed or timed-out load, or a
    /// failed silent print when fallback is off.
    /// </summary>
    public static async Task<bool> PrintAsync(string html, string printerName, bool allowDialogFallback = true)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return false;
        }

        var resolvedPrinter = KitchenReceiptPrinter.ResolvePrinterName(printerName);
        // A non-blank name that matches no installed printer fails here instead of falling back to
        // the default printer. A blank name leaves resolvedPrinter null, so the default printer is
        // used.
        if (!string.IsNullOrWhiteSpace(printerName) && resolvedPrinter == null)
        {
            return false;
        }

        // The host is placed far off-screen and is almost transparent, so it can be shown without
        // being visible to the user.
        using var host = new Form
        {
            ShowInTaskbar = false,
            FormBorderStyle = FormBorderStyle.None,
            Size = new System.Drawing.Size(900, 1200),
            StartPosition = FormStartPosition.Manual,
            Location = new System.Drawing.Point(-24000, -24000),
            Opacity = 0.01
        };
        using var view = new WebView2
        {
            Dock = DockStyle.Fill,
            DefaultBackgroundColor = System.Drawing.Color.White
        };
        host.Controls.Add(view);
        host.Show();
        host.Update();

        try
        {
            var userData = Path.Combine(Path.GetTempPath(), "TELRINIA", "print-webview");
            Directory.CreateDirectory(userData);
            var environment = await CoreWebView2Environment.CreateAsync(null, userData);
            await view.EnsureCoreWebView2Async(environment);

            var jobs = Path.Combine(Path.GetTempPath(), "TELRINIA", "print-jobs");
            Directory.CreateDirectory(jobs);
            // Each call writes a new GUID-named file, so concurrent jobs do not overwrite each
            // other.
            var htmlFile = Path.Combine(jobs, $"doc-{Guid.NewGuid():N}.html");
            await File.WriteAllTextAsync(htmlFile, NormalizePrintHtml(html), Encoding.UTF8);

            var navigated = new System.Threading.Tasks.TaskCompletionSource<bool>(
                System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

            // The handler removes itself, so only the first navigation result completes the task.
            void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
            {
                view.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
                navigated.TrySetResult(e.IsSuccess);
            }

            view.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
            view.CoreWebView2.Navigate(new Uri(htmlFile).AbsoluteUri);

            using var navTimeout = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30));
            // After 30 seconds the task is forced to false. TrySetResult means whichever of load
            // or timeout comes first decides the result.
            await using (var navRegistration = navTimeout.Token.Register(() => navigated.TrySetResult(false)))
            {
                if (!await navigated.Task.ConfigureAwait(true))
                {
                    return false;
                }
            }

            if (!await WaitForDocumentReadyAsync(view).ConfigureAwait(true))
            {
                return false;
            }

            await Task.Delay(500);
            var settings = view.CoreWebView2.Environment.CreatePrintSettings();
            settings.ShouldPrintBackgrounds = true;
            settings.ShouldPrintHeaderAndFooter = false;
            settings.ScaleFactor = 1;
            settings.MarginTop = settings.MarginBottom = 0.4;
            settings.MarginLeft = settings.MarginRight = 0.4;
            if (!string.IsNullOrWhiteSpace(resolvedPrinter))
            {
                settings.PrinterName = resolvedPrinter;
            }

            var status = await view.CoreWebView2.PrintAsync(settings);
            if (status == CoreWebView2PrintStatus.Succeeded)
            {
                return true;
            }

            // With fallback allowed, a failed silent print opens the dialog and still returns
            // true, meaning the user was handed the job.
            if (!allowDialogFallback)
            {
                return false;
            }

            view.CoreWebView2.ShowPrintUI(CoreWebView2PrintDialogKind.System);
            return true;
        }
        finally
        {
            try { host.Close(); } catch { }
        }
    }

    /// <summary>
    /// Polls up to 40 times at 125 ms intervals, roughly 5 seconds plus script time. Script errors
    /// are swallowed and count as a failed attempt.
    /// </summary>
    private static async Task<bool> WaitForDocumentReadyAsync(WebView2 view)
    {
        for (var attempt = 0; attempt < 40; attempt++)
        {
            try
            {
                var raw = await view.CoreWebView2.ExecuteScriptAsync(
                    "document.readyState === 'complete' && (document.body ? document.body.innerHTML.length : 0) > 0");
                // ExecuteScriptAsync returns the result serialized as JSON, so a ready page yields
                // the text true.
                if (raw.Contains("true", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
            }
            await Task.Delay(125).ConfigureAwait(true);
        }

        return false;
    }

    /// <summary>
    /// Markup starting with "&lt;!" or "&lt;html" is passed through trimmed. Anything else, for
    /// example "&lt;p&gt;x&lt;/p&gt;", is wrapped in a right-to-left Arabic UTF-8 page with 10 mm
    /// page margins.
    /// </summary>
    private static string NormalizePrintHtml(string html)
    {
        var trimmed = html.Trim();
        if (trimmed.StartsWith("<!", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("<html", StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        return $$"""
<!doctype html>
<html dir="rtl" lang="ar">
<head>
<meta charset="utf-8">
<style>@page { margin: 10mm; } body { margin: 0; }</style>
</head>
<body>{{trimmed}}</body>
</html>
""";
    }
}
