/// <summary>
/// The tabs of the end screen statistics.
/// </summary>
public enum AnalyticsTab
{
    ARTILLERY,
    CRAFTING,
    ENEMIES,
    SPECIAL
}
