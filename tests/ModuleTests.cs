/*
 * Tests the module's built-in layout through frames driven by the test host: what it draws on
 * level load, how the analog display combines its input sources, and when components show.
 */
using Celeste.Mod.InputDisplay.Config;
using Xunit;

namespace InputDisplay.Tests;

public class ModuleTests : GameTest {
    private AnalogDisplay Analog => (AnalogDisplay) Module.Layout.Components[0];
    private InputDirection Direction => (InputDirection) Module.Layout.Components[1];

    [Fact]
    public void LevelLoadDrawsTheBuiltInLayout() {
        string frame = Run("controller on", "frame");

        Assert.Contains("draw InputDisplay/CircleBackground", frame);
        // The quad reaches 4 px beyond the analog display's 100 to 196 bounds on each side.
        Assert.Contains("corners (96,96)-(200,200)", frame);
        Assert.Contains("Background_SolidColor={X:0.5 Y:0.5 Z:0.5 W:0.69803923}", frame);
        Assert.Contains("sprite dot_outline at {X:148 Y:148}", frame);
        Assert.Contains("sprite dot_outline at {X:244 Y:148}", frame);
    }

    [Fact]
    public void AnalogDisplaySumsItsSourcesThroughTheJoysticks() {
        // Up from move-only is left out by default, so only Right moves the indicator, 48 px right
        // of the centre at 148.
        Assert.Contains("dot_outline at {X:196 Y:148}", Run("controller on", "press Right", "press UpMoveOnly", "frame"));

        Analog.IncludeMoveOnly = true;
        Analog.IncludeDashOnly = true;
        // Move-only up and dash-only up add to -2, which is drawn as -1.
        Assert.Contains("dot_outline at {X:196 Y:100}", Run("press UpDashOnly", "frame"));

        Analog.IncludeGameplay = false;
        // Without gameplay input, Right is dropped and only the summed up remains.
        Assert.Contains("dot_outline at {X:148 Y:100}", Run("frame"));
    }

    [Fact]
    public void ShowConditionsFadeTheAnalogDisplay() {
        // With the controller off, the analog display is gone after ten frames, and a single frame
        // with the controller on brings it back.
        Assert.DoesNotContain("CircleBackground", Run("controller off", "frame 10"));
        Assert.Contains("CircleBackground", Run("controller on", "frame"));

        Analog.Condition = AnalogDisplay.ShowCondition.WhileFeather;
        Assert.DoesNotContain("CircleBackground", Run("frame 10"));
        Assert.Contains("CircleBackground", Run("feather on", "frame"));
    }

    [Fact]
    public void InputDirectionDrawsTheHeldDirectionFitted() {
        Direction.Width = Direction.Height = 96;

        // At width 96 the sprite's centre lies 24 further along each axis than the default
        // (244,148).
        Assert.Contains("sprite dot_outline at {X:268 Y:172} color {R:255 G:255 B:255 A:255} scale 1.5", Run("frame"));
        // Left from move-only and Down combine into the direction (-1,1).
        Assert.Contains("sprite controls/directions/-1x1 ", Run("press LeftMoveOnly", "press Down", "frame"));
    }
}
