/// <summary>
/// Options for who may see and join a room.
/// </summary>
public enum Privacy
{
    /// <summary>
    /// Public is zero, so an unset field defaults to public.
    /// </summary>
    Public,
    FriendsOnly,
    Private
}
