/*
 * Draws a circular background with an outline by running a custom shader over one screen-space
 * quad. The vertex layout, pixel-to-clip matrix and render-state setup match the button background
 * effect. The shader gets only the shorter side of the rectangle, so a non-square rectangle still
 * produces a round shape. Nothing here uses the sprite batch, so one must not be active while this
 * runs.
 */
using System;
using Celeste.Mod.InputDisplay.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.InputDisplay.Effects;

public static class CircleBackgroundEffect {
    private static readonly Effect FxCircleBackground = EffectUtil.LoadEffect("InputDisplay/CircleBackground");

    private static readonly int[] QuadIndices = [ 0, 1, 3, 0, 3, 2 ];

    public static void Render(float x, float y, float w, float h, float outlineSize, ColorConfig backgroundColor,
        ColorConfig outlineColor, float fade) {
        // Each corner is pushed out by outlineSize so the outline ring fits outside the w by h
        // disc.
        VertexPositionTexture[] vertices = [
            new VertexPositionTexture(new Vector3(x - outlineSize, y - outlineSize, 0.0f), Vector2.Zero),
            new VertexPositionTexture(new Vector3(x + w + outlineSize, y - outlineSize, 0.0f), Vector2.UnitX),
            new VertexPositionTexture(new Vector3(x - outlineSize, y + h + outlineSize, 0.0f), Vector2.UnitY),
            new VertexPositionTexture(new Vector3(x + w + outlineSize, y + h + outlineSize, 0.0f), Vector2.One)
        ];

        int scaledW, scaledH;
        // When drawing into the hi-res buffer, that buffer's size is used. Otherwise the code
        // assumes a 1920x1080 target.
        if (HiresRenderer.DrawToBuffer) {
            scaledW = HiresRenderer.Buffer.Width;
            scaledH = HiresRenderer.Buffer.Height;
        } else {
            scaledW = 1920;
            scaledH = 1080;
        }
        // view matrix
        Matrix screen = Matrix.CreateTranslation(-scaledW / 2.0f, -scaledH / 2.0f, 0f) *
                        Matrix.CreateScale(2f / scaledW, -2f / scaledH, 1f);

        FxCircleBackground.Parameters["Screen"].SetValue(screen);
        // The circle's diameter comes from the shorter side. For 96x80, that is 80.
        FxCircleBackground.Parameters["DisplaySize"].SetValue(Math.Min(w, h));
        FxCircleBackground.Parameters["OutlineSize"].SetValue(outlineSize);
        FxCircleBackground.Parameters["Time"].SetValue(Engine.Scene.RawTimeActive);
        FxCircleBackground.Parameters["Fade"].SetValue(fade);

        backgroundColor.ApplyTo(FxCircleBackground, "Background");
        outlineColor.ApplyTo(FxCircleBackground, "Outline");

        Engine.Instance.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        Engine.Instance.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        // Slot 0 holds the gradient sampled by the Purple Sunset color mode.
        Engine.Graphics.GraphicsDevice.Textures[0] = GFX.Misc["purplesunset"].Texture.Texture;

        foreach (EffectPass pass in FxCircleBackground.CurrentTechnique.Passes) {
            pass.Apply();
            Engine.Instance.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                vertices, 0, vertices.Length, QuadIndices, 0, 2);
        }
    }
}
