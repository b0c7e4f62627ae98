// Stand-in host: does the game's and Everest's part for the mod, and no more. It loads the mod
// from its folder as Everest does, starts input, creates a level with a player, raises the
// level-load event, then runs commands: bindings, controller focus, the player, the mod's settings,
// the mouse, and frames, of which it prints what was drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Host;

public sealed class Game : IDisposable {
    private const string Usage =
        "commands: press NAME, release NAME, controller on|off, player X Y, feather on|off, setting NAME VALUE, mouse X Y [down|up], frame [N]";

    private readonly TextWriter output;
    private readonly EverestModule module;
    private readonly List<string> trace = [];
    private readonly Level level = new();
    private readonly Player player = new(new Vector2(160, 90));

    public Game(TextWriter output) {
        this.output = output;
        (Engine.Instance ?? new Engine()).GraphicsDevice.Trace = trace;
        Engine.DeltaTime = Engine.RawDeltaTime = 1 / 60f;
        Settings.Instance = new Settings();
        module = Everest.Loader.LoadDir(AppContext.BaseDirectory);
        Input.Initialize();
        level.Add(player);
        Engine.Scene = level;
        level.LoadLevel(Player.IntroTypes.None, isFromLoader: true);
    }

    public void Run(string line) {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try {
            switch (words) {
                case ["press" or "release", var name] when FindBinding(name) is { } binding:
                    if (words[0] == "press") {
                        binding.Press();
                    } else {
                        binding.Release();
                    }
                    break;
                case ["controller", "on" or "off"]:
                    MInput.ControllerHasFocus = words[1] == "on";
                    break;
                case ["player", var x, var y]:
                    player.Position = ParsePosition(x, y);
                    break;
                case ["feather", "on" or "off"]:
                    player.StateMachine.State = words[1] == "on" ? Player.StStarFly : Player.StNormal;
                    break;
                case ["setting", var name, var value] when module._Settings.GetType().GetProperty(name) is { } property:
                    property.SetValue(module._Settings, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, value, ignoreCase: true)
                        : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                    break;
                case ["mouse", var x, var y, .. var button] when button is [] or ["down" or "up"]:
                    MInput.Mouse.Position = ParsePosition(x, y);
                    if (button is [var state]) {
                        MInput.Mouse.CheckLeftButton = state == "down";
                    }
                    break;
                case ["frame"]:
                    Frames(1);
                    break;
                case ["frame", var count]:
                    Frames(int.Parse(count, CultureInfo.InvariantCulture));
                    break;
                default:
                    output.WriteLine(Usage);
                    break;
            }
        } catch (Exception e) when (e is FormatException or ArgumentException or OverflowException) {
            output.WriteLine($"{e.Message} {Usage}");
        }
    }

    private static Vector2 ParsePosition(string x, string y) =>
        new(float.Parse(x, CultureInfo.InvariantCulture), float.Parse(y, CultureInfo.InvariantCulture));

    /// <summary>A direction binding of the game's settings, or a key binding of the mod's, by its name.</summary>
    private Binding FindBinding(string name) =>
        typeof(Settings).GetField(name)?.GetValue(Settings.Instance) as Binding ??
        (module._Settings.GetType().GetProperty(name)?.GetValue(module._Settings) as ButtonBinding)?.Binding;

    /// <summary>Updates and renders count frames at 60 a second, then prints the last one's draws.</summary>
    private void Frames(int count) {
        for (int i = 0; i < count; i++) {
            trace.Clear();
            MInput.Update();
            level.Update();
            level.Render();
        }
        foreach (string draw in trace) {
            output.WriteLine(draw);
        }
    }

    public void Dispose() {
        Input.Deregister();
        module.Unload();
    }
}
