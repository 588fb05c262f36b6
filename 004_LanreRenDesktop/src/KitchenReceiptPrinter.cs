/*
 * Lists installed printers, matches a requested printer name case-insensitively against them, and
 * prints plain text through PrintDocument. PrintText uses a bold Consolas font and lays lines top
 * to bottom within the page margins, continuing onto further pages as needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.Versioning;

namespace LanreRen.Desktop;

[SupportedOSPlatform("windows")]
internal static class KitchenReceiptPrinter
{
    public static IReadOnlyList<string> ListPrinters()
    {
        var printers = new List<string>();
        foreach (string name in PrinterSettings.InstalledPrinters)
        {
            printers.Add(name);
        }

        return printers;
    }

    /// <summary>
    /// Returns the installed printer's own spelling of the name, or null when the request is blank
    /// or matches nothing.
    /// </summary>
    public static string? ResolvePrinterName(string? requested)
    {
        if (string.IsNullOrWhiteSpace(requested))
        {
            return null;
        }

        var trimmed = requested.Trim();
        foreach (string name in PrinterSettings.InstalledPrinters)
        {
            if (string.Equals(name, trimmed, StringComparison.OrdinalIgnoreCase))
            {
                return name;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns false for blank text or an unknown printer name, and true once Print has been
    /// called.
    /// </summary>
    public static bool PrintText(string? printerName, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var doc = new PrintDocument();
        var resolvedPrinter = ResolvePrinterName(printerName);
        if (!string.IsNullOrWhiteSpace(printerName) && resolvedPrinter == null)
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(resolvedPrinter))
        {
            doc.PrinterSettings.PrinterName = resolvedPrinter;
        }

        doc.DocumentName = "TelriNia Kitchen";
        // Converts CRLF and lone CR to LF so every line break style splits the same way.
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        // The handler captures this counter, so each PrintPage call resumes where the previous
        // page stopped.
        var index = 0;

        doc.PrintPage += (_, e) =>
        {
            var font = new Font("Consolas", 10f, FontStyle.Bold);
            var y = (float)e.MarginBounds.Top;
            var lineHeight = font.GetHeight(e.Graphics);
            while (index < lines.Length)
            {
                // A line that would cross the bottom margin goes to the next page. With a
                // 1000-unit margin height and 15-unit lines, a page holds 66 lines.
                if (y + lineHeight > e.MarginBounds.Bottom)
                {
                    e.HasMorePages = true;
                    return;
                }

                e.Graphics.DrawString(lines[index], font, Brushes.Black, e.MarginBounds.Left, y);
                y += lineHeight;
                index++;
            }

            e.HasMorePages = false;
        };

        doc.Print();
        return true;
    }
}
