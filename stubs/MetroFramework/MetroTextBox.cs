// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

using System;
using System.Windows.Forms;

namespace MetroFramework.Controls;

/// <summary>
/// A standard TextBox in the theme colours (Multiline, ReadOnly, ScrollBars and the rest are the
/// TextBox's own). With UseStyleColors the text takes the Style colour, unless Style is Default.
/// </summary>
public class MetroTextBox : TextBox, IMetroThemed
{
    private MetroColorStyle style = MetroColorStyle.Default;
    private MetroThemeStyle theme = MetroThemeStyle.Default;
    private bool useStyleColors;

    public MetroTextBox()
    {
        BorderStyle = BorderStyle.FixedSingle;
        ApplyTheme();
    }

    public MetroColorStyle Style { get => style; set { style = value; ApplyTheme(); } }
    public MetroThemeStyle Theme { get => theme; set { theme = value; ApplyTheme(); } }
    public bool UseStyleColors { get => useStyleColors; set { useStyleColors = value; ApplyTheme(); } }

    public void ApplyTheme()
    {
        var resolved = MetroPalette.Resolve(this, theme);
        BackColor = MetroPalette.Field(resolved);
        ForeColor = useStyleColors && style != MetroColorStyle.Default ? MetroPalette.Accent(style) : MetroPalette.Text(resolved);
    }

    protected override void OnParentChanged(EventArgs e) { base.OnParentChanged(e); ApplyTheme(); }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyTheme(); }
}
