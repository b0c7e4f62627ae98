using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Celeste.Mod.InputDisplay.Config;
using ImGuiNET;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.InputDisplay.UI;

/// <summary>
/// The layout editor, as the level's overlay: one ImGui window that lists the drawn layout's
/// components, each with its Configure panel, drawn over the HUD.
/// </summary>
public class LayoutConfigOverlay : Overlay {
    /// <summary>
    /// Made with the mod's one ImGui context. The font atlas is the only texture its window draws
    /// with.
    /// </summary>
    private static Texture2D fontTexture;
    private static BasicEffect effect;
    private static readonly RasterizerState ScissorCullNone = new() {
        CullMode = CullMode.None,
        ScissorTestEnable = true
    };

    /// <summary>
    /// Opens the editor in the level, or closes it. Opening it on a built-in layout makes the module
    /// draw a copy from then on, so the built-in layout is never changed.
    /// </summary>
    public static void Toggle(Level level) {
        if (level.Overlay is LayoutConfigOverlay overlay) {
            level.Overlay = null;
            overlay.RemoveSelf();
            return;
        }
        if (InputDisplayModule.Instance.Layout.BuiltIn) {
            InputDisplayModule.Instance.Layout = InputDisplayModule.Instance.Layout.Clone();
        }
        level.Add(level.Overlay = new LayoutConfigOverlay());
    }

    /// <summary>
    /// Runs one ImGui frame on the game's mouse, then draws it straight to the device, so the HUD's
    /// sprite batch is ended first and restarted after.
    /// </summary>
    public override void Render() {
        if (effect == null) {
            CreateContext();
        }
        ImGuiIOPtr io = ImGui.GetIO();
        io.DisplaySize = new System.Numerics.Vector2(1920, 1080);
        io.DeltaTime = Engine.RawDeltaTime;
        io.AddMousePosEvent(MInput.Mouse.Position.X, MInput.Mouse.Position.Y);
        io.AddMouseButtonEvent(0, MInput.Mouse.CheckLeftButton);

        ImGui.NewFrame();
        ImGui.SetNextWindowPos(new System.Numerics.Vector2(20, 20), ImGuiCond.FirstUseEver);
        ImGui.SetNextWindowSize(new System.Numerics.Vector2(600, 1000), ImGuiCond.FirstUseEver);
        ImGui.Begin("Layout Editor");
        List<Layout.IComponent> components = InputDisplayModule.Instance.Layout.Components;
        for (int i = 0; i < components.Count; i++) {
            // Components share labels such as "X", so each gets an ID scope of its own.
            ImGui.PushID(i);
            if (ImGui.CollapsingHeader(components[i].Name, ImGuiTreeNodeFlags.DefaultOpen)) {
                components[i].Configure();
            }
            ImGui.PopID();
        }
        ImGui.End();
        ImGui.Render();

        Draw.SpriteBatch.End();
        RenderDrawData(ImGui.GetDrawData());
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null,
            RasterizerState.CullNone, null, Engine.ScreenMatrix);
    }

    private static unsafe void CreateContext() {
        ImGui.CreateContext();
        ImGuiIOPtr io = ImGui.GetIO();
        // No imgui.ini, so the window opens at the same place each time.
        io.NativePtr->IniFilename = null;
        io.Fonts.GetTexDataAsRGBA32(out IntPtr pixels, out int width, out int height, out int bytesPerPixel);
        byte[] data = new byte[width * height * bytesPerPixel];
        Marshal.Copy(pixels, data, 0, data.Length);
        fontTexture = new Texture2D(Engine.Instance.GraphicsDevice, width, height) { Name = "ImGui Font Atlas" };
        fontTexture.SetData(data);
        io.Fonts.SetTexID(1);
        effect = new BasicEffect(Engine.Instance.GraphicsDevice) {
            Projection = Matrix.CreateOrthographicOffCenter(0, 1920, 1080, 0, -1, 1),
            TextureEnabled = true,
            VertexColorEnabled = true,
            Texture = fontTexture
        };
    }

    /// <summary>
    /// Each command list's triangles, a draw a command, clipped to the command's rectangle.
    /// </summary>
    private static void RenderDrawData(ImDrawDataPtr drawData) {
        GraphicsDevice device = Engine.Instance.GraphicsDevice;
        device.BlendState = BlendState.AlphaBlend;
        device.RasterizerState = ScissorCullNone;
        for (int n = 0; n < drawData.CmdListsCount; n++) {
            ImDrawListPtr list = drawData.CmdLists[n];
            var vertices = new VertexPositionColorTexture[list.VtxBuffer.Size];
            for (int i = 0; i < vertices.Length; i++) {
                ImDrawVertPtr vertex = list.VtxBuffer[i];
                vertices[i] = new VertexPositionColorTexture(new Vector3(vertex.pos.X, vertex.pos.Y, 0),
                    new Color(vertex.col), new Vector2(vertex.uv.X, vertex.uv.Y));
            }
            int[] indices = new int[list.IdxBuffer.Size];
            for (int i = 0; i < indices.Length; i++) {
                indices[i] = list.IdxBuffer[i];
            }
            for (int c = 0; c < list.CmdBuffer.Size; c++) {
                ImDrawCmdPtr command = list.CmdBuffer[c];
                System.Numerics.Vector4 clip = command.ClipRect;
                device.ScissorRectangle = new Rectangle((int) clip.X, (int) clip.Y, (int) (clip.Z - clip.X),
                    (int) (clip.W - clip.Y));
                foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                    pass.Apply();
                    device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, (int) command.VtxOffset,
                        vertices.Length - (int) command.VtxOffset, indices, (int) command.IdxOffset,
                        (int) command.ElemCount / 3);
                }
            }
        }
    }
}
