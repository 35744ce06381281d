/*
 * Lets debug keys fill an empty cannon: F1 loads a cannonball and F2 loads the current realm's
 * special bullet. Offline the bullet is loaded straight away. Online, an RPC carrying the item ID
 * reaches every client; each client resolves the prefab from Resources and runs the same
 * LoadCannon step, so all copies of the cannon end up Ready with the same bullet.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

public class CannonCheats : MonoBehaviour
{
    public ItemBullet cannonBall;
    public ItemBullet honeyFlask;
    public ItemBullet waterballoon;
    public ItemBullet chicken;

    private PhotonView _pView;
    private CannonBase _cBase;
    private CannonStates _cStates;
    private CannonSlots _cSlots;
    private CannonShot _cShot;
    
    private bool CanCheatLoadCannon()
    {
        return _cStates.CannonState == CannonState.Empty;
    }
    
    void Start()
    {
        // References come from CannonBase, so they are taken in Start, after the Awake calls have
        // run.
        _cBase = GetComponent<CannonBase>();
        _cStates = _cBase.CannonStates;
        _cSlots = _cBase.CannonSlots;
        _cShot = _cBase.CannonShot;
        _pView = _cBase.PhotonView;
    }

    public void Update() { }

    public void CheatInputs()
    {
        if(!CanCheatLoadCannon()) return;
        
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if(Input.GetKeyDown(KeyCode.F1))
            {
                LoadCannon(cannonBall);
            }else if (Input.GetKeyDown(KeyCode.F2))
            {
                LoadCannon(GetRealmSpecialBullet());
            }
        }
        else
        {
            if(Input.GetKeyDown(KeyCode.F1))
            {
                // AllViaServer delivers the call to the sender as well, so the local cannon is
                // loaded by the RPC rather than directly.
                _pView.RPC("SetCannonReady", PhotonTargets.AllViaServer, (int) cannonBall.itemID);
            }else if (Input.GetKeyDown(KeyCode.F2))
            {
                _pView.RPC("SetCannonReady", PhotonTargets.AllViaServer, (int) GetRealmSpecialBullet().itemID);
            }
        }

    }

    public void SetCannonReady(ItemBullet itemBullet)
    {
        if (itemBullet == null)
        {
            Debug.LogError("no bullet found.");
            return;
        }
        
        LoadCannon(itemBullet);
    }
    
    [PunRPC]
    public void SetCannonReady(int itemId)
    {
        string fileName = PUN_PrefabFinder.FindPrefab((ItemID) itemId, SceneHelper.GetCurrentScene());
        ItemBullet itemBullet = Resources.Load<ItemBullet>(fileName);
        
        if (itemBullet == null)
        {
            Debug.LogError("no bullet found.");
            return;
        }
        
        LoadCannon(itemBullet);

    }

    public void LoadCannon(ItemBullet itemBullet)
    {
        // Marks both slots full and records the bullet, its ID and its icon before switching the
        // state to Ready.
        _cSlots.BlackPowderReady = true;
        _cSlots.BulletReady = true;
        _cShot.Bullet = itemBullet.bullet;
        _cSlots.LastBulletId = _cShot.Bullet.itemId;
        _cSlots.bulletIcon.sprite = _cShot.Bullet.iconSprite;
        _cStates.ChangeState(CannonState.Ready);
    }

    public ItemBullet GetRealmSpecialBullet()
    {
        switch (SceneHelper.GetCurrentRealm())
        {
            // Realms not listed return null.
            case Realm.Noobland:
                return honeyFlask;
            case Realm.Trollmeria:
                return waterballoon;
            case Realm.Punsylvania:
                return chicken;
            default:
                return null;
        }
    }
}
