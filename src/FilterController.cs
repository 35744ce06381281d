/*
 * The room list's filter panel: its realm and game mode dropdowns. The panel's filter button hands
 * this component to RoomListManager.FilterRooms, which reads the two current selections.
 */
using UnityEngine;

public class FilterController : MonoBehaviour
{
    public GameModeDropdown GameModeDropdown;
    public HostRealmDropdown RealmDropdown;
}
