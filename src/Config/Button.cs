namespace Celeste.Mod.InputDisplay.Config;

/// <summary>
/// When a button shows. The conditions are the analog display's, named and answered by its code.
/// </summary>
public static class Button {
    public enum ShowCondition {
        Always,
        WhileController,
        WhileFeather
    }

    public static string ConditionName(ShowCondition condition) =>
        AnalogDisplay.ConditionName((AnalogDisplay.ShowCondition) condition);

    public static bool ConditionActive(ShowCondition condition, Layout layout) =>
        AnalogDisplay.ConditionActive((AnalogDisplay.ShowCondition) condition);
}
