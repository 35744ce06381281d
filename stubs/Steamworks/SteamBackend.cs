// Stand-in for the Steam client and its servers: the local user, friends, an in-process lobby registry, stats and the callback queue, with stand-in-only calls for a second user, for the host and the tests.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamBackend
    {
        /// <summary>
        /// Posted callbacks such as UserStatsStored_t always carry a game id of 0 in this stub,
        /// whereas the real Steam client reports the game id of the running app.
        /// </summary>
        internal const ulong GameId = 0;
        private const ulong FirstUserId = 76561197960265729UL;
        private const ulong FirstLobbyId = 109775240917090305UL;

        internal class Lobby
        {
            internal CSteamID id;
            internal ELobbyType type;
            internal int maxMembers;
            internal CSteamID owner;
            internal readonly List<CSteamID> members = new List<CSteamID>();
            internal readonly Dictionary<string, string> data = new Dictionary<string, string>();
        }

        internal static bool initialized;
        internal static CSteamID localUser;
        internal static readonly HashSet<CSteamID> friends = new HashSet<CSteamID>();
        internal static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal static readonly HashSet<string> achievements = new HashSet<string>();
        internal static readonly List<CSteamID> overlayInviteDialogs = new List<CSteamID>();
        private static readonly List<Lobby> lobbies = new List<Lobby>();
        private static readonly Dictionary<Type, List<object>> handlers = new Dictionary<Type, List<object>>();
        private static readonly List<Action> pending = new List<Action>();
        private static ulong nextLobbyId;
        private static ulong nextCall;

        static SteamBackend()
        {
            Reset();
            Engine.WorldReset += Reset;
        }

        // ---- stand-in-only calls ----

        /// <summary>Stand-in only: the local user's Steam name (GetPersonaName).</summary>
        public static string PersonaName { get; set; }

        /// <summary>Stand-in only: the local user's id (GetSteamID).</summary>
        public static CSteamID LocalUser
        {
            get { return localUser; }
        }

        /// <summary>Stand-in only: the lobbies whose invite dialog the overlay opened, in order.</summary>
        public static IList<CSteamID> OverlayInviteDialogs
        {
            get { return overlayInviteDialogs.AsReadOnly(); }
        }

        /// <summary>Stand-in only: another user creates a lobby, with its metadata.</summary>
        public static CSteamID CreateLobbyAs(CSteamID owner, ELobbyType type, int maxMembers, IDictionary<string, string> data = null)
        {
            Lobby lobby = NewLobby(owner, type, maxMembers);
            if (data != null)
            {
                foreach (KeyValuePair<string, string> pair in data)
                    lobby.data[pair.Key] = pair.Value;
            }
            return lobby.id;
        }

        /// <summary>Stand-in only: the local user accepts a friend's invite (or joins the friend) in the overlay: GameLobbyJoinRequested_t.</summary>
        public static void RequestJoin(CSteamID friend, CSteamID lobby)
        {
            Post(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby, m_steamIDFriend = friend });
        }

        /// <summary>Stand-in only: Steam not started, no lobbies, friends, stats or pending callbacks (also on Engine.WorldReset).</summary>
        public static void Reset()
        {
            initialized = false;
            localUser = new CSteamID(FirstUserId);
            PersonaName = "Player";
            friends.Clear();
            stats.Clear();
            achievements.Clear();
            overlayInviteDialogs.Clear();
            lobbies.Clear();
            handlers.Clear();
            pending.Clear();
            nextLobbyId = FirstLobbyId;
            nextCall = 1;
        }

        // ---- the registry ----

        internal static void RequireInit()
        {
            if (!initialized)
                throw new InvalidOperationException("Steamworks is not initialized.");
        }

        internal static SteamAPICall_t NewCall()
        {
            return new SteamAPICall_t(nextCall++);
        }

        internal static Lobby NewLobby(CSteamID owner, ELobbyType type, int maxMembers)
        {
            var lobby = new Lobby { id = new CSteamID(nextLobbyId++), type = type, maxMembers = maxMembers, owner = owner };
            lobby.members.Add(owner);
            lobbies.Add(lobby);
            return lobby;
        }

        internal static Lobby FindLobby(CSteamID id)
        {
            return lobbies.Find(l => l.id == id);
        }

        internal static EChatRoomEnterResponse Enter(CSteamID user, CSteamID id)
        {
            Lobby lobby = FindLobby(id);
            if (lobby == null)
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            if (lobby.members.Contains(user))
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (lobby.members.Count >= lobby.maxMembers)
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            lobby.members.Add(user);
            return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
        }

        internal static void Leave(CSteamID user, CSteamID id)
        {
            Lobby lobby = FindLobby(id);
            if (lobby == null || !lobby.members.Remove(user))
                return;
            if (lobby.members.Count == 0)
                lobbies.Remove(lobby);
            else if (lobby.owner == user)
                lobby.owner = lobby.members[0];
        }

        // ---- callbacks ----

        internal static void Register(Type type, object callback)
        {
            List<object> list;
            if (!handlers.TryGetValue(type, out list))
                handlers[type] = list = new List<object>();
            list.Add(callback);
        }

        internal static void Unregister(Type type, object callback)
        {
            List<object> list;
            if (handlers.TryGetValue(type, out list))
                list.Remove(callback);
        }

        /// <summary>Queues the callback for the next SteamAPI.RunCallbacks.</summary>
        internal static void Post<T>(T data)
        {
            pending.Add(() =>
            {
                List<object> list;
                if (!handlers.TryGetValue(typeof(T), out list))
                    return;
                foreach (object callback in list.ToArray())
                {
                    try
                    {
                        ((Callback<T>)callback).OnRunCallback(data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            });
        }

        internal static void RunCallbacks()
        {
            int count = pending.Count;
            for (int i = 0; i < count && pending.Count > 0; i++)
            {
                Action callback = pending[0];
                pending.RemoveAt(0);
                callback();
            }
        }
    }
}
