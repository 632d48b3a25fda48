// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

using System;
using System.Windows.Forms;

namespace MetroFramework.Controls;

/// <summary>A standard Label in the theme colours.</summary>
public class MetroLabel : Label, IMetroThemed
{
    private MetroColorStyle style = MetroColorStyle.Default;
    private MetroThemeStyle theme = MetroThemeStyle.Default;

    public MetroLabel() => ApplyTheme();

    public MetroColorStyle Style { get => style; set { style = value; ApplyTheme(); } }
    public MetroThemeStyle Theme { get => theme; set { theme = value; ApplyTheme(); } }

    public void ApplyTheme()
    {
        var resolved = MetroPalette.Resolve(this, theme);
        BackColor = MetroPalette.Back(resolved);
        ForeColor = MetroPalette.Text(resolved);
    }

    protected override void OnParentChanged(EventArgs e) { base.OnParentChanged(e); ApplyTheme(); }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyTheme(); }
}
