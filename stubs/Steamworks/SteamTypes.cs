// Stand-in for Steamworks.NET's value types: CSteamID, SteamAPICall_t, the enums and the callback structs the game reads.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID && Equals((CSteamID)other);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return !(x == y);
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    /// <summary>The handle of an asynchronous Steam call.</summary>
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
        k_ELobbyTypeInvisible = 3
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseNotAllowed = 3,
        k_EChatRoomEnterResponseFull = 4,
        k_EChatRoomEnterResponseError = 5
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagNone = 0x00,
        k_EFriendFlagBlocked = 0x01,
        k_EFriendFlagFriendshipRequested = 0x02,
        k_EFriendFlagImmediate = 0x04,
        k_EFriendFlagClanMember = 0x08,
        k_EFriendFlagOnGameServer = 0x10,
        k_EFriendFlagRequestingFriendship = 0x80,
        k_EFriendFlagRequestingInfo = 0x100,
        k_EFriendFlagIgnored = 0x200,
        k_EFriendFlagIgnoredFriend = 0x400,
        k_EFriendFlagChatMember = 0x1000,
        k_EFriendFlagAll = 0xFFFF
    }

    /// <summary>The result of SteamMatchmaking.CreateLobby.</summary>
    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>The local user entered (or failed to enter) a lobby.</summary>
    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        /// <summary>An EChatRoomEnterResponse.</summary>
        public uint m_EChatRoomEnterResponse;
    }

    /// <summary>A friend invited the local user into a lobby.</summary>
    public struct LobbyInvite_t
    {
    }

    /// <summary>The local user accepted an invite or chose to join a friend's lobby, from the overlay or friends list.</summary>
    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
        public CSteamID m_steamIDFriend;
    }

    /// <summary>The result of SteamUserStats.StoreStats.</summary>
    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }
}
