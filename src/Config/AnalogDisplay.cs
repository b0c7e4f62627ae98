/*
 * Draws a circular analog-stick indicator as one input-display component and edits its settings in
 * an ImGui panel. Static hooks build three virtual joysticks from the gameplay, move-only and
 * dash-only direction binds when input initializes, and deregister them when input is torn down.
 * Render sums the enabled joysticks' values and draws a dot over a circle drawn by
 * CircleBackgroundEffect. It ends the caller's sprite batch and begins a new one afterwards, so a
 * batch must be active when it is called. Until the hooks have built the joysticks, Render reads
 * the game's feather and aim inputs instead.
 */
using System;
using Celeste.Mod.InputDisplay.Effects;
using static Celeste.Mod.InputDisplay.Config.Layout;
using Celeste.Mod.InputDisplay.UI;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using YamlDotNet.Serialization;

namespace Celeste.Mod.InputDisplay.Config;

/// <summary>
/// Position and size are in layout pixels. Configure keeps Width equal to Height, and
/// ForceAspectRatio asks the layout for a square.
/// </summary>
public class AnalogDisplay : IComponent {
    public required int X { get; set; }
    public required int Y { get; set; }
    public required int Width { get; set; }
    public required int Height { get; set; }

    /// <summary>
    /// The initializer only applies where a caller leaves the field out. Every field here is
    /// required, so the serializer or an object initializer supplies the value.
    /// </summary>
    public required bool IncludeGameplay = true;
    public required bool IncludeMoveOnly;
    public required bool IncludeDashOnly;

    public required float IndicatorSize;
    public required int OutlineSize;
    public required ShowCondition Condition;
    public required ColorConfig IndicatorColor;
    public required ColorConfig BackgroundColor;
    public required ColorConfig OutlineColor;

    /// <summary>
    /// Returns a new instance on each access, so callers can change the result freely. The
    /// background is half-transparent gray, which ColorConfig un-premultiplies on conversion.
    /// </summary>
    public static AnalogDisplay Default => new AnalogDisplay {
        X = 100,
        Y = 100,
        Width = 96,
        Height = 96,
        IndicatorSize = 1f,
        OutlineSize = 4,
        IncludeGameplay = true,
        IncludeMoveOnly = false,
        IncludeDashOnly = false,
        Condition = ShowCondition.WhileController,
        IndicatorColor = new ColorConfig(Color.White),
        BackgroundColor = new ColorConfig(Color.Gray * 0.7f),
        OutlineColor = new ColorConfig(Color.White)
    };

    [YamlIgnore]
    public string Name => "Analog Display";

    /// <summary>
    /// Unlike Name, this is serialized, presumably so a stored entry can be matched back to this
    /// component type.
    /// </summary>
    public string Type => "AnalogDisplay";

    [YamlIgnore]
    public int MinWidth => IComponent.AlignToGridSize(50, 3);
    [YamlIgnore]
    public int MinHeight => IComponent.AlignToGridSize(50, 3);

    [YamlIgnore]
    public float? ForceAspectRatio => 1;

    /// <summary>
    /// These are shared by every AnalogDisplay instance. They stay null until the input-initialize
    /// event fires.
    /// </summary>
    private static VirtualJoystick GameplayJoystick;
    private static VirtualJoystick MoveOnlyJoystick;
    private static VirtualJoystick DashOnlyJoystick;

    /// <summary>
    /// Subscribes the joystick setup and teardown to Everest's input events. Unload removes the
    /// same handlers, so the two calls must be paired.
    /// </summary>
    internal static void Load() {
        Everest.Events.Input.OnInitialize += Event_InputInitialize;
        Everest.Events.Input.OnDeregister += Event_InputDeregister;
    }

    internal static void Unload() {
        Everest.Events.Input.OnInitialize -= Event_InputInitialize;
        Everest.Events.Input.OnDeregister -= Event_InputDeregister;
    }

