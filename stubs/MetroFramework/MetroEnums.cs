// Stand-in for the MetroFramework (MetroModernUI) library, written for this project from how
// NORRIDOR Velveno calls it. It is not the original library and shares no code with it.

namespace MetroFramework;

/// <summary>Accent colour of a control or form. The colour for each value is chosen by <see cref="MetroPalette"/>.</summary>
public enum MetroColorStyle
{
    Default,
    White,
    Green,
    Orange,
    Red,
}

/// <summary>Light or dark colour scheme. Default on a control means "same as the MetroForm it sits on".</summary>
public enum MetroThemeStyle
{
    Default,
    Light,
    Dark,
}
