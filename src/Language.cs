/// <summary>
/// Interface languages, matching the three localized image folders and suffixes.
/// </summary>
public enum Language{
    ENGLISH,
    PORTUGUESE,
    JAPANESE
}
