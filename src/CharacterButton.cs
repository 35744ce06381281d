/*
 * Drives one player's character-select slot as a UI button, either locally when Photon is
 * disconnected or through RPCs that the selector's PhotonView sends via the server to all clients.
 * Pressing toggles a pick: the first press takes the current character unless it was already
 * taken, and the next press gives it up and clears readiness. The labels show choose, press start
 * or wait, and the selector's banner animation moves up or down with readiness.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterButton : Button
{
    public SelectionLabels labels;    
    public CharacterSelectEventSystem myEventSystem;
	public CharacterSelector mySelector;
   
    /// <summary>
    /// True from a successful pick until the next press or DeselectCharacter; OnCharacterSelected
    /// uses it to choose between picking and unpicking.
    /// </summary>
    public bool CharacterIsSelected { get; set; }
    
    protected override void Awake()
    {
        base.Awake();
        CharacterIsSelected = false;
        // The other methods reach labels through this lookup, so Awake must run first; the button
        // starts in the choose state.
        this.labels = GetComponentInChildren<SelectionLabels>();
        this.labels.SetChoose();        
    }

    /// <summary>
    /// Offline, the toggle runs at once. In any other connection state, the selector's PhotonView
    /// asks every client to run it, in server order.
    /// </summary>
    public void SelectCharacter()
    {
        //Offline
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnCharacterSelected();
        }
        else
        {
            mySelector.PhotonView.RPC("SelectCharacterOnline", PhotonTargets.AllViaServer);
        }  
    }

    /// <summary>
    /// Unlike the parameterless overload, this does nothing unless fully connected, so it has no
    /// effect offline or while connecting.
    /// </summary>
    public void SelectCharacter(int id)
    {        
        //Online
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            mySelector.PhotonView.RPC("SelectCharacterOnline", PhotonTargets.AllViaServer, id);
        }        
    }


    public void HighlightCharacterOnStart(CharacterId characterId)
    {
        //Online
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            mySelector.PhotonView.RPC("SelectCharacterById", PhotonTargets.AllViaServer, characterId);
        }     
    }

	public void OnCharacterSelected()
    {
        if (CharacterIsSelected == false)
        {
            // A character already taken is refused with an error sound, and no state changes.
            if (mySelector.AvaiableCharacters[mySelector.CurrentIndex].WasSelected)
            {
                AudioManager.Instance.PlayEvent("Button_Error", this.gameObject);
            }else
            {
                CharacterIsSelected = true;
                mySelector.SelectCharacter();              
                labels.SetPressStart(); 
            }
        }
        else
        {
            // On a second press the pick is undone, readiness drops, the banner rises and focus
            // returns to the character frame so browsing can resume.
            DeselectCharacter();
            mySelector.PlayerReady = false;
            mySelector.BannerAnim.SetTrigger("MoveUp");
            mySelector.SlotEventSystem.SetSelectedGameObject(mySelector.characterFrame.gameObject);
        }
    }


    public void PlayerReady()
    {
        // The wait label is set before either path, so it shows while the online RPC is still in
        // flight.
        labels.SetWait();
        //Offline
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {                      
            OnPlayerReady();
            return;
        }

        //Online
        mySelector.PhotonView.RPC("SetCharacterReadyOnline", PhotonTargets.AllViaServer);
    }

    public void OnPlayerReady()
    {
        // Readiness toggles. Becoming ready asks CharacterSelect to recheck everyone and then
        // lowers the banner; MoveUp is reset first so a pending raise cannot play after the drop.
        if (mySelector.PlayerReady == false)
        {
            mySelector.PlayerReady = true;
            CharacterSelect.Instance.AllPlayersReady();
            AudioManager.Instance.PlayEvent("Player_Ready", this.gameObject);
            mySelector.BannerAnim.ResetTrigger("MoveUp");
            mySelector.BannerAnim.SetTrigger("MoveDown");
        }
        else
        {
            mySelector.BannerAnim.SetTrigger("MoveUp");
            mySelector.PlayerReady = false;
        }
    }

    public void DeselectCharacter()
    {
        CharacterIsSelected = false;        
        mySelector.DeselectCharacter();
        labels.SetChoose();        
        // CharacterSelect rechecks readiness when a pick is undone, as well as when a player
        // becomes ready.
        CharacterSelect.Instance.AllPlayersReady();
    }

    public bool IsHighlighted()
    {
        // The event data is built from this slot's own event system instead of coming from the
        // caller.
        return base.IsHighlighted(new BaseEventData(myEventSystem));
    }

    public override void OnSelect(BaseEventData eventData)
    {
        // The navigate sound plays every time focus lands on the button, whatever navigation moved
        // it.
        base.OnSelect(eventData);
		PlayNavigateSound();
      
    }
    
    public virtual void PlayNavigateSound()
	{
		AudioManager.Instance.PlayEvent("Button_Navigate", this.gameObject);
    }
    

    public virtual void PlaySubmitSound()
	{
		AudioManager.Instance.PlayEvent("Button_Press", this.gameObject);
    }
}
