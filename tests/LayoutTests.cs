/*
 * Tests Layout and component configuration directly: scaling components toward their screen
 * regions, dimming what overlaps the player, converting colours into ColorConfig, and copying
 * settings and layouts without sharing state.
 */
using System;
using Celeste.Mod.InputDisplay.Config;
using Celeste.Mod.InputDisplay.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Xunit;

namespace InputDisplay.Tests;

public class LayoutTests : GameTest {
    [Fact]
    public void RenderScalesEachComponentTowardItsScreenRegion() {
        InputDirection corner = InputDirection.Default, centre = InputDirection.Default;
        corner.X = 1800;
        centre.X = 936;
        centre.Y = 516;
        var layout = new Layout { Components = [corner, centre] };

        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null,
            RasterizerState.CullNone, null, Matrix.Identity);
        layout.Render(0.5f, 1f, Matrix.Identity);
        Draw.SpriteBatch.End();
        string frame = string.Join("\n", Engine.Instance.GraphicsDevice.Trace);

        // (1800,100) in the top-right region goes to (1860,50); the centre region's anchor is (960,540).
        Assert.Contains("sprite dot_outline at {X:1872 Y:62}", frame);
        // With a width of 48 scaled by 0.5, the sprite sits 12 inside the component, so (1860,50)
        // gives (1872,62). The centre component at 936 scales toward 960 to 948, and its sprite
        // lands on the anchor itself.
        Assert.Contains("sprite dot_outline at {X:960 Y:540}", frame);
    }

    [Fact]
    public void OpacityReductionDimsWhatOverlapsThePlayer() {
        // The player's hitbox is on screen at (126,114)-(174,180), under the analog display only.
        Run("controller on", "player 25 30");

        string none = Run("frame 10");
        Assert.Contains("Fade=1 ", none);
        Assert.Contains("dot_outline at {X:244 Y:148} color {R:255 G:255 B:255 A:255}", none);

        // Layout mode dims the whole layout, so even the sprite away from the player is multiplied
        // by 0.5, and 255 becomes 127.
        string layout = Run("setting OpacityReduction Layout", "frame 10");
        Assert.Contains("Fade=0.5 ", layout);
        Assert.Contains("dot_outline at {X:244 Y:148} color {R:127 G:127 B:127 A:127}", layout);

        // Component mode fades only the overlapping analog display, here by the set 0.25, and
        // leaves the other sprite at full colour.
        string component = Run("setting OpacityReduction Component", "setting ReducedOpacity 0.25", "frame 10");
        Assert.Contains("Fade=0.25 ", component);
        Assert.Contains("dot_outline at {X:244 Y:148} color {R:255 G:255 B:255 A:255}", component);

        // At (160,90) the hitbox overlaps no component, so the fade is back to 1.
        Assert.Contains("Fade=1 ", Run("player 160 90", "frame 10"));
    }

    [Fact]
    public void ColorConfigConvertsColors() {
        ColorConfig gray = new(Color.Gray * 0.7f);
        // Gray scaled by 0.7 is premultiplied. SolidColor keeps alpha 178/255 but gives RGB 0.5,
        // so the conversion divides the colour by its alpha.
        Assert.Equal(new Vector4(0.5f, 0.5f, 0.5f, 178 / 255f), gray.SolidColor);
        Assert.Equal(ColorEffect.ColorType.Solid, gray.Type);
        // Transparent black converts to all zeros.
        Assert.Equal(new Vector4(0, 0, 0, 0), new ColorConfig(new Color(0, 0, 0, 0)).SolidColor);
        Assert.Equal(ColorConfig.Color(Color.Gray * 0.7f).SolidColor, gray.SolidColor);
        // The packed form and the four-byte form take a straight colour: full red stays 1 at alpha
        // 128.
        Assert.Equal(new Vector4(1, 0, 0, 128 / 255f), ColorConfig.Color(0xFF000080).SolidColor);
        Assert.Equal(new Vector4(1, 0, 0, 128 / 255f), ColorConfig.Color(255, 0, 0, 128).SolidColor);
        Assert.Equal(ColorEffect.ColorType.ChromaWave, new ColorConfig(60, isWave: true).Type);
        Assert.Equal(new Vector4(1, 1, 1, 0.5f), ColorConfig.PurpleSunset(60, 0.5f).SolidColor);
    }

    [Fact]
    public void ApplySettingsKeepsBoundsAndCloneCopies() {
        AnalogDisplay analog = AnalogDisplay.Default, other = AnalogDisplay.Default;
        other.X = 500;
        other.OutlineSize = 9;
        other.IndicatorColor = ColorConfig.Transparent;
        var applied = (AnalogDisplay) analog.ApplySettings(other);
        // ApplySettings copies the style but keeps the target's bounds. X stays 100, while
        // OutlineSize and the transparent indicator come across. A component of another type
        // throws.
        Assert.Equal((100, 9, 0f), (applied.X, applied.OutlineSize, applied.IndicatorColor.SolidColor.W));
        Assert.Throws<InvalidCastException>(() => analog.ApplySettings(InputDirection.Default));

        var direction = (InputDirection) InputDirection.Default.ApplySettings(
            new InputDirection { X = 1, Y = 1, Width = 1, Height = 1, Condition = Button.ShowCondition.WhileFeather, Tint = ColorConfig.Transparent });
        Assert.Equal((100, Button.ShowCondition.WhileFeather), (direction.X, direction.Condition));

        var layout = new Layout { Name = "Built-in", BuiltIn = true, Components = [analog] };
        Layout copy = layout.Clone();
        ((AnalogDisplay) copy.Components[0]).IndicatorColor.SolidColor.X = 0;
        copy.Components[0].X = 0;
        Assert.Equal((1f, 100), (analog.IndicatorColor.SolidColor.X, analog.X));
        Assert.Equal(("Built-in", false, true), (copy.Name, copy.BuiltIn, layout.Clone(allowBuiltIn: true).BuiltIn));
    }
}
