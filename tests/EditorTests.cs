/*
 * Tests the layout editor that the ToggleLayoutEditor binding opens. The editor works on a copy of
 * the module's layout and draws through a BasicEffect with the ImGui font atlas, and mouse input
 * on its panel changes the selected component.
 */
using Celeste.Mod.InputDisplay.Config;
using Xunit;

namespace InputDisplay.Tests;

public class EditorTests : GameTest {
    private AnalogDisplay Analog => (AnalogDisplay) Module.Layout.Components[0];

    [Fact]
    public void BindingTogglesTheEditorOnACopyWhoseBoundsConfigureKeepsSquare() {
        Layout builtIn = Module.Layout;
        string open = Run("controller off", "press ToggleLayoutEditor", "frame 10");
        Assert.Contains("draw BasicEffect", open);
        Assert.Contains("Texture=ImGui Font Atlas", open);
        Assert.Contains("Fade=0.3 ", open);

        // A width of 97 is not kept: after one frame the bounds read 96 by 96. The component now
        // in Module.Layout is a copy, not the built-in one, and only the built-in layout stays
        // BuiltIn.
        Analog.Width = 97;
        Run("frame");
        Assert.Equal((100, 100, 96, 96), (Analog.X, Analog.Y, Analog.Width, Analog.Height));
        Assert.NotSame(builtIn.Components[0], Analog);
        Assert.Equal((true, false), (builtIn.BuiltIn, Module.Layout.BuiltIn));

        Run("release ToggleLayoutEditor", "frame");
        // The second press after the release closes the editor, and with the controller off the
        // analog display is not drawn either.
        string closed = Run("press ToggleLayoutEditor", "frame 10");
        Assert.DoesNotContain("BasicEffect", closed);
        Assert.DoesNotContain("CircleBackground", closed);
    }

    [Fact]
    public void PanelClicksAndDragsChangeTheComponent() {
        Run("controller on", "press UpMoveOnly", "press ToggleLayoutEditor", "frame");

        // "Include Move-Only Directions" in the analog display's panel.
        Run("mouse 37 217 down", "frame", "mouse 37 217 up", "frame");
        Assert.True(Analog.IncludeMoveOnly);
        Assert.Contains("dot_outline at {X:148 Y:100}", Run("frame"));

        // "Radius", dragged 30 px right at 2 a pixel.
        Assert.Contains("DisplaySize=216 ", Run("mouse 200 148 down", "frame", "mouse 230 148", "frame", "mouse 230 148 up", "frame"));
    }
}
