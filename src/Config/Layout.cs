/*
 * Holds a named list of overlay components and draws them each frame in 1920×1080 screen space.
 * Each component is scaled about an anchor chosen by which third of the screen its center lies in.
 * Before drawing, Render finds the player's on-screen rectangle. Depending on the opacity
 * reduction setting, it then fades either the whole layout or single components toward a reduced
 * opacity when they overlap that rectangle. Fade values persist between Render calls in layoutFade
 * and componentFades, so opacity changes ease in over several frames. Clone copies the layout by
 * cloning each component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.InputDisplay.UI;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using YamlDotNet.Serialization;

namespace Celeste.Mod.InputDisplay.Config {
    public class Layout {
        public string Name { get; set; } = "Unnamed Layout";
        public List<IComponent> Components { get; set; } = [];
        /// <summary>
        /// Init-only; Clone clears it unless allowBuiltIn is passed.
        /// </summary>
        public bool BuiltIn { get; init; }

        private float layoutFade = 1f;
        /// <summary>
        /// Keyed by component instance, so a cloned component starts again from the default fade of
        /// 1.
        /// </summary>
        private readonly Dictionary<IComponent, float> componentFades = [];

        public interface IComponent {
            [YamlIgnore]
            public int Left => X;
            [YamlIgnore]
            public int Right => X + Width;
            [YamlIgnore]
            public int Top => Y;
            [YamlIgnore]
            public int Bottom => Y + Height;
            [YamlIgnore]
            public Rectangle Bounds => new(X, Y, Width, Height);
            
            /// <summary>
            /// With snapping on, returns at least the grid size times the factor: grid 32 and base
            /// 20 give 32. With snapping off, returns the base unchanged.
            /// </summary>
            protected static int AlignToGridSize(int baseValue, int gridSizeFactor = 1)
                => InputDisplayModule.Settings.LayoutGridSnapping ? Math.Max(InputDisplayModule.Settings.LayoutGridSize * gridSizeFactor, baseValue) : baseValue;
            
            public string Type { get; }
            public string Name { get; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            public int MinWidth { get; }
            public int MinHeight { get; }
            public float? ForceAspectRatio { get; }

            public void Render(float x, float y, float w, float h, float scale, float fade, Layout layout, Matrix spriteBatchMatrix);
            public void Configure();
            public IComponent ApplySettings(IComponent other);

            public IComponent Clone();
        }

        public void Render(float scale, float fade, Matrix spriteBatchMatrix) {
            // matrices[x, y] scales about the point (960x, 540y), meaning the left edge, center or
            // right edge horizontally. With scale 0.5 and x = 2, X = 1800 maps to (1800 - 1920) *
            // 0.5 + 1920 = 1860, so right-side components stay near the right edge.
            var matrices = new Matrix[3, 3];
            for (var y = 0; y < 3; y++) {
                for (var x = 0; x < 3; x++) {
                    matrices[x, y] = Matrix.CreateTranslation(-1920f * (x / 2f), -1080f * (y / 2f), 0) *
                        Matrix.CreateScale(scale, scale, 1) *
                        Matrix.CreateTranslation(1920f * (x / 2f), 1080f * (y / 2f), 0);
                }
            }

            // Stays empty when no Player is tracked.
            var playerRect = Rectangle.Empty;
            if (Engine.Scene.Tracker.GetEntity<Player>() is { } player) {
                var topLeft = player.level.WorldToScreen(player.TopLeft);
                var bottomRight = player.level.WorldToScreen(player.BottomRight);
                // Min and Abs give a non-negative size whichever way the conversion orders the two
                // corners.
                playerRect = new Rectangle((int) Math.Min(topLeft.X, bottomRight.X), (int) Math.Min(topLeft.Y, bottomRight.Y), (int) Math.Abs(topLeft.X - bottomRight.X), (int) Math.Abs(topLeft.Y - bottomRight.Y));
                // Grows each side by 8, so the width and height each grow by 16.
                playerRect.Inflate(8, 8);
            }
            
            switch (InputDisplayModule.Settings.OpacityReduction) {
                case InputDisplayModuleSettings.OpacityReductionTarget.None:
                    // Uses the raw delta time, so the fade is unaffected by game time scaling; it
                    // approaches the normal opacity at 8 per second.
                    layoutFade = Calc.Approach(layoutFade, InputDisplayModule.Settings.NormalOpacity, Engine.RawDeltaTime * 8);
                    fade *= layoutFade;
                    foreach (var component in Components) {
                        var center = component.Bounds.Center;
                        // Picks the anchor column from the center's third of the screen: center.X
                        // 1500 gives 1500 / 1920 * 3 = 2.34, truncated to 2. The clamp keeps
                        // off-canvas components within 0..2.
                        var screenX = Math.Clamp((int) (center.X / 1920f * 3), 0, 2);
                        var screenY = Math.Clamp((int) (center.Y / 1080f * 3), 0, 2);
                        // Only the top-left corner goes through the matrix; the size is scaled
                        // separately by the same factor.
                        var renderPosition = Vector2.Transform(new Vector2(component.X, component.Y), matrices[screenX, screenY]);
                        var renderSize = new Vector2(component.Width * scale, component.Height * scale);
                        component.Render(renderPosition.X, renderPosition.Y, renderSize.X, renderSize.Y, scale, fade, this, spriteBatchMatrix);
                    }
                    break;
                case InputDisplayModuleSettings.OpacityReductionTarget.Layout: {
                    // A single overlapping component is enough to fade the whole layout.
                    var shouldReduceOpacity = Components.Any(component => {
                        var center = component.Bounds.Center;
                        var screenX = Math.Clamp((int) (center.X / 1920f * 3), 0, 2);
                        var screenY = Math.Clamp((int) (center.Y / 1080f * 3), 0, 2);
                        var renderPosition = Vector2.Transform(new Vector2(component.X, component.Y), matrices[screenX, screenY]);
                        var renderSize = new Vector2(component.Width * scale, component.Height * scale);
                        var rect = new Rectangle((int) renderPosition.X, (int) renderPosition.Y, (int) renderSize.X, (int) renderSize.Y);
                        return playerRect.Intersects(rect);
                    });
                    layoutFade = Calc.Approach(layoutFade, shouldReduceOpacity ? InputDisplayModule.Settings.ReducedOpacity : InputDisplayModule.Settings.NormalOpacity, Engine.RawDeltaTime * 8);
                    fade *= layoutFade;
                    foreach (var component in Components) {
                        var center = component.Bounds.Center;
                        var screenX = Math.Clamp((int) (center.X / 1920f * 3), 0, 2);
                        var screenY = Math.Clamp((int) (center.Y / 1080f * 3), 0, 2);
                        var renderPosition = Vector2.Transform(new Vector2(component.X, component.Y), matrices[screenX, screenY]);
                        var renderSize = new Vector2(component.Width * scale, component.Height * scale);
                        component.Render(renderPosition.X, renderPosition.Y, renderSize.X, renderSize.Y, scale, fade, this, spriteBatchMatrix);
                    }
                    break;
                }
                // This mode neither updates nor applies layoutFade; each component eases its own
                // fade, and that fade is multiplied with the incoming fade.
                case InputDisplayModuleSettings.OpacityReductionTarget.Component:
                    foreach (var component in Components) {
                        var center = component.Bounds.Center;
                        var screenX = Math.Clamp((int) (center.X / 1920f * 3), 0, 2);
                        var screenY = Math.Clamp((int) (center.Y / 1080f * 3), 0, 2);
                        var renderPosition = Vector2.Transform(new Vector2(component.X, component.Y), matrices[screenX, screenY]);
                        var renderSize = new Vector2(component.Width * scale, component.Height * scale);
                        var rect = new Rectangle((int) renderPosition.X, (int) renderPosition.Y, (int) renderSize.X, (int) renderSize.Y);
                        var shouldReduceOpacity = playerRect.Intersects(rect);
                        var targetFade = shouldReduceOpacity ? InputDisplayModule.Settings.ReducedOpacity : InputDisplayModule.Settings.NormalOpacity;
                        // A component seen for the first time starts fully opaque.
                        var currentFade = componentFades.GetValueOrDefault(component, 1f);
                        currentFade = Calc.Approach(currentFade, targetFade, Engine.RawDeltaTime * 8);
                        componentFades[component] = currentFade;
                        component.Render(renderPosition.X, renderPosition.Y, renderSize.X, renderSize.Y, scale, fade * currentFade, this, spriteBatchMatrix);
                    }
                    break;
                default:
                    // Reached only for a value outside the defined enum members.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Components are cloned one by one, so edits to the copy do not move the original's
        /// components.
        /// </summary>
        public Layout Clone(bool allowBuiltIn = false)
            => new Layout {Name = Name, Components = [..Components.Select(component => component.Clone())], BuiltIn = BuiltIn && allowBuiltIn};
    }
}
