/*
 * Keeps one persistent controller for the sound engine that survives scene loads and drives the
 * game's music. Instance and Awake enforce a single object: the first one registers itself,
 * persists across loads and subscribes to scene loads, while any later copy destroys its own
 * GameObject. On each scene load, running events are stopped and music is chosen by scene name
 * before events resume.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using AK.Wwise;

public class AudioManager : AudioManagerBase
{
    private static AudioManager _instance;
    /// <summary>
    /// Reading Instance before any AudioManager exists creates one; AddComponent runs Awake at
    /// once, so the new component registers itself, loads the bank and sets volumes.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (_instance != null) return _instance;

            var go = new GameObject("Audio Manager");
            _instance = go.AddComponent<AudioManager>();
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    /// <summary>
    /// Playing id of the current music, or null when none is tracked; the end-of-level and clear
    /// methods null it so the next scene load or ToggleSound restarts music.
    /// </summary>
    uint? _bgmId;

    protected override void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        _instance = this;

        base.Awake();

        DontDestroyOnLoad(_instance);
        SceneManager.sceneLoaded += OnSceneLoaded;

        StartVolumes();
    }

    void OnSceneLoaded(Scene currentScene, LoadSceneMode loadSceneMode)
    {
        PlayEvent("Stop_All_Events");
        PlayEvent("Stop_Boss_Fight_Music");

        // Restores music after an end-of-level result or end cinematic left _bgmId empty; level
        // and boss scenes below replace it again.
        if(!_bgmId.HasValue)
            PlayBackgroundMusic();

        // Example: a level scene clears and restarts Play_Music at Low intensity, so each level
        // starts low even if music was already playing.
        if (SceneHelper.IsLevelScene(currentScene.name))
        {
            ClearBackgroundMusic();
            PlayBackgroundMusic();
            LowIntensity();
        }

        if (SceneHelper.IsBossLevelScene(currentScene.name))
        {
            ClearBackgroundMusic();
            PlayBossMusic();
        }

        if (SceneHelper.IsEndCinematics(currentScene.name))
        {
            ClearBackgroundMusic();
        }

        PlayEvent("Resume_All_Events");
    }

    public void OnSceneChanged(Scene previousScene, Scene currentScene)
    {
    }

    public void StartVolumes()
    {
        AkSoundEngine.SetRTPCValue("Music_Volume", Prefs.Instance.MusicVolume);
        AkSoundEngine.SetRTPCValue("Crafting_Volume", Prefs.Instance.CraftingSoundsVolume);
        AkSoundEngine.SetRTPCValue("Enemies_Volume", Prefs.Instance.EnemySoundsVolume);
    }

    public void LowIntensity()
    {
        AkSoundEngine.SetState("Intensity", "Low");
    }

    public void MidIntensity()
    {
        AkSoundEngine.SetState("Intensity", "Mid");
    }

    public void HighIntensity()
    {
        AkSoundEngine.SetState("Intensity", "Hi");
    }

    public void EndLevelVictory()
    {
        PlayEvent("Stop_All_Events");
        PlayEvent("Stop_Music");
        PlayEvent("Stop_Boss_Fight_Music");

        // With music volume at zero no result music is posted, though _bgmId is still cleared.
        if(Prefs.Instance.MusicVolume > 0)
            PlayEvent("Victory_Music");

        _bgmId = null;
    }

    public void EndLevelDefeat()
    {
        PlayEvent("Stop_All_Events");
        PlayEvent("Stop_Music");
        PlayEvent("Stop_Boss_Fight_Music");

        if(Prefs.Instance.MusicVolume > 0)
            PlayEvent("Defeat_Music");

        _bgmId = null;
    }

    public void ClearBackgroundMusic()
    {
        _bgmId = null;
        StopEvent("Play_Music", 1);
    }

    public void ToggleSound(bool isOn)
    {
        if(!_bgmId.HasValue)
            PlayBackgroundMusic();
    }

    public void PlayBackgroundMusic()
    {
        // At zero music volume nothing is posted and _bgmId keeps its previous value.
        if(Prefs.Instance.MusicVolume > 0)
            _bgmId = Convert.ToUInt32(PlayEvent("Play_Music", this.gameObject));
    }

    public void PlayBossMusic()
    {
        if(Prefs.Instance.MusicVolume > 0)
            _bgmId = Convert.ToUInt32(PlayEvent("Play_Boss_Fight_Music", this.gameObject));
    }
}
