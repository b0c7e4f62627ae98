// Stand-in for the mod loader Everest, which no registry serves here: it loads a mod from its
// folder as Everest does (everest.yaml, its DLL, its module and settings), raises the events that
// the mod subscribes to, and finds the mod's own files on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Monocle;
using YamlDotNet.Serialization;

namespace Celeste.Mod;

public abstract class EverestModule {
    public virtual Type SettingsType => null;
    public EverestModuleSettings _Settings { get; set; }

    public abstract void Load();
    public abstract void Unload();
}

public abstract class EverestModuleSettings;

public class EverestModuleMetadata {
    public string Name { get; set; }
    public string Version { get; set; }
    public string DLL { get; set; }
}

public class ModAsset(byte[] data) {
    public byte[] Data { get; } = data;
}

/// <summary>A key binding in a mod's settings; the host presses its Binding.</summary>
public class ButtonBinding {
    private readonly VirtualButton button;

    public ButtonBinding() {
        button = new VirtualButton(Binding);
    }

    public Binding Binding { get; } = new();
    public bool Pressed => button.Pressed;
}

public static class Everest {
    public static class Events {
        public static class Input {
            public static event Action OnInitialize;
            public static event Action OnDeregister;

            internal static void Initialize() => OnInitialize?.Invoke();
            internal static void Deregister() => OnDeregister?.Invoke();
        }

        public static class Level {
            public delegate void LoadLevelHandler(global::Celeste.Level level, Player.IntroTypes playerIntro,
                bool isFromLoader);

            public static event LoadLevelHandler OnLoadLevel;

            internal static void LoadLevel(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader) =>
                OnLoadLevel?.Invoke(level, playerIntro, isFromLoader);
        }
    }

    public static class Content {
        internal static readonly HashSet<string> ModRoots = [];

        /// <summary>A file of a loaded mod by its path in the mod's folder, or null.</summary>
        public static ModAsset Get(string path) => ModRoots.Select(root => Path.Combine(root, path))
            .Where(File.Exists).Select(file => new ModAsset(File.ReadAllBytes(file))).FirstOrDefault();
    }

    public static class Loader {
        /// <summary>Loads the mod in dir: its DLL, its module with new settings, then the module's Load.</summary>
        public static EverestModule LoadDir(string dir) {
            var metadata = new DeserializerBuilder().Build()
                .Deserialize<List<EverestModuleMetadata>>(File.ReadAllText(Path.Combine(dir, "everest.yaml")))[0];
            Content.ModRoots.Add(dir);
            Assembly assembly = Assembly.LoadFrom(Path.Combine(dir, metadata.DLL));
            var module = (EverestModule) Activator.CreateInstance(
                assembly.GetTypes().First(type => type.IsSubclassOf(typeof(EverestModule))))!;
            if (module.SettingsType != null) {
                module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
            }
            module.Load();
            return module;
        }
    }
}
