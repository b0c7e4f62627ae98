// Stand-in for the game, Celeste, which no registry serves here: only the members that the mod and
// the host call. A level holds the player and the HUD; the host presses the bindings.
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

public class Settings {
    public static Settings Instance;

    public Binding Up = new(), Down = new(), Left = new(), Right = new();
    public Binding UpMoveOnly = new(), DownMoveOnly = new(), LeftMoveOnly = new(), RightMoveOnly = new();
    public Binding UpDashOnly = new(), DownDashOnly = new(), LeftDashOnly = new(), RightDashOnly = new();
}

/// <summary>MoveX and MoveY count the gameplay and move-only directions; Feather and Aim the gameplay ones.</summary>
public static class Input {
    public static int Gamepad;
    public static VirtualIntegerAxis MoveX, MoveY;
    public static VirtualJoystick Feather, Aim;

    public static void Initialize() {
        Settings settings = Settings.Instance;
        MoveX = new VirtualIntegerAxis([settings.Left, settings.LeftMoveOnly], [settings.Right, settings.RightMoveOnly],
            VirtualInput.OverlapBehaviors.TakeNewer);
        MoveY = new VirtualIntegerAxis([settings.Up, settings.UpMoveOnly], [settings.Down, settings.DownMoveOnly],
            VirtualInput.OverlapBehaviors.TakeNewer);
        Feather = new VirtualJoystick(settings.Up, settings.Down, settings.Left, settings.Right, Gamepad, 0.25f,
            VirtualInput.OverlapBehaviors.TakeNewer);
        Aim = new VirtualJoystick(settings.Up, settings.Down, settings.Left, settings.Right, Gamepad, 0.25f,
            VirtualInput.OverlapBehaviors.TakeNewer);
        Mod.Everest.Events.Input.Initialize();
    }

    public static void Deregister() {
        MoveX.Deregister();
        MoveY.Deregister();
        Feather.Deregister();
        Aim.Deregister();
        Mod.Everest.Events.Input.Deregister();
    }
}

public static class Tags {
    public static readonly int HUD = 1;
}

public class Player : Entity {
    public const int StNormal = 0;
    public const int StStarFly = 19;

    public StateMachine StateMachine = new();
    public bool starFlyTransforming;
    public Level level;

    /// <summary>Position is the player's feet, under an 8×11 hitbox.</summary>
    public Player(Vector2 position) {
        Position = position;
        HitboxOffset = new Vector2(-4, -11);
        HitboxSize = new Vector2(8, 11);
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        level = (Level) scene;
    }

    public enum IntroTypes {
        None
    }
}

public interface IOverlayHandler {
    Overlay Overlay { get; }
}

public class Overlay : Entity {
    public Overlay() {
        Tag = Tags.HUD;
    }
}

public static class HiresRenderer {
    public static bool DrawToBuffer;
    public static VirtualRenderTarget Buffer;
}

public class Level : Scene, IOverlayHandler {
    public Overlay Overlay { get; set; }

    /// <summary>The 320×180 view to the 1920×1080 screen; the camera stays at the level's origin here.</summary>
    public Vector2 WorldToScreen(Vector2 position) => position * 6;

    public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) =>
        Mod.Everest.Events.Level.LoadLevel(this, playerIntro, isFromLoader);

    /// <summary>The HUD pass: every HUD entity in one sprite batch over the screen matrix.</summary>
    public void Render() {
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None, RasterizerState.CullNone, null, Engine.ScreenMatrix);
        foreach (Entity entity in Entities.Where(entity => (entity.Tag & Tags.HUD) != 0).ToArray()) {
            entity.Render();
        }
        Draw.SpriteBatch.End();
    }
}
