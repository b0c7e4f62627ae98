namespace Celeste.Mod.InputDisplay;

public class InputDisplayModuleSettings : EverestModuleSettings {
    public bool LayoutGridSnapping { get; set; } = true;
    public int LayoutGridSize { get; set; } = 32;

    public OpacityReductionTarget OpacityReduction { get; set; } = OpacityReductionTarget.None;
    /// <summary>
    /// Opacities are fractions from 0 to 1: the layout shows fully, and at half when reduced.
    /// </summary>
    public float NormalOpacity { get; set; } = 1f;
    public float ReducedOpacity { get; set; } = 0.5f;

    /// <summary>
    /// Opens and closes the layout editor in a level.
    /// </summary>
    public ButtonBinding ToggleLayoutEditor { get; set; } = new();

    /// <summary>
    /// What dims while the player is under the layout: nothing, the whole layout, or only the
    /// components that overlap the player.
    /// </summary>
    public enum OpacityReductionTarget {
        None,
        Layout,
        Component
    }
}
