/*
 * Acts as the cannon's interaction hub: it caches its sibling cannon components and places and
 * aims its parent from a per-realm CSV row chosen by the scene name. It routes a player's
 * interaction, by the current cannon state, to loading, firing or cleaning. Select tints the
 * sprite by state, and Disable ejects any current user and marks the cannon Dirty. Network
 * serialization is delegated to the slots and states components in a fixed order.
 */
using UnityEngine.SceneManagement;
using Prime31;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CannonStates))]
[RequireComponent(typeof(CannonSlots))]
[RequireComponent(typeof(CannonShot))]
[RequireComponent(typeof(CannonCheats))]
[RequireComponent(typeof(CannonCollision))]
[RequireComponent(typeof(CannonSounds))]
public class CannonBase : InteractableObject
{
    private CannonStates _cStates;
    private CannonSlots _cSlots;
    private CannonShot _cShot;
    private CannonCheats _cCheats;
    private CannonCollision _cCollision;
    private CannonSounds _cSounds;
    private PhotonView _pView;
    private Transform parentTr { get; set; }
    private readonly Color _readyColor = new Color(0, 0.9f, 0,0.8f);
    private readonly Color _reloadColor = new Color(0.9f,0,0, 0.8f);

    public Animator Anim { get; set; }
    public Transform Tr { get; set; }
    /// <summary>
    /// Each accessor uses the field filled in Awake and falls back to GetComponent if it is still
    /// unset, so sibling components can use them even before this Awake runs.
    /// </summary>
    public CannonStates CannonStates => _cStates ?? (_cStates = GetComponent<CannonStates>());
    public CannonSlots CannonSlots => _cSlots ?? (_cSlots = GetComponent<CannonSlots>());
    public CannonShot CannonShot => _cShot ?? (_cShot = GetComponent<CannonShot>());
    public CannonCheats CannonCheats => _cCheats ?? (_cCheats = GetComponent<CannonCheats>());
    public CannonCollision CannonCollision => _cCollision ?? (_cCollision = GetComponent<CannonCollision>());
    public CannonSounds CannonSounds => _cSounds ?? (_cSounds = GetComponent<CannonSounds>());
    public PhotonView PhotonView => _pView ?? (_pView = GetComponent<PhotonView>());

    public override void Awake()
    {
        Spr = GetComponent<SpriteRenderer>();
        _pView = GetComponent<PhotonView>();
        _cStates = GetComponent<CannonStates>();
        _cSlots = GetComponent<CannonSlots>();
        _cShot = GetComponent<CannonShot>();
        _cCheats = GetComponent<CannonCheats>();
        _cCollision = GetComponent<CannonCollision>();
        _cSounds = GetComponent<CannonSounds>();
        Anim = GetComponent<Animator>();
        Tr = GetComponent<Transform>();
        // The cannon must have a parent, because the CSV position below is applied to that parent
        // rather than to the cannon.
        parentTr = Tr.parent.GetComponent<Transform>();

        string cSceneName = SceneManager.GetActiveScene().name;
        // Scene names containing Test keep the placement set in the scene.
        if (!cSceneName.Contains("Test"))
        {
            // For a scene named Noobland_A_B_L5, splitting on underscores gives Noobland as the
            // realm and L5 as the fourth part. Dropping its first character yields level 5, and
            // the table read is CSVs/Noobland/Noobland_Cannon.
            string realmType = cSceneName.Split('_')[0];
            //LevelNo. is stored in the fourth part of the split of SceneName
            int currentLevel = int.Parse(cSceneName.Split('_')[3].Remove(0, 1));
            // The text before the first underscore of the object name, such as Left for
            // Left_Cannon, picks the columns Left_X, Left_Y, Left_R and Left_F.
            string cannonType =
                gameObject.name.Split('_')[0];
            
            var cannonReadList = CSVReader.Read($"CSVs/{realmType}/{realmType}_Cannon");
            // The level number is used directly as the row index, so levels without a row keep the
            // scene placement.
            if (currentLevel < cannonReadList.Count)
            {
                //X Coord
                float x = float.Parse(cannonReadList[currentLevel][$"{cannonType}_X"].ToString());
                //Y Coord
                float y = float.Parse(cannonReadList[currentLevel][$"{cannonType}_Y"].ToString());
                Vector3 cannonPos = new Vector3(x, y, 0);
                parentTr.localPosition = cannonPos;

                //Rotation
                float cannonRotation = float.Parse(cannonReadList[currentLevel][$"{cannonType}_R"].ToString());
                // Only the Z angle comes from the table; the existing Y angle is kept and X is
                // reset to zero.
                Tr.localRotation = Quaternion.Euler(0, Tr.localRotation.eulerAngles.y, cannonRotation);

                //Force
                float force = float.Parse(cannonReadList[currentLevel][$"{cannonType}_F"].ToString());
                _cShot.bulletForce = force;
            }
        }
    }

    public override void Start()
    {
        base.Start();
        Deselect();
    }

    public override void Interact(PlayerInteractions player)
    {
        if(IsDisabled) return;
        
        switch (CannonStates.CannonState)
        {
            case CannonState.Empty:
                // An empty cannon only accepts loading when the player holds an item.
                if (player.Item != null)
                {
                    CannonSlots.ReceiveItem(player);
                }
                break;
            case CannonState.Ready:
                CannonShot.FireBullet(player);
                break;
            case CannonState.Dirty:
                CannonStates.CleanCannon(player);
                break;
        }
    }

    public override void Select()
    {
        if(IsDisabled) return;

        switch (CannonStates.CannonState)
        {
            case CannonState.Empty:
                Spr.material.color = selectedColor;
                CannonShot.ShowTrajectoryPredictor();
                break;
            case CannonState.Ready:
                Spr.material.color = _readyColor;
                break;
            case CannonState.Dirty:
                Spr.material.color = _reloadColor;
                break;
        }
    }
    
    public override void Disable()
    {
        base.Disable();
        
        //If the CurrentUser is on a down cannon, send them flying on the particular direction.
        if (CannonStates.CurrentUser != null)
        {
            // A kinematic body is treated as a user riding the cannon, so wings are turned off and
            // the user is unparented before movement is re-enabled.
            if (CannonStates.CurrentUser.GetComponent<Rigidbody2D>().isKinematic)
            {
               //set up flying system
               CannonStates.CurrentUser.ToggleWings(false);
               CannonStates.CurrentUser.transform.SetParent(null);
            }
            CannonStates.CurrentUser.PlayerController.EnableMovement();
            
            CannonStates.CurrentUser = null;
            CannonStates.ChangeState(CannonState.Dirty);
        }
    }

    public override void Enable()
    {
        IsDisabled = false;
    }

    public override void Deselect()
    {
        base.Deselect();
        CannonShot.HideTrajectory();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Slots must be serialized before states on both the sending and the receiving client,
        // since each reads what the other wrote in stream order.
        _cSlots.SerializeState(stream, info);
        _cStates.SerializeState(stream, info);
    }
}
