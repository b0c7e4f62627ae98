// Stand-in for the XNA API's graphics (Microsoft.Xna.Framework.Graphics): no renderer and no GPU.
// The device draws nothing; it records a line for each draw in Trace, while the host has turned the
// trace on, so that what the mod draws can be read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Only the state the trace reads is kept here. EffectPass.Apply stores its effect on the device,
/// and the next indexed draw describes that effect by its name and parameters. SpriteBatch writes a
/// line for each sprite it is given.
/// </summary>
public enum SpriteSortMode { Deferred }

public enum PrimitiveType { TriangleList }

public class BlendState {
    public static readonly BlendState AlphaBlend = new();
}

public class SamplerState {
    public static readonly SamplerState LinearClamp = new();
}

public class DepthStencilState {
    public static readonly DepthStencilState Default = new();
    public static readonly DepthStencilState None = new();
}

public enum CullMode { None }

public class RasterizerState {
    public static readonly RasterizerState CullNone = new();
    public CullMode CullMode { get; init; }
    public bool ScissorTestEnable { get; init; }
}

/// <summary>Vertices are read by the device through their Position field, for the trace.</summary>
public interface IVertexType;

public struct VertexPositionTexture(Vector3 position, Vector2 textureCoordinate) : IVertexType {
    public Vector3 Position = position;
    public Vector2 TextureCoordinate = textureCoordinate;
}

public struct VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate) : IVertexType {
    public Vector3 Position = position;
    public Color Color = color;
    public Vector2 TextureCoordinate = textureCoordinate;
}

public class Texture2D(GraphicsDevice graphicsDevice, int width, int height) {
    public int Width { get; } = width;
    public int Height { get; } = height;
    public string Name { get; set; }
    private byte[] data;

    public void SetData(byte[] data) => this.data = data;
}

public class TextureCollection {
    private readonly Texture2D[] textures = new Texture2D[16];

    public Texture2D this[int index] {
        get => textures[index];
        set => textures[index] = value;
    }
}

public class GraphicsDevice {
    public RasterizerState RasterizerState { get; set; } = RasterizerState.CullNone;
    public BlendState BlendState { get; set; } = BlendState.AlphaBlend;
    public Rectangle ScissorRectangle { get; set; }
    public TextureCollection Textures { get; } = new();

    /// <summary>One line a draw while not null; the host clears it at each frame.</summary>
    public List<string> Trace { get; set; }

    internal Effect AppliedEffect;

    /// <summary>
    /// Nothing is rasterized here; XNA would draw the triangles to the render target.
    /// </summary>
    public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
        int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct, IVertexType {
        if (Trace == null) {
            return;
        }
        var field = typeof(T).GetField("Position")!;
        var positions = indexData.Skip(indexOffset).Take(primitiveCount * 3)
            .Select(index => (Vector3) field.GetValue(vertexData[vertexOffset + index])!).ToList();
        var clip = RasterizerState.ScissorTestEnable ? $" clip {ScissorRectangle}" : "";
        Trace.Add(string.Create(CultureInfo.InvariantCulture,
            $"draw {AppliedEffect?.Describe()} triangles {primitiveCount}{clip} corners ({positions.Min(p => p.X)},{positions.Min(p => p.Y)})-({positions.Max(p => p.X)},{positions.Max(p => p.Y)})"));
    }
}

public class GraphicsDeviceManager(GraphicsDevice graphicsDevice) {
    public GraphicsDevice GraphicsDevice { get; } = graphicsDevice;
}

public class EffectParameter {
    internal object Value;

    public void SetValue(Matrix value) => Value = value;
    public void SetValue(Vector2 value) => Value = value;
    public void SetValue(Vector4 value) => Value = value;
    public void SetValue(float value) => Value = value;
    public void SetValue(int value) => Value = value;
    public void SetValue(float[] value) => Value = value;
    public void SetValue(Texture2D value) => Value = value;
    public void SetValue(bool value) => Value = value;
}

/// <summary>A placeholder shader declares nothing, so a parameter exists once it is asked for.</summary>
public class EffectParameterCollection {
    internal readonly SortedDictionary<string, EffectParameter> Parameters = new(StringComparer.Ordinal);

    public EffectParameter this[string name] {
        get {
            // An unknown name gets a new parameter here, where XNA returns null.
            if (!Parameters.TryGetValue(name, out var parameter)) {
                Parameters[name] = parameter = new EffectParameter();
            }
            return parameter;
        }
    }
}

public class EffectPass(Effect effect) {
    /// <summary>
    /// This only records the effect on the device, while XNA's Apply sets the shaders and their
    /// parameters for the next draw.
    /// </summary>
    public void Apply() => effect.GraphicsDevice.AppliedEffect = effect;
}

public class EffectTechnique(Effect effect) {
    public EffectPass[] Passes { get; } = [new EffectPass(effect)];
}

/// <summary>The compiled shader code is not run.</summary>
public class Effect {
    /// <summary>
    /// effectCode is ignored here, while XNA builds the effect's techniques and parameters from it.
    /// </summary>
    public Effect(GraphicsDevice graphicsDevice, byte[] effectCode) {
        GraphicsDevice = graphicsDevice;
        CurrentTechnique = new EffectTechnique(this);
    }

    public GraphicsDevice GraphicsDevice { get; }
    public string Name { get; set; }
    public EffectParameterCollection Parameters { get; } = new();
    public EffectTechnique CurrentTechnique { get; }

    internal string Describe() => (Name ?? GetType().Name) + string.Concat(Parameters.Parameters.Select(pair => " " + pair.Key + "=" + pair.Value.Value switch {
        float[] values => string.Join(",", values),
        Texture2D texture => texture.Name,
        var value => Convert.ToString(value, CultureInfo.InvariantCulture)
    }));
}

public class BasicEffect(GraphicsDevice device) : Effect(device, []) {
    public Matrix Projection { set => Parameters["Projection"].SetValue(value); }
    public bool TextureEnabled { set => Parameters["TextureEnabled"].SetValue(value); }
    public bool VertexColorEnabled { set => Parameters["VertexColorEnabled"].SetValue(value); }
    public Texture2D Texture { set => Parameters["Texture"].SetValue(value); }
}

/// <summary>Throws where XNA's does: Begin twice, or Draw and End outside Begin.</summary>
public class SpriteBatch(GraphicsDevice graphicsDevice) {
    private Effect effect;
    private bool begun;

    public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState,
        DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix transformMatrix) {
        if (begun) {
            throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
        }
        begun = true;
        this.effect = effect;
    }

    public void End() {
        if (!begun) {
            throw new InvalidOperationException("Begin must be called before calling End.");
        }
        begun = false;
    }

    /// <summary>Draws the texture centred on position.</summary>
    public void Draw(Texture2D texture, Vector2 position, Color color, float scale) {
        if (!begun) {
            throw new InvalidOperationException("Begin must be called before calling Draw.");
        }
        // The line is written at Draw, while XNA's SpriteBatch in Deferred mode sends its sprites
        // to the device only at End.
        graphicsDevice.Trace?.Add(string.Create(CultureInfo.InvariantCulture,
            $"sprite {texture.Name} at {position} color {color} scale {scale} effect {effect?.Name ?? "none"}"));
    }
}
