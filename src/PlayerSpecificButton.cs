using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayerSpecificButton : CustomButton {

    public override void PlaySubmitSound()
    {
        // Left Blank to override base Button logic
    }
}
