/*
 * Updates the realm preview as soon as this button gains UI selection.
 */
using UnityEngine.EventSystems;


public class RealmSelectButton : CustomButton {

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        RealmValue rv = GetComponent<RealmValue>();
        rv.RealmSelector.SwitchPreview(rv);
    }
}
