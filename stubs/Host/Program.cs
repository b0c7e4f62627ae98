// Stand-in host: runs the mod as the game would, with commands read from standard input.
using System;
using Host;

using var game = new Game(Console.Out);
while (Console.ReadLine() is { } line) {
    game.Run(line);
}