    /// <summary>
    /// Each joystick reads its four direction binds plus the configured gamepad. It uses a deadzone
    /// of 0, and TakeNewer lets the most recently pressed of two opposite directions win.
    /// </summary>
    private static void Event_InputInitialize() {
        GameplayJoystick = new VirtualJoystick(Settings.Instance.Up, Settings.Instance.Down, Settings.Instance.Left,
            Settings.Instance.Right, Input.Gamepad, 0f, VirtualInput.OverlapBehaviors.TakeNewer);
        MoveOnlyJoystick = new VirtualJoystick(Settings.Instance.UpMoveOnly, Settings.Instance.DownMoveOnly,
            Settings.Instance.LeftMoveOnly, Settings.Instance.RightMoveOnly, Input.Gamepad, 0f,
            VirtualInput.OverlapBehaviors.TakeNewer);
        DashOnlyJoystick = new VirtualJoystick(Settings.Instance.UpDashOnly, Settings.Instance.DownDashOnly,
            Settings.Instance.LeftDashOnly, Settings.Instance.RightDashOnly, Input.Gamepad, 0f,
            VirtualInput.OverlapBehaviors.TakeNewer);
    }

    /// <summary>
    /// The null-conditional calls cover a deregister event that arrives before any initialize
    /// event.
    /// </summary>
    private static void Event_InputDeregister() {
        GameplayJoystick?.Deregister();
        MoveOnlyJoystick?.Deregister();
        DashOnlyJoystick?.Deregister();
    }

