// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Forms;

namespace MetroFramework;

/// <summary>Implemented by every stand-in control so a MetroForm can re-apply its theme to them.</summary>
internal interface IMetroThemed
{
    void ApplyTheme();
}

/// <summary>Colours used by the stand-in controls. Plain and fixed, no theming files.</summary>
internal static class MetroPalette
{
    private static readonly Color DarkBack = Color.FromArgb(17, 17, 17);
    private static readonly Color DarkField = Color.FromArgb(34, 34, 34);
    private static readonly Color DarkText = Color.FromArgb(220, 220, 220);
    private static readonly Color LightBack = Color.White;
    private static readonly Color LightField = Color.FromArgb(245, 245, 245);
    private static readonly Color LightText = Color.FromArgb(17, 17, 17);

    public static Color Accent(MetroColorStyle style) => style switch
    {
        MetroColorStyle.White => Color.FromArgb(255, 255, 255),
        MetroColorStyle.Green => Color.FromArgb(46, 160, 67),
        MetroColorStyle.Orange => Color.FromArgb(240, 130, 0),
        MetroColorStyle.Red => Color.FromArgb(210, 40, 40),
        _ => Color.FromArgb(0, 122, 204), // Default
    };

    public static Color Back(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? DarkBack : LightBack;
    public static Color Field(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? DarkField : LightField;
    public static Color Text(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? DarkText : LightText;
    public static Color Muted(MetroThemeStyle theme) =>
        theme == MetroThemeStyle.Dark ? Color.FromArgb(85, 85, 85) : Color.FromArgb(190, 190, 190);

    /// <summary>Black or white, whichever reads better on <paramref name="background"/>.</summary>
    public static Color Contrast(Color background) =>
        background.R * 299 + background.G * 587 + background.B * 114 > 150000 ? Color.Black : Color.White;

    /// <summary>The control's own theme, or the theme of its MetroForm when it is Default; Light if neither is set.</summary>
    public static MetroThemeStyle Resolve(Control control, MetroThemeStyle theme)
    {
        if (theme != MetroThemeStyle.Default) return theme;
        for (var parent = control.Parent; parent != null; parent = parent.Parent)
            if (parent is MetroForm form && form.Theme != MetroThemeStyle.Default) return form.Theme;
        return MetroThemeStyle.Light;
    }

    /// <summary>Re-applies the theme to every stand-in control below <paramref name="root"/>.</summary>
    public static void ApplyToChildren(Control root)
    {
        foreach (Control child in root.Controls)
        {
            if (child is IMetroThemed themed) themed.ApplyTheme();
            ApplyToChildren(child);
        }
    }
}
