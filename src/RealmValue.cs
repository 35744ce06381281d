using System.Linq;
using UnityEngine;

//To identify the Realm when the player pick one from the list on the host panel.
public class RealmValue : MonoBehaviour
{
    public Realm ThisRealm;
    public RealmSelector RealmSelector;
    public GameObject SelectedGO;

    public void SelectRealm()
    {
        RealmSelector.SetRealm(this);
    }
}
