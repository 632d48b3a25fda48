// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

using System;
using System.Windows.Forms;

namespace MetroFramework.Controls;

/// <summary>A standard ProgressBar (Value, Maximum, Step… are its own) given the theme and Style colours.</summary>
public class MetroProgressBar : ProgressBar, IMetroThemed
{
    private MetroColorStyle style = MetroColorStyle.Default;
    private MetroThemeStyle theme = MetroThemeStyle.Default;

    public MetroProgressBar() => ApplyTheme();

    /// <summary>Accent colour; hides ProgressBar.Style (the block/marquee setting), which stays reachable through a ProgressBar reference.</summary>
    public new MetroColorStyle Style { get => style; set { style = value; ApplyTheme(); } }
    public MetroThemeStyle Theme { get => theme; set { theme = value; ApplyTheme(); } }

    public void ApplyTheme()
    {
        BackColor = MetroPalette.Field(MetroPalette.Resolve(this, theme));
        ForeColor = MetroPalette.Accent(style);
    }

    protected override void OnParentChanged(EventArgs e) { base.OnParentChanged(e); ApplyTheme(); }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyTheme(); }
}
