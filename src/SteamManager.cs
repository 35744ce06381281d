/*
 * Starts the Steam API once and keeps it running: a single object carried across scenes, made on
 * first use of Initialized, that pumps Steam's callbacks every frame and shuts the API down when it
 * is destroyed. Initialized stays false if the API did not start.
 */
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	private static SteamManager _instance;

	private bool _initialized;

	private static SteamManager Instance
	{
		get
		{
			if (_instance == null)
			{
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			}
			return _instance;
		}
	}

	public static bool Initialized
	{
		get
		{
			return Instance._initialized;
		}
	}

	void Awake()
	{
		// A second copy, such as one placed in a reloaded scene, removes itself.
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);

		_initialized = SteamAPI.Init();
		if (!_initialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI.Init() failed. Is Steam running?");
		}
	}

	void Update()
	{
		if (!_initialized)
			return;

		SteamAPI.RunCallbacks();
	}

	void OnDestroy()
	{
		if (_instance != this)
			return;

		_instance = null;

		if (!_initialized)
			return;

		SteamAPI.Shutdown();
	}
}
