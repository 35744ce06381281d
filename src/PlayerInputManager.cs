/*
 * Awake registers the instance, caches MenuManager.Instance (null unless MenuManager woke first)
 * and takes the PlayerInput on this object as the UI input.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class PlayerInputManager : MonoBehaviour
{
	public bool allPlayersCanControl;


	public bool AllPlayersCanControl { get { return allPlayersCanControl; } }
    public string CurrentScene { get { return SceneManager.GetActiveScene().name; } }

    public static PlayerInputManager Instance { get; set; }

    public MenuManager MenuManager { get; set; }
    public ReadOnlyCollection<InputDevice> ActiveDevices { get { return InputManager.Devices; } }
    

    public List<PlayerInput> PlayerInputs { get; set; }

	public PlayerInput UiInput { get; set; }


	private void Awake()
	{
		Instance = this;
		MenuManager = MenuManager.Instance;
		UiInput = GetComponent<PlayerInput>();
		GetInputs();
	}

	/// <summary>
	/// In scenes whose name lacks Stage it returns at once. When it goes on, the UI input is
	/// disabled and the list is replaced with every PlayerInput found.
	/// </summary>
	private void GetInputs()
	{
		if (!CurrentScene.Contains("Stage") || (PlayerInputs != null && PlayerInputs.Count < 2))
		{
			return;
		}
		UiInput.enabled = false;
		PlayerInputs = new List<PlayerInput>();
		foreach (var t in FindObjectsOfType<PlayerInput>())
		{
			PlayerInputs.Add(t);
		}
	}

}
