// Stand-in for the Wwise sound engine (AkSoundEngine): plays nothing, keeps what it was told for the tests to read.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1
}

public enum AkActionOnEventType
{
    AkActionOnEventType_Stop = 0,
    AkActionOnEventType_Pause = 1,
    AkActionOnEventType_Resume = 2
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Sine = 1,
    AkCurveInterpolation_Linear = 4,
    AkCurveInterpolation_Constant = 9
}

public static class AkSoundEngine
{
    /// <summary>Stand-in only: one posted event.</summary>
    public class PostedEvent
    {
        public uint PlayingId;
        public uint EventId;
        public string EventName;
        public GameObject GameObject;
        public bool IsPaused;
    }

    /// <summary>Stand-in only: one action executed on an event.</summary>
    public class EventAction
    {
        public uint EventId;
        public AkActionOnEventType ActionType;
        public GameObject GameObject;
        public int TransitionDuration;
        public AkCurveInterpolation FadeCurve;
    }

    /// <summary>Stand-in only: loaded banks by name, with their ids.</summary>
    public static readonly Dictionary<string, uint> LoadedBanks = new Dictionary<string, uint>();
    /// <summary>Stand-in only: every event posted, in order.</summary>
    public static readonly List<PostedEvent> PostedEvents = new List<PostedEvent>();
    /// <summary>Stand-in only: posted events not stopped yet, by playing id.</summary>
    public static readonly Dictionary<uint, PostedEvent> PlayingEvents = new Dictionary<uint, PostedEvent>();
    /// <summary>Stand-in only: every action executed on an event, in order.</summary>
    public static readonly List<EventAction> ExecutedActions = new List<EventAction>();
    /// <summary>Stand-in only: the last global value of each RTPC.</summary>
    public static readonly Dictionary<string, float> RTPCValues = new Dictionary<string, float>();
    /// <summary>Stand-in only: the current state of each state group.</summary>
    public static readonly Dictionary<string, string> States = new Dictionary<string, string>();

    private static uint lastPlayingId;

    static AkSoundEngine()
    {
        Engine.WorldReset += Clear;
    }

    private static void Clear()
    {
        LoadedBanks.Clear();
        PostedEvents.Clear();
        PlayingEvents.Clear();
        ExecutedActions.Clear();
        RTPCValues.Clear();
        States.Clear();
        lastPlayingId = 0;
    }

    public static AKRESULT LoadBank(string in_pszString, int in_memPoolId, out uint out_bankID)
    {
        out_bankID = GetIDFromString(in_pszString);
        LoadedBanks[in_pszString] = out_bankID;
        return AKRESULT.AK_Success;
    }

    /// <summary>Posts the event on the game object and returns its new playing id.</summary>
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        PostedEvent posted = new PostedEvent
        {
            PlayingId = ++lastPlayingId,
            EventId = GetIDFromString(in_pszEventName),
            EventName = in_pszEventName,
            GameObject = in_gameObjectID
        };
        PostedEvents.Add(posted);
        PlayingEvents[posted.PlayingId] = posted;
        return posted.PlayingId;
    }

    /// <summary>Stops, pauses or resumes the playing instances of the event on the game object.</summary>
    public static AKRESULT ExecuteActionOnEvent(uint in_eventID, AkActionOnEventType in_ActionType, GameObject in_gameObjectID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve)
    {
        ExecutedActions.Add(new EventAction
        {
            EventId = in_eventID,
            ActionType = in_ActionType,
            GameObject = in_gameObjectID,
            TransitionDuration = in_uTransitionDuration,
            FadeCurve = in_eFadeCurve
        });
        foreach (PostedEvent playing in new List<PostedEvent>(PlayingEvents.Values))
        {
            if (playing.EventId != in_eventID || !ReferenceEquals(playing.GameObject, in_gameObjectID)) continue;
            if (in_ActionType == AkActionOnEventType.AkActionOnEventType_Stop) PlayingEvents.Remove(playing.PlayingId);
            else playing.IsPaused = in_ActionType == AkActionOnEventType.AkActionOnEventType_Pause;
        }
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    {
        RTPCValues[in_pszRtpcName] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
    {
        States[in_pszStateGroup] = in_pszState;
        return AKRESULT.AK_Success;
    }

    /// <summary>The id Wwise gives a name: the 32-bit FNV-1 hash of its lower-case form.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        uint hash = 2166136261;
        foreach (char c in in_pszString.ToLowerInvariant())
        {
            hash *= 16777619;
            hash ^= (byte)c;
        }
        return hash;
    }
}
