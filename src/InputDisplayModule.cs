using System;
using Celeste.Mod.InputDisplay.Config;
using Celeste.Mod.InputDisplay.UI;
using Monocle;

namespace Celeste.Mod.InputDisplay;

/// <summary>
/// The mod's module, which Everest creates and loads. On each level load it adds the entity that
/// draws Layout on the HUD.
/// </summary>
public class InputDisplayModule : EverestModule {
    public static InputDisplayModule Instance { get; private set; }

    public override Type SettingsType => typeof(InputDisplayModuleSettings);
    public static InputDisplayModuleSettings Settings => (InputDisplayModuleSettings) Instance._Settings;

    /// <summary>
    /// True while the player plays on a controller.
    /// </summary>
    public static bool ShowController => MInput.ControllerHasFocus;

    /// <summary>
    /// The layout that the HUD draws: the built-in one, the analog display with the input direction
    /// on its right.
    /// </summary>
    public Layout Layout { get; set; } = new() {
        Name = "Analog Display and Input Direction",
        BuiltIn = true,
        Components = [AnalogDisplay.Default, InputDirection.Default]
    };

    public InputDisplayModule() {
        Instance = this;
        // The input direction's default place is the analog display's: it goes to its right,
        // centred on its row.
        Layout.Components[1].X = 220;
        Layout.Components[1].Y = 124;
    }

    public override void Load() {
        AnalogDisplay.Load();
        Everest.Events.Level.OnLoadLevel += Event_LoadLevel;
    }

    public override void Unload() {
        AnalogDisplay.Unload();
        Everest.Events.Level.OnLoadLevel -= Event_LoadLevel;
    }

    private static void Event_LoadLevel(Level level, Player.IntroTypes playerIntro, bool isFromLoader) {
        level.Add(new LayoutRenderer());
    }

    /// <summary>
    /// Draws the module's layout in the HUD's sprite batch, and toggles the layout editor.
    /// </summary>
    private class LayoutRenderer : Entity {
        public LayoutRenderer() {
            Tag = Tags.HUD;
        }

        public override void Update() {
            if (Settings.ToggleLayoutEditor.Pressed) {
                LayoutConfigOverlay.Toggle((Level) Scene);
            }
        }

        public override void Render() {
            Instance.Layout.Render(1f, 1f, Engine.ScreenMatrix);
        }
    }
}
