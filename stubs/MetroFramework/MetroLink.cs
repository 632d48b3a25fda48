// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

using System;
using System.Windows.Forms;

namespace MetroFramework.Controls;

/// <summary>A standard LinkLabel in the theme colours; the link takes the Style colour unless Style is Default.</summary>
public class MetroLink : LinkLabel, IMetroThemed
{
    private MetroColorStyle style = MetroColorStyle.Default;
    private MetroThemeStyle theme = MetroThemeStyle.Default;

    public MetroLink() => ApplyTheme();

    public MetroColorStyle Style { get => style; set { style = value; ApplyTheme(); } }
    public MetroThemeStyle Theme { get => theme; set { theme = value; ApplyTheme(); } }

    public void ApplyTheme()
    {
        var resolved = MetroPalette.Resolve(this, theme);
        BackColor = MetroPalette.Back(resolved);
        ForeColor = MetroPalette.Text(resolved);
        var link = style == MetroColorStyle.Default ? MetroPalette.Text(resolved) : MetroPalette.Accent(style);
        LinkColor = ActiveLinkColor = VisitedLinkColor = link;
    }

    protected override void OnParentChanged(EventArgs e) { base.OnParentChanged(e); ApplyTheme(); }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyTheme(); }
}
