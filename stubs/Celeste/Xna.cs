// Stand-in for the XNA API's maths (Microsoft.Xna.Framework), which no registry serves here: only
// the members that the mod and the host call. They compute for real, with XNA's conventions
// (row vectors, translation in M41..M43, byte colour channels).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework;

public struct Color {
    public byte R, G, B, A;

    public Color(int r, int g, int b, int a) {
        R = (byte) Math.Clamp(r, 0, 255);
        G = (byte) Math.Clamp(g, 0, 255);
        B = (byte) Math.Clamp(b, 0, 255);
        A = (byte) Math.Clamp(a, 0, 255);
    }

    /// <summary>Packed as XNA packs it: red in the lowest byte, alpha in the highest.</summary>
    public Color(uint packedValue) : this((int) (packedValue & 0xff), (int) (packedValue >> 8 & 0xff),
        (int) (packedValue >> 16 & 0xff), (int) (packedValue >> 24)) { }

    public static Color White => new(255, 255, 255, 255);
    public static Color Gray => new(128, 128, 128, 255);

    /// <summary>Scales every channel and truncates, as XNA does: Gray * 0.7 is (89,89,89,178).</summary>
    public static Color operator *(Color color, float scale) =>
        new((int) (color.R * scale), (int) (color.G * scale), (int) (color.B * scale), (int) (color.A * scale));

    public override string ToString() => $"{{R:{R} G:{G} B:{B} A:{A}}}";
}

public struct Point(int x, int y) {
    public int X = x, Y = y;
}

public struct Vector2(float x, float y) {
    public float X = x, Y = y;

    public static Vector2 Zero => new(0, 0);
    public static Vector2 UnitX => new(1, 0);
    public static Vector2 UnitY => new(0, 1);
    public static Vector2 One => new(1, 1);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator *(Vector2 a, float scale) => new(a.X * scale, a.Y * scale);

    public static Vector2 Transform(Vector2 position, Matrix matrix) {
        System.Numerics.Vector2 result = System.Numerics.Vector2.Transform(new(position.X, position.Y), matrix.Value);
        return new Vector2(result.X, result.Y);
    }

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"{{X:{X} Y:{Y}}}");
}

public struct Vector3(float x, float y, float z) {
    public float X = x, Y = y, Z = z;
}

public struct Vector4(float x, float y, float z, float w) {
    public float X = x, Y = y, Z = z, W = w;

    public static Vector4 One => new(1, 1, 1, 1);

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"{{X:{X} Y:{Y} Z:{Z} W:{W}}}");
}

/// <summary>Kept as a System.Numerics matrix, which has XNA's layout and multiplication order.</summary>
public struct Matrix {
    internal System.Numerics.Matrix4x4 Value;

    public static Matrix Identity => new() { Value = System.Numerics.Matrix4x4.Identity };

    public static Matrix CreateTranslation(float x, float y, float z) =>
        new() { Value = System.Numerics.Matrix4x4.CreateTranslation(x, y, z) };

    public static Matrix CreateScale(float x, float y, float z) =>
        new() { Value = System.Numerics.Matrix4x4.CreateScale(x, y, z) };

    public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float near,
        float far) =>
        new() { Value = System.Numerics.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, near, far) };

    public static Matrix operator *(Matrix a, Matrix b) => new() { Value = a.Value * b.Value };

    /// <summary>Scale and translation, which is all that the mod's matrices hold.</summary>
    public override string ToString() =>
        string.Create(CultureInfo.InvariantCulture, $"{{Scale:{Value.M11},{Value.M22} Translation:{Value.M41},{Value.M42}}}");
}

public struct Rectangle(int x, int y, int width, int height) {
    public int X = x, Y = y, Width = width, Height = height;

    public static Rectangle Empty => new();

    public Point Center => new(X + Width / 2, Y + Height / 2);

    public void Inflate(int horizontalAmount, int verticalAmount) {
        X -= horizontalAmount;
        Y -= verticalAmount;
        Width += horizontalAmount * 2;
        Height += verticalAmount * 2;
    }

    public bool Intersects(Rectangle value) =>
        value.X < X + Width && X < value.X + value.Width && value.Y < Y + Height && Y < value.Y + value.Height;

    public override string ToString() => $"{{X:{X} Y:{Y} Width:{Width} Height:{Height}}}";
}
