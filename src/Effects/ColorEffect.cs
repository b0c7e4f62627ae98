/*
 * Applies ColorConfig coloring through shaders in two ways. Begin and End wrap a sprite batch that
 * uses the color shader, so sprites drawn in between are tinted by the config.
 * PrimitiveColorEffect draws caller-supplied indexed triangles directly with a transform matrix.
 * Both bind the purple-sunset texture for the animated modes, on slot 1 for sprites and slot 0 for
 * primitives.
 */
using Celeste.Mod.InputDisplay.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.InputDisplay.Effects;

public static class ColorEffect {
    /// <summary>
    /// Shader parameter names come from ToString on these members, so renaming a member breaks the
    /// parameter lookup.
    /// </summary>
    private enum Parameters {
        Time,
        ColorType, SolidColor,
        AnimationSpeed
    }

    private static readonly Effect FxColor = EffectUtil.LoadEffect("InputDisplay/Color");

    private static string ParameterName(Parameters param) => param.ToString();

    public static void Begin(ColorConfig config, Matrix matrix) {
        FxColor.Parameters[ParameterName(Parameters.Time)].SetValue(Engine.Scene.RawTimeActive);
        FxColor.Parameters[ParameterName(Parameters.ColorType)].SetValue((int)config.Type);
        FxColor.Parameters[ParameterName(Parameters.SolidColor)].SetValue(config.SolidColor);
        FxColor.Parameters[ParameterName(Parameters.AnimationSpeed)].SetValue(config.AnimationSpeed);
        Engine.Instance.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        Engine.Instance.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        // Slot 0 is taken by each sprite's own texture once the batch draws, so the gradient goes
        // in slot 1.
        Engine.Graphics.GraphicsDevice.Textures[1] = GFX.Misc["purplesunset"].Texture.Texture;
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.Default, RasterizerState.CullNone, FxColor, matrix);
    }

    public static void End() {
        Draw.SpriteBatch.End();
    }

    /// <summary>
    /// The shader receives the numeric value, so the member order must match the shader's mode
    /// numbers. ColorConfig.Configure also lists the modes in this order.
    /// </summary>
    public enum ColorType : uint {
        Solid,
        PurpleSunset,
        ChromaStatic,
        ChromaWave
    }
}

public class PrimitiveColorEffect {
    private static readonly Effect FxPrimitiveColor = EffectUtil.LoadEffect("InputDisplay/PrimitiveColor");

    /// <summary>
    /// The index array is read as a triangle list. 6 indices give 2 triangles, and leftover indices
    /// beyond a multiple of 3 are not drawn. No sprite batch may be active while this runs.
    /// </summary>
    public static void Render<T>(T[] vertices, int[] indices, Matrix matrix, ColorConfig config) where T : struct, IVertexType {
        FxPrimitiveColor.Parameters["World"].SetValue(matrix);
        FxPrimitiveColor.Parameters["Time"].SetValue(Engine.Scene.RawTimeActive);
        FxPrimitiveColor.Parameters["ColorType"].SetValue((int)config.Type);
        FxPrimitiveColor.Parameters["SolidColor"].SetValue(config.SolidColor);
        FxPrimitiveColor.Parameters["AnimationSpeed"].SetValue(config.AnimationSpeed);

        Engine.Instance.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        Engine.Instance.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        Engine.Graphics.GraphicsDevice.Textures[0] = GFX.Misc["purplesunset"].Texture.Texture;

        foreach (EffectPass pass in FxPrimitiveColor.CurrentTechnique.Passes) {
            pass.Apply();
            Engine.Instance.GraphicsDevice.DrawUserIndexedPrimitives(
                PrimitiveType.TriangleList,
                vertices, 0, vertices.Length, indices, 0, indices.Length / 3
            );
        }
    }
}
