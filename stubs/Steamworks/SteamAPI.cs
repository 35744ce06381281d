// Stand-in for Steamworks.NET's SteamAPI, Callback<T> and interfaces (SteamMatchmaking, SteamFriends, SteamUser, SteamUserStats) over the in-process Steam of SteamBackend.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>Starts the API; the stand-in Steam client is always running.</summary>
        public static bool Init()
        {
            SteamBackend.initialized = true;
            return true;
        }

        /// <summary>Delivers the callbacks posted before this call to the registered Callback&lt;T&gt; handlers.</summary>
        public static void RunCallbacks()
        {
            SteamBackend.RunCallbacks();
        }

        public static void Shutdown()
        {
            SteamBackend.initialized = false;
        }
    }

    /// <summary>A handler for one kind of Steam callback, called at SteamAPI.RunCallbacks until disposed.</summary>
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
            SteamBackend.Register(typeof(T), this);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Dispose()
        {
            SteamBackend.Unregister(typeof(T), this);
        }

        internal void OnRunCallback(T param)
        {
            func(param);
        }
    }

    public static class SteamMatchmaking
    {
        /// <summary>Creates a lobby owned by the local user, who enters it: LobbyCreated_t, then LobbyEnter_t.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamBackend.RequireInit();
            SteamBackend.Lobby lobby = SteamBackend.NewLobby(SteamBackend.localUser, eLobbyType, cMaxMembers);
            SteamBackend.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.id.m_SteamID });
            SteamBackend.Post(new LobbyEnter_t
            {
                m_ulSteamIDLobby = lobby.id.m_SteamID,
                m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess
            });
            return SteamBackend.NewCall();
        }

        /// <summary>Enters the lobby if it exists and has room: LobbyEnter_t with the response.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamBackend.RequireInit();
            EChatRoomEnterResponse response = SteamBackend.Enter(SteamBackend.localUser, steamIDLobby);
            SteamBackend.Post(new LobbyEnter_t
            {
                m_ulSteamIDLobby = steamIDLobby.m_SteamID,
                m_EChatRoomEnterResponse = (uint)response
            });
            return SteamBackend.NewCall();
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamBackend.RequireInit();
            SteamBackend.Leave(SteamBackend.localUser, steamIDLobby);
        }

        /// <summary>Sets lobby metadata; only the owner may.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamBackend.RequireInit();
            SteamBackend.Lobby lobby = SteamBackend.FindLobby(steamIDLobby);
            if (lobby == null || lobby.owner != SteamBackend.localUser)
                return false;
            lobby.data[pchKey] = pchValue ?? string.Empty;
            return true;
        }

        /// <summary>The lobby's metadata for the key, or "" if there is none.</summary>
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamBackend.RequireInit();
            SteamBackend.Lobby lobby = SteamBackend.FindLobby(steamIDLobby);
            string value;
            return lobby != null && lobby.data.TryGetValue(pchKey, out value) ? value : string.Empty;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamBackend.RequireInit();
            SteamBackend.Lobby lobby = SteamBackend.FindLobby(steamIDLobby);
            return lobby == null ? 0 : lobby.members.Count;
        }
    }

    public static class SteamFriends
    {
        /// <summary>Opens the overlay's invite dialog for the lobby (recorded in SteamBackend.OverlayInviteDialogs).</summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            SteamBackend.RequireInit();
            SteamBackend.overlayInviteDialogs.Add(steamIDLobby);
        }

        public static bool HasFriend(CSteamID steamIDFriend, EFriendFlags iFriendFlags)
        {
            SteamBackend.RequireInit();
            return (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0 && SteamBackend.friends.Contains(steamIDFriend);
        }

        public static string GetPersonaName()
        {
            SteamBackend.RequireInit();
            return SteamBackend.PersonaName;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            SteamBackend.RequireInit();
            return SteamBackend.localUser;
        }
    }

    /// <summary>The local user's stats and achievements, kept in memory.</summary>
    public static class SteamUserStats
    {
        public static bool GetStat(string pchName, out int pData)
        {
            SteamBackend.RequireInit();
            SteamBackend.stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            SteamBackend.RequireInit();
            SteamBackend.stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamBackend.RequireInit();
            pbAchieved = SteamBackend.achievements.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            SteamBackend.RequireInit();
            SteamBackend.achievements.Add(pchName);
            return true;
        }

        /// <summary>Stores the stats: UserStatsStored_t.</summary>
        public static bool StoreStats()
        {
            SteamBackend.RequireInit();
            SteamBackend.Post(new UserStatsStored_t { m_nGameID = SteamBackend.GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }
    }
}
