/*
 * Draws a layout component that shows the current movement direction as a GUI texture, and lets
 * the user edit its bounds, show condition and tint through ImGui. Render keeps its own smoothed
 * fade across frames in selfFade and multiplies it into the fade the layout passes in. Around the
 * draw it swaps the shared sprite batch for a tinted effect pass. Configure writes edited values
 * straight back to this instance. Clone and ApplySettings build new instances; ApplySettings takes
 * position and size from this one and the display settings from the other.
 */
using System;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using YamlDotNet.Serialization;
using Celeste.Mod.InputDisplay.Effects;
using Celeste.Mod.InputDisplay.UI;

namespace Celeste.Mod.InputDisplay.Config {
    public class InputDirection : Layout.IComponent {
        public static InputDirection Default => new() {
            X = 100, Y = 100, Width = 48, Height = 48, Condition = Button.ShowCondition.Always, Tint = new ColorConfig(Color.White)
        };

        public string Type => "InputDirection";
        [YamlIgnore]
        public string Name => "Input Direction";

        public required int X { get; set; }
        public required int Y { get; set; }
        public required int Width { get; set; }
        public required int Height { get; set; }

        [YamlIgnore]
        public int MinWidth => Layout.IComponent.AlignToGridSize(20);
        [YamlIgnore]
        public int MinHeight => Layout.IComponent.AlignToGridSize(20);
        /// <summary>
        /// A ratio of 1 keeps the component square, which matches Configure writing a single size
        /// into both Width and Height.
        /// </summary>
        [YamlIgnore]
        public float? ForceAspectRatio => 1;

        /// <summary>
        /// Persists between frames and starts at 1, so the component is fully visible on its first
        /// frame and then eases toward its target.
        /// </summary>
        private float selfFade = 1f;
        
        public required Button.ShowCondition Condition;
        public required ColorConfig Tint;

        public void Render(float x, float y, float w, float h, float scale, float fade, Layout layout, Matrix spriteBatchMatrix) {
            // Hide when editing layout
            var backgroundFade = Engine.Scene is IOverlayHandler { Overlay: LayoutConfigOverlay } ? 0.3f : 0f;
            // Moves toward 1 while the condition holds, otherwise toward 0, or 0.3 while the
            // layout editor overlay is open; at a rate of 7 per second, a full fade from 1 to 0
            // takes about 0.14 s.
            selfFade = Calc.Approach(selfFade, Button.ConditionActive(Condition, layout) ? 1 : backgroundFade, Engine.DeltaTime * 7);
            fade *= selfFade;
            if (fade <= 0) return;
            
            // With no input the outline dot is shown; otherwise the path comes from the axis
            // values, e.g. MoveX -1 and MoveY 1 give "controls/directions/-1x1".
            var texture = Input.MoveX.Value == 0 && Input.MoveY.Value == 0
                ? GFX.Gui["dot_outline"]
                : GFX.Gui[$"controls/directions/{Input.MoveX.Value}x{Input.MoveY.Value}"];
            
            // The batch is ended so the tint effect can draw in its own pass, and the final Begin
            // restarts it with alpha blending and the layout matrix so later drawing continues in
            // a normal batch.
            Draw.SpriteBatch.End();
            ColorEffect.Begin(Tint, spriteBatchMatrix);
            // Fits the texture inside the configured box, keeping its aspect ratio: a 48×48 box, a
            // 64×64 texture and scale 1 give 0.75.
            var buttonScale = MathF.Min(Width / (float)texture.Width, Height / (float)texture.Height) * scale;
            texture.DrawCentered(new Vector2(x + w / 2f, y + h / 2f), Color.White * fade, buttonScale);
            ColorEffect.End();
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, RasterizerState.CullNone, null, spriteBatchMatrix);
        }

        public void Configure() {
            ImGui.SeparatorText("Bounds");
            
            // Starts from the smaller side; writing it back to both sides keeps the component
            // square.
            int size = Math.Min(Width, Height);
            int x = X;
            int y = Y;
            ImGui.DragInt("X", ref x, 3, 0, 1920 - Width, "%d", ImGuiSliderFlags.AlwaysClamp);
            ImGui.DragInt("Y", ref y, 3, 0, 1080 - Height, "%d", ImGuiSliderFlags.AlwaysClamp);
            ImGui.DragInt("Size", ref size, 2, 0, 512, "%d", ImGuiSliderFlags.AlwaysClamp);
            X = x;
            Y = y;
            Width = size;
            Height = size;

            ImGui.SeparatorText("Display");
            
            if (ImGui.BeginCombo("Show Condition", Button.ConditionName(Condition))) {
                foreach (var condition in Enum.GetValues<Button.ShowCondition>()) {
                    if (ImGui.Selectable(Button.ConditionName(condition), condition == Condition))
                        Condition = condition;
                }

                ImGui.EndCombo();
            }

            ImGui.SeparatorText("Colors");
            
            ColorConfig.Configure(ref Tint, "Tint");
        }

        public Layout.IComponent ApplySettings(Layout.IComponent other) {
            // Throws InvalidCastException if the other component is not an InputDirection.
            var otherDirection = (InputDirection) other;
            return new InputDirection {X = X, Y = Y, Width = Width, Height = Height, Condition = otherDirection.Condition, Tint = otherDirection.Tint};
        }

        public Layout.IComponent Clone() {
            return new InputDirection {X = X, Y = Y, Width = Width, Height = Height, Condition = Condition, Tint = Tint};
        }
    }
}
