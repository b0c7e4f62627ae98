using System;
using System.IO;
using Celeste.Mod.InputDisplay;
using Host;
using Xunit;

// The game, its engine and the mod keep static state, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InputDisplay.Tests;

/// <summary>
/// Each test starts the mod through the host, as Everest and the game do, and reads the draws.
/// </summary>
public abstract class GameTest : IDisposable {
    private readonly StringWriter output = new();
    private readonly Game game;

    protected GameTest() {
        game = new Game(output);
    }

    protected static InputDisplayModule Module => InputDisplayModule.Instance;

    /// <summary>Runs the host's commands and returns what they printed.</summary>
    protected string Run(params string[] commands) {
        output.GetStringBuilder().Clear();
        foreach (string command in commands) {
            game.Run(command);
        }
        return output.ToString();
    }

    public void Dispose() => game.Dispose();
}
