using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the room parameters
/// </summary>
public class ParametersWrapper : MonoBehaviour {
    public InputField roomNameInput;
    public Dropdown numberOfPlayersDropdown;
    public HostRealmDropdown realmDropdown;
    public RealmSelector realm;
    public Toggle friendsOnlyToggle;
    public string levelName;
    public GameModeDropdown gameModeDropdown;

    public void ToggleFriendsOnly()
    {
        friendsOnlyToggle.isOn = !friendsOnlyToggle.isOn; //Cambiar el estado del toggle
    }
}
