/*
 * Describes how a shader should color something: a solid RGBA color or one of three animated
 * modes, with an animation speed. ApplyTo uploads these under prefixed parameter names for shaders
 * that take several colors, and ColorEffect uploads them under plain names. Configure edits a
 * config in place through ImGui. Solid colors are stored straight, not premultiplied: conversions
 * from XNA Color divide RGB by alpha, while the uint and byte overloads take their channels as
 * given.
 */
using System;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.InputDisplay.Effects;

public struct ColorConfig {
    public ColorEffect.ColorType Type = ColorEffect.ColorType.Solid;
    public Vector4 SolidColor = new();
    public float AnimationSpeed;

    /// <summary>
    /// Field initializers still run, so this yields Solid with a zero color and an AnimationSpeed
    /// of 0.
    /// </summary>
    public ColorConfig() { }

    /// <summary>
    /// An XNA Color from scaling, such as Gray * 0.7f, has premultiplied channels, and dividing by
    /// alpha recovers the base color. For example, (64,64,64,128) becomes about (0.5,0.5,0.5,0.5).
    /// Zero alpha skips the division to avoid dividing by zero.
    /// </summary>
    public ColorConfig(Color color) {
        float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f, a = color.A / 255f;
        SolidColor = a != 0 ? new Vector4(r / a, g / a, b / a, a) : new Vector4(r, g, b, a);
        Type = ColorEffect.ColorType.Solid;
        AnimationSpeed = 120;
    }

    /// <summary>
    /// Animated modes use a white SolidColor. Only its alpha is edited by Configure.
    /// </summary>
    public ColorConfig(float animationSpeed, bool isWave) {
        Type = isWave
            ? ColorEffect.ColorType.ChromaWave
            : ColorEffect.ColorType.ChromaStatic;
        SolidColor = Vector4.One;
        AnimationSpeed = animationSpeed;
    }

    public static ColorConfig Color(Color color) {
        float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f, a = color.A / 255f;
        return new ColorConfig {
            Type = ColorEffect.ColorType.Solid,
            AnimationSpeed = 120,
            SolidColor = a != 0 ? new Vector4(r / a, g / a, b / a, a) : new Vector4(r, g, b, a)
        };
    }

    /// <summary>
    /// Red is in the high byte and alpha in the low byte. For example, 0xFF000080 gives red at
    /// about half alpha.
    /// </summary>
    public static ColorConfig Color(uint rgbaColor) => new() {
        Type = ColorEffect.ColorType.Solid,
        AnimationSpeed = 120,
        SolidColor = new Vector4(
            ((rgbaColor >> 24) & 0xff) / 255f,
            ((rgbaColor >> 16) & 0xff) / 255f,
            ((rgbaColor >> 08) & 0xff) / 255f,
            ((rgbaColor >> 00) & 0xff) / 255f
        )
    };

    public static ColorConfig Color(byte r, byte g, byte b, byte a) => new() {
        Type = ColorEffect.ColorType.Solid,
        AnimationSpeed = 120,
        SolidColor = new Vector4(r / 255f, g / 255f, b / 255f, a / 255f)
    };

    public static ColorConfig PurpleSunset(float animationSpeed, float alpha = 1f) => new() {
        Type = ColorEffect.ColorType.PurpleSunset,
        AnimationSpeed = animationSpeed,
        SolidColor = new Vector4(1, 1, 1, alpha),
    };

    public static ColorConfig ChromaStatic(float animationSpeed, float alpha = 1f) => new() {
        Type = ColorEffect.ColorType.ChromaStatic,
        AnimationSpeed = animationSpeed,
        SolidColor = new Vector4(1, 1, 1, alpha)
    };

    public static ColorConfig ChromaWave(float animationSpeed, float alpha = 1f) => new() {
        Type = ColorEffect.ColorType.ChromaWave,
        AnimationSpeed = animationSpeed,
        SolidColor = new Vector4(1, 1, 1, alpha)
    };

    /// <summary>
    /// The effect must declare name_ColorType, name_SolidColor and name_AnimationSpeed. A missing
    /// one makes the parameter lookup return null.
    /// </summary>
    public readonly void ApplyTo(Effect effect, string name) {
        effect.Parameters[name + "_ColorType"].SetValue((int)Type);
        effect.Parameters[name + "_SolidColor"].SetValue(SolidColor);
        effect.Parameters[name + "_AnimationSpeed"].SetValue(AnimationSpeed);
    }

    public static readonly ColorConfig Transparent = Color(0x00000000);

    /// <summary>
    /// A fixed 150-pixel type combo sits on one line with the rest of the item width. Solid mode
    /// fills that rest with one color editor. Animated modes split it between a speed slider (1 to
    /// 300) and an alpha slider shown as 0 to 100 percent but stored in SolidColor.W as 0 to 1.
    /// Switching type keeps SolidColor, so a solid color's alpha carries over. The "##" labels hide
    /// their text while keeping the ImGui IDs distinct per label.
    /// </summary>
    public static void Configure(ref ColorConfig config, string label) {
        static string TypeName(ColorEffect.ColorType type) =>
            type switch {
                ColorEffect.ColorType.Solid => "Solid Color",
                ColorEffect.ColorType.PurpleSunset => "Purple Sunset",
                ColorEffect.ColorType.ChromaStatic => "Chroma (Static)",
                ColorEffect.ColorType.ChromaWave => "Chroma (Wave)",
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };

        float contentWidth = ImGui.CalcItemWidth();
        ImGui.PushItemWidth(150f);
        if (ImGui.BeginCombo($"##ColorType_{label}", TypeName(config.Type))) {
            foreach (ColorEffect.ColorType t in Enum.GetValues<ColorEffect.ColorType>()) {
                if (ImGui.Selectable(TypeName(t), t == config.Type)) {
                    config.Type = t;
                }
            }
            ImGui.EndCombo();
        }
        ImGui.PopItemWidth();
        float nextWidth = contentWidth - 150f;
        {
            float width = nextWidth - ImGui.GetStyle().ItemInnerSpacing.X * 2;
            if (config.Type == ColorEffect.ColorType.Solid) {
                ImGui.PushItemWidth(width);
                // ImGui.NET works with System.Numerics vectors, so the color is copied out and
                // back around the editor.
                System.Numerics.Vector4 solidColor = new(config.SolidColor.X, config.SolidColor.Y, config.SolidColor.Z,
                    config.SolidColor.W);
                ImGui.SameLine();
                ImGui.ColorEdit4(label, ref solidColor, ImGuiColorEditFlags.AlphaBar);
                config.SolidColor = new Vector4(solidColor.X, solidColor.Y, solidColor.Z, solidColor.W);
                ImGui.PopItemWidth();
            } else {
                width /= 2;
                ImGui.PushItemWidth(width - ImGui.GetStyle().ItemInnerSpacing.X);
                ImGui.SameLine();
                ImGui.SliderFloat($"##AnimationSpeed{label}", ref config.AnimationSpeed, 1f, 300f,
                    "Animation Speed: %.0f", ImGuiSliderFlags.AlwaysClamp);
                {
                    float alpha = config.SolidColor.W * 100;
                    ImGui.SameLine();
                    ImGui.SliderFloat(label, ref alpha, 0f, 100f, "Alpha: %.1f%%", ImGuiSliderFlags.AlwaysClamp);
                    config.SolidColor.W = Math.Clamp(alpha / 100f, 0f, 1f);
                    ImGui.PopItemWidth();
                }
            }
        }
    }
}
