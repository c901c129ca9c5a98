using Photon.Realtime;
using TMPro;
using UnityEngine;

/// <summary>
/// One row of the room's player list: the player's name, and the host commands that the list's
/// "more" panel binds to this player (<see cref="PlayerListingManager.OpenAdditionalCommands"/>).
/// </summary>
public class PlayerListing : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nickname;
    public RoomAndPlayerCommands.PlayerCommand[] additionalCommands;

    /// <summary>The player this row shows; null until <see cref="Init"/>.</summary>
    public Player GetPlayer { get; private set; }

    public void Init(Player player, NetworkPlayerSpawner spawner)
    {
        GetPlayer = player;
        if (nickname)
            nickname.text = player.NickName;
        if (additionalCommands == null)
            return;
        foreach (RoomAndPlayerCommands.PlayerCommand command in additionalCommands)
            command.RefreshFromProperties(this);
    }
}
