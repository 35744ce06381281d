/*
 * Keeps a level-number InputField between 1 and the furthest level of the realm picked in
 * HostRealmDropdown. ClampMaxLevel rewrites every text change, and OnEndEdit puts "1" back into an
 * emptied field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelInputField : MonoBehaviour {

    public InputField InputField { get; set; }
    public HostRealmDropdown realmDropdown;

    public int FurthestLevel
    {
        get
        {
            if (realmDropdown.Dropdown.value == 0)
                return 1;
            else
                return realmDropdown.RealmMaxLevel;
        }
    }

    public void Start()
    {
        InputField = GetComponent<InputField>();
        InputField.onValueChanged.AddListener(ClampMaxLevel);
        InputField.onEndEdit.AddListener(OnEndEdit);
    }

    public void ClampMaxLevel(string value)
    {
        int num = 1;
        // Empty text counts as 1 and stays empty. Text that fails to parse becomes 0 after a
        // leading '-', otherwise int.MaxValue, so over-long digit strings clamp to the maximum.
        // With a max of 12, "99" gives "12" and "-5" gives "1".
        if (!string.IsNullOrEmpty(value) && !int.TryParse(value, out num))
            num = value[0] == '-' ? 0 : int.MaxValue;
        if (num > FurthestLevel)
            InputField.text = Mathf.Clamp(num, 1, FurthestLevel).ToString();
        else if (num <= 0)
            InputField.text = "1";
        else
            InputField.text = value;
    }

    public void OnEndEdit(string value)
    {
        InputField.text = !string.IsNullOrEmpty(value) ? value : "1";
    }
}