    /// <summary>
    /// The target opacity is 1 while the show condition holds. While the layout editor overlay is
    /// open it is 0.3 instead of 0, so hidden components stay visible for positioning. selfFade
    /// moves toward that target at 7 units per second, so a full fade takes about 0.14 s. When the
    /// combined fade reaches 0, the method returns before touching the caller's sprite batch.
    /// </summary>
    public void Render(float x, float y, float w, float h, float scale, float fade,
        Layout layout, Matrix spriteBatchMatrix) {
        float backgroundFade = Engine.Scene is IOverlayHandler overlayHandler &&
                               overlayHandler.Overlay is LayoutConfigOverlay
            ? 0.3f
            : 0;
        selfFade = Calc.Approach(selfFade, ConditionActive(Condition) ? 1f : backgroundFade, Engine.DeltaTime * 7f);
        fade *= selfFade;
        if (fade <= 0f) {
            return;
        }
        // The circle shader draws raw primitives straight to the device, so the sprite batch has
        // to be ended first.
        Draw.SpriteBatch.End();

        CircleBackgroundEffect.Render(x, y, w, h, OutlineSize * scale, BackgroundColor, OutlineColor, fade);
        // Values from the selected sources are added before clamping. Gameplay (1,0) plus
        // move-only (1,0) gives 2, which clamps to 1. Opposite inputs such as (1,0) and (-1,0)
        // cancel to 0.
        float valueX = 0, valueY = 0;
        if (IncludeGameplay) {
            valueX += (GameplayJoystick ?? Input.Feather).Value.X;
            valueY += (GameplayJoystick ?? Input.Feather).Value.Y;
        }
        if (IncludeMoveOnly) {
            valueX += (MoveOnlyJoystick ?? Input.Feather).Value.X;
            valueY += (MoveOnlyJoystick ?? Input.Feather).Value.Y;
        }
        if (IncludeDashOnly) {
            valueX += (DashOnlyJoystick ?? Input.Aim).Value.X;
            valueY += (DashOnlyJoystick ?? Input.Aim).Value.Y;
        }
        // The dot maps stick value -1..1 onto the circle's span. With x = 100, w = 96 and valueX =
        // 0.5, the dot is centered at 100 + 48 + 24 = 172. ColorEffect then tints the white sprite
        // with IndicatorColor.
        ColorEffect.Begin(IndicatorColor, spriteBatchMatrix);
        GFX.Gui["dot_outline"].DrawCentered(
            new Vector2(
                x + w / 2 + Math.Clamp(valueX, -1f, 1f) * (w / 2),
                y + h / 2 + Math.Clamp(valueY, -1f, 1f) * (h / 2)
            ), Color.White * fade, IndicatorSize * scale
        );
        ColorEffect.End();
        // This restarts a batch with this state and the caller's matrix, so the caller can keep
        // drawing afterwards.
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            null, RasterizerState.CullNone, null, spriteBatchMatrix);
    }

    /// <summary>
    /// This is kept per instance and is not serialized, so each display fades on its own and starts
    /// fully visible.
    /// </summary>
    private float selfFade = 1f;

    /// <summary>
    /// Bounds are edited as a center and a radius, then written back as a square. For 96x96 at X =
    /// 100, r = 48 and cx = 148. Raising the radius to 60 gives X = 88 and Width = 120, and the
    /// center stays put. A non-square or odd size is squared down: 96x80 becomes 80x80, and a width
    /// of 97 becomes 96.
    /// </summary>
    public void Configure() {
        ImGui.SeparatorText("Bounds");
        int r = Math.Min(Width, Height) / 2;
        int cx = X + r, cy = Y + r;
        ImGui.DragInt("X", ref cx, 3f, 0, 1920 - Width, "%d", ImGuiSliderFlags.AlwaysClamp);
        ImGui.DragInt("Y", ref cy, 3f, 0, 1080 - Height, "%d", ImGuiSliderFlags.AlwaysClamp);
        ImGui.DragInt("Radius", ref r, 2f, 0, 512, "%d", ImGuiSliderFlags.AlwaysClamp);
        X = cx - r;
        Y = cy - r;
        Width = r * 2;
        Height = r * 2;

        ImGui.SeparatorText("Display");
        ImGui.Checkbox("Include Gameplay Directions", ref IncludeGameplay);
        ImGui.Checkbox("Include Move-Only Directions", ref IncludeMoveOnly);
        ImGui.Checkbox("Include Dash-Only Directions", ref IncludeDashOnly);
        ImGui.Spacing();
        if (ImGui.BeginCombo("Show Condition", ConditionName(Condition))) {
            foreach (ShowCondition condition in Enum.GetValues<ShowCondition>()) {
                if (ImGui.Selectable(ConditionName(condition), condition == Condition)) {
                    Condition = condition;
                }
            }

            ImGui.EndCombo();
        }

        ImGui.SeparatorText("Colors");
        ColorConfig.Configure(ref IndicatorColor, "Indicator");
        ColorConfig.Configure(ref BackgroundColor, "Background");
        ColorConfig.Configure(ref OutlineColor, "Outline");
    }

    /// <summary>
    /// Keeps this instance's position and size, and takes every other setting from the other
    /// instance. The cast throws InvalidCastException if the other instance is not an
    /// AnalogDisplay.
    /// </summary>
    public IComponent ApplySettings(IComponent other) {
        AnalogDisplay otherDisplay = (AnalogDisplay)other;
        return new AnalogDisplay {
            X = X,
            Y = Y,
            Width = Width,
            Height = Height,
            IndicatorSize = otherDisplay.IndicatorSize,
            OutlineSize = otherDisplay.OutlineSize,
            IncludeGameplay = otherDisplay.IncludeGameplay,
            IncludeMoveOnly = otherDisplay.IncludeMoveOnly,
            IncludeDashOnly = otherDisplay.IncludeDashOnly,
            Condition = otherDisplay.Condition,
            IndicatorColor = otherDisplay.IndicatorColor,
            BackgroundColor = otherDisplay.BackgroundColor,
            OutlineColor = otherDisplay.OutlineColor
        };
    }

    /// <summary>
    /// ColorConfig is a struct, so the copy shares no color state with the original.
    /// </summary>
    public IComponent Clone() =>
        new AnalogDisplay {
            X = X,
            Y = Y,
            Width = Width,
            Height = Height,
            IndicatorSize = IndicatorSize,
            OutlineSize = OutlineSize,
            IncludeGameplay = IncludeGameplay,
            IncludeMoveOnly = IncludeMoveOnly,
            IncludeDashOnly = IncludeDashOnly,
            Condition = Condition,
            IndicatorColor = IndicatorColor,
            BackgroundColor = BackgroundColor,
            OutlineColor = OutlineColor
        };

    /// <summary>
    /// This must have a case for every ShowCondition member, because the combo in Configure lists
    /// them all and an unmapped value throws.
    /// </summary>
    internal static string ConditionName(ShowCondition condition) =>
        condition switch {
            ShowCondition.Always => "Always",
            ShowCondition.WhileController => "While using a Controller",
            ShowCondition.WhileFeather => "While using a Feather",
            _ => throw new ArgumentOutOfRangeException(nameof(condition), condition, null)
        };

    public enum ShowCondition {
        Always,
        WhileController,
        WhileFeather
    }

    /// <summary>
    /// WhileFeather holds only if a tracked Player is in the star-fly state and has finished its
    /// transform. With no player in the scene, the pattern fails and the result is false.
    /// </summary>
    public static bool ConditionActive(ShowCondition condition) =>
        condition switch {
            ShowCondition.Always => true,
            ShowCondition.WhileController => InputDisplayModule.ShowController,
            ShowCondition.WhileFeather => Engine.Scene.Tracker.GetEntity<Player>()
                                              is { StateMachine.State: Player.StStarFly, starFlyTransforming: false },
            _ => throw new ArgumentOutOfRangeException()
        };
}
