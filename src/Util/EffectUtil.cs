using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.InputDisplay.Util;

public static class EffectUtil {
    /// <summary>
    /// Loads the mod's compiled effect Effects/{id}.cso and names it by its id.
    /// </summary>
    public static Effect LoadEffect(string id) =>
        new(Engine.Graphics.GraphicsDevice, Everest.Content.Get($"Effects/{id}.cso").Data) { Name = id };
}
