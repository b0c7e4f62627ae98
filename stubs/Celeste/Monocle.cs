// Stand-in for the game's engine, Monocle, which no registry serves here: only the members that the
// mod, the rest of this stand-in and the host call. Input is read from bindings that the host
// presses; the game's art is not here, so every texture is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

/// <summary>One a process, as in the game; creating it sets up the device and the sprite batch.</summary>
public class Engine {
    public Engine() {
        Instance = this;
        GraphicsDevice = new GraphicsDevice();
        Graphics = new GraphicsDeviceManager(GraphicsDevice);
        Draw.SpriteBatch = new SpriteBatch(GraphicsDevice);
    }

    public static Engine Instance { get; private set; }
    public static GraphicsDeviceManager Graphics { get; private set; }
    public static Scene Scene { get; set; }
    public static float DeltaTime { get; set; }
    public static float RawDeltaTime { get; set; }
    /// <summary>The game's 1920×1080 HUD space to the window: the host's window is that size.</summary>
    public static Matrix ScreenMatrix => Matrix.Identity;

    public GraphicsDevice GraphicsDevice { get; }
}

public static class Calc {
    public static float Approach(float val, float target, float maxMove) =>
        val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);
}

public static class Draw {
    public static SpriteBatch SpriteBatch { get; internal set; }
}

public static class GFX {
    public static readonly Atlas Gui = new();
    public static readonly Atlas Misc = new();
}

public class Atlas {
    private readonly Dictionary<string, MTexture> textures = [];

    /// <summary>A blank 64 px square placeholder, named by its path.</summary>
    public MTexture this[string id] {
        get {
            if (!textures.TryGetValue(id, out var texture)) {
                textures[id] = texture = new MTexture(new VirtualTexture(
                    new Texture2D(Engine.Instance.GraphicsDevice, 64, 64) { Name = id }));
            }
            return texture;
        }
    }
}

public class VirtualTexture(Texture2D texture) {
    public Texture2D Texture { get; } = texture;
}

public class VirtualRenderTarget {
    public int Width { get; init; }
    public int Height { get; init; }
}

public class MTexture(VirtualTexture texture) {
    public VirtualTexture Texture { get; } = texture;
    public int Width => Texture.Texture.Width;
    public int Height => Texture.Texture.Height;

    public void DrawCentered(Vector2 position, Color color, float scale) =>
        Draw.SpriteBatch.Draw(Texture.Texture, position, color, scale);
}

public class Scene {
    private readonly List<Entity> entities = [];

    public Scene() {
        Tracker = new Tracker(entities);
    }

    public Tracker Tracker { get; }
    public float RawTimeActive { get; private set; }
    protected IEnumerable<Entity> Entities => entities;

    public void Add(Entity entity) {
        entities.Add(entity);
        entity.Added(this);
    }

    public void Remove(Entity entity) {
        entities.Remove(entity);
        entity.Scene = null;
    }

    /// <summary>Entities added or removed during the update take effect from the next one.</summary>
    public virtual void Update() {
        RawTimeActive += Engine.RawDeltaTime;
        foreach (var entity in entities.ToArray()) {
            entity.Update();
        }
    }
}

public class Tracker(List<Entity> entities) {
    public T GetEntity<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();
}

public class Entity {
    public Vector2 Position;
    public int Tag;
    /// <summary>The hitbox, relative to Position.</summary>
    protected Vector2 HitboxOffset, HitboxSize;

    public Scene Scene { get; internal set; }
    public Vector2 TopLeft => Position + HitboxOffset;
    public Vector2 BottomRight => TopLeft + HitboxSize;

    public virtual void Added(Scene scene) => Scene = scene;
    public virtual void Update() { }
    public virtual void Render() { }
    public void RemoveSelf() => Scene?.Remove(this);
}

public class StateMachine {
    public int State { get; set; }
}

/// <summary>A key or button that the host presses; presses are numbered so that the newer one is known.</summary>
public class Binding {
    private static long presses;
    internal long PressedAt;

    public bool Check => PressedAt != 0;

    public void Press() {
        if (PressedAt == 0) {
            PressedAt = ++presses;
        }
    }

    public void Release() => PressedAt = 0;
}

public abstract class VirtualInput {
    public enum OverlapBehaviors {
        TakeNewer
    }

    protected VirtualInput() => MInput.Inputs.Add(this);

    public void Deregister() => MInput.Inputs.Remove(this);

    public virtual void Update() { }

    /// <summary>-1, 0 or 1 from the negative and positive bindings; of both held, the newer press wins.</summary>
    protected static int Axis(Binding[] negative, Binding[] positive, OverlapBehaviors overlap) {
        long negativeAt = negative.Max(binding => binding.PressedAt), positiveAt = positive.Max(binding => binding.PressedAt);
        return negativeAt == positiveAt ? 0 : negativeAt > positiveAt ? -1 : 1;
    }
}

/// <summary>Keyboard-style bindings only: the gamepad index and the threshold are not read.</summary>
public class VirtualJoystick(Binding up, Binding down, Binding left, Binding right, int gamepadIndex, float threshold,
    VirtualInput.OverlapBehaviors overlapBehavior) : VirtualInput {
    public Vector2 Value => new(Axis([left], [right], overlapBehavior), Axis([up], [down], overlapBehavior));
}

public class VirtualIntegerAxis(Binding[] negative, Binding[] positive, VirtualInput.OverlapBehaviors overlapBehavior)
    : VirtualInput {
    public int Value => Axis(negative, positive, overlapBehavior);
}

/// <summary>Pressed holds for the one update in which its binding went down.</summary>
public class VirtualButton(Binding binding) : VirtualInput {
    private bool wasHeld;

    public bool Pressed { get; private set; }

    public override void Update() {
        Pressed = binding.Check && !wasHeld;
        wasHeld = binding.Check;
    }
}

public static class MInput {
    internal static readonly List<VirtualInput> Inputs = [];

    public static bool ControllerHasFocus { get; set; }
    public static MouseData Mouse { get; } = new();

    public static void Update() {
        foreach (var input in Inputs.ToArray()) {
            input.Update();
        }
    }

    public class MouseData {
        public Vector2 Position { get; set; }
        public bool CheckLeftButton { get; set; }
    }
}
