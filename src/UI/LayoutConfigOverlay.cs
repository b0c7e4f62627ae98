namespace Celeste.Mod.InputDisplay.UI;

/// <summary>
/// The layout editor, as the level's overlay.
/// </summary>
public class LayoutConfigOverlay : Overlay;
