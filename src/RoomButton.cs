/*
 * One room in the online room list: a button whose texts show the room's name, the host's ping,
 * its status, level, player count and game mode. RoomListManager fills it and adds the join
 * action to its onClick.
 */
using UnityEngine.UI;

public class RoomButton : Button
{
    public Text textRoomName;
    public Text textPing;
    public Text textStatus;
    public Text textLevelName;
    public Text textPlayers;
    public Text textGameMode;

    public void SetRoomProperties(string roomName, string ping, string status, string levelName, int playerCount, int maxPlayers, string gameMode)
    {
        textRoomName.text = roomName;
        textPing.text = ping;
        textStatus.text = status;
        textLevelName.text = levelName;
        textPlayers.text = playerCount + "/" + maxPlayers;
        textGameMode.text = gameMode;
    }
}
