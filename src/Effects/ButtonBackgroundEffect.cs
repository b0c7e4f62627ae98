/*
 * Draws a rounded-rectangle button background with an outline and per-bind press fades, using a
 * custom shader on a single quad. The quad is given in target pixels and turned into clip space by
 * a screen matrix that the shader applies. The sprite batch plays no part, so callers must end any
 * active batch first, as AnalogDisplay does for the circle variant.
 */
using System;
using Celeste.Mod.InputDisplay.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.InputDisplay.Effects;

public static class ButtonBackgroundEffect {
    private static readonly Effect FxButton = EffectUtil.LoadEffect("InputDisplay/Button");

    /// <summary>
    /// This must match the size of the shader's BindFades array, since a fixed-length array of this
    /// size is always uploaded.
    /// </summary>
    public const int MaxButtonBinds = 8;

    /// <summary>
    /// These form two triangles over the corners: top-left, top-right, bottom-right, then top-left,
    /// bottom-right, bottom-left.
    /// </summary>
    private static readonly int[] QuadIndices = [ 0, 1, 3, 0, 3, 2 ];

    public static void Render(float x, float y, float w, float h, float outlineSize, float borderRadius,
        ColorConfig backgroundColor, ColorConfig backgroundPressedColor, ColorConfig outlineColor, float[] bindFades,
        float fade) {
        // The quad grows by outlineSize on every side so the outline can fall outside the button's
        // own rectangle. The UVs run from 0 to 1 across the grown quad.
        VertexPositionTexture[] vertices = [
            new VertexPositionTexture(new Vector3(x - outlineSize, y - outlineSize, 0.0f), Vector2.Zero),
            new VertexPositionTexture(new Vector3(x + w + outlineSize, y - outlineSize, 0.0f), Vector2.UnitX),
            new VertexPositionTexture(new Vector3(x - outlineSize, y + h + outlineSize, 0.0f), Vector2.UnitY),
            new VertexPositionTexture(new Vector3(x + w + outlineSize, y + h + outlineSize, 0.0f), Vector2.One)
        ];

        int scaledW, scaledH;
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

        FxButton.Parameters["Screen"].SetValue(screen);
        FxButton.Parameters["ButtonSize"].SetValue(new Vector2(w, h));
        FxButton.Parameters["OutlineSize"].SetValue(outlineSize);
        // borderRadius is a fraction of half the shorter side. With w = 60, h = 40 and 0.5, the
        // radius is 10 pixels.
        FxButton.Parameters["BorderRadius"].SetValue(Math.Min(w / 2, h / 2) * borderRadius);
        FxButton.Parameters["Time"].SetValue(Engine.Scene.RawTimeActive);
        FxButton.Parameters["Fade"].SetValue(fade);

        backgroundColor.ApplyTo(FxButton, "Background");
        backgroundPressedColor.ApplyTo(FxButton, "BackgroundPressed");
        outlineColor.ApplyTo(FxButton, "Outline");

        // Binds beyond the eighth are dropped. Unused slots stay 0, and BindCount tells the shader
        // how many slots are real.
        float[] fadesArray = new float[MaxButtonBinds];
        for (int i = 0; i < Math.Min(bindFades.Length, MaxButtonBinds); i++) {
            fadesArray[i] = bindFades[i];
        }
        FxButton.Parameters["BindCount"].SetValue(Math.Min(bindFades.Length, MaxButtonBinds));
        FxButton.Parameters["BindFades"].SetValue(fadesArray);

        Engine.Instance.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        Engine.Instance.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        // The purple-sunset texture is bound for the animated color modes, since ColorConfig can
        // select them for any of the three colors.
        Engine.Graphics.GraphicsDevice.Textures[0] = GFX.Misc["purplesunset"].Texture.Texture;

        foreach (EffectPass pass in FxButton.CurrentTechnique.Passes) {
            pass.Apply();
            Engine.Instance.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                vertices, 0, vertices.Length, QuadIndices, 0, 2);
        }
    }
}
