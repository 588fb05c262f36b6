/*
 * Fits a setup form to the working area of the screen under the cursor, with DPI scaling and a
 * resizable border, while Scale converts 96-DPI pixel counts to device pixels.
 */
namespace LanreRen.Setup;

/// <summary>DPI-aware WinForms chrome so title bar and short screens are not clipped.</summary>
internal static class SetupFormChrome
{
    public static void Apply(Form form, Size preferredClient, Size minimumClient)
    {
        form.AutoScaleMode = AutoScaleMode.Dpi;
        form.AutoScaleDimensions = new SizeF(96F, 96F);
        form.FormBorderStyle = FormBorderStyle.Sizable;
        form.MaximizeBox = true;
        form.MinimizeBox = true;
        form.StartPosition = FormStartPosition.CenterScreen;

        var screen = Screen.FromPoint(Cursor.Position).WorkingArea;
        // The cap keeps a scaled 48-pixel margin but never goes below 480 by 360. At 96 DPI on a
        // 1366 by 728 area, a preferred 900 by 800 client becomes 900 by 680.
        var maxWidth = Math.Max(480, screen.Width - Scale(form, 48));
        var maxHeight = Math.Max(360, screen.Height - Scale(form, 48));

        var minWidth = Math.Min(minimumClient.Width, maxWidth);
        var minHeight = Math.Min(minimumClient.Height, maxHeight);
        form.MinimumSize = new Size(minWidth, minHeight);

        var width = Math.Min(preferredClient.Width, maxWidth);
        var height = Math.Min(preferredClient.Height, maxHeight);
        // The minimum is applied last, so the final size never falls below it.
        width = Math.Max(width, minWidth);
        height = Math.Max(height, minHeight);

        form.ClientSize = new Size(width, height);
    }

    public static int Scale(Control control, int logicalPixels)
    {
        try
        {
            if (control.IsHandleCreated)
                return control.LogicalToDeviceUnits(logicalPixels);

            // Without a handle the DPI ratio is applied by hand, so 48 at 144 DPI gives 72; a
            // non-positive DPI or any exception returns the value unscaled.
            var dpi = control.DeviceDpi;
            return dpi <= 0 ? logicalPixels : (int)Math.Round(logicalPixels * dpi / 96.0);
        }
        catch
        {
            return logicalPixels;
        }
    }

    public static Size ScaleSize(Control control, int width, int height) =>
        new(Scale(control, width), Scale(control, height));
}
