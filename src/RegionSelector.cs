/*
 * The online menu's region dropdown. It lists the given Photon cloud regions; choosing one makes
 * PhotonRoomManager reconnect to that region. IsDropdownOpen is set when the list is opened and
 * cleared when a region is chosen; MenuManager clears it too when a cancel closes the list, so
 * that cancel does not also leave the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RegionSelector : MonoBehaviour, ISubmitHandler, IPointerClickHandler
{
    public List<CloudRegionCode> regions;

    public bool IsDropdownOpen { get; set; }

    private Dropdown _dropdown;

    private void Start()
    {
        _dropdown = GetComponent<Dropdown>();

        _dropdown.ClearOptions();
        foreach (CloudRegionCode region in regions)
        {
            _dropdown.options.Add(new Dropdown.OptionData(region.ToString().ToUpper()));
        }
        _dropdown.RefreshShownValue();

        _dropdown.onValueChanged.AddListener(ChangeRegion);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        IsDropdownOpen = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        IsDropdownOpen = true;
    }

    private void ChangeRegion(int value)
    {
        IsDropdownOpen = false;
        FindObjectOfType<PhotonRoomManager>().SwitchRegion(regions[value]);
    }
}
