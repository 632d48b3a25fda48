// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

using System;
using System.Windows.Forms;

namespace MetroFramework.Controls;

/// <summary>A flat standard Button in the theme colours, bordered in the Style colour unless Style is Default.</summary>
public class MetroButton : Button, IMetroThemed
{
    private MetroColorStyle style = MetroColorStyle.Default;
    private MetroThemeStyle theme = MetroThemeStyle.Default;

    public MetroButton()
    {
        FlatStyle = FlatStyle.Flat;
        ApplyTheme();
    }

    public MetroColorStyle Style { get => style; set { style = value; ApplyTheme(); } }
    public MetroThemeStyle Theme { get => theme; set { theme = value; ApplyTheme(); } }

    public void ApplyTheme()
    {
        var resolved = MetroPalette.Resolve(this, theme);
        BackColor = MetroPalette.Field(resolved);
        ForeColor = MetroPalette.Text(resolved);
        FlatAppearance.BorderColor = style == MetroColorStyle.Default ? MetroPalette.Muted(resolved) : MetroPalette.Accent(style);
    }

    protected override void OnParentChanged(EventArgs e) { base.OnParentChanged(e); ApplyTheme(); }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyTheme(); }
}
