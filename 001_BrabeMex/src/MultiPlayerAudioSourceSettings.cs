/*
 * Keeps a record of each remote player's NetworkPlayer and AudioSource in a Photon room, and sets
 * each source up for proximity or flat voice. When a player joins, a coroutine waits until the
 * spawner lists that player. It then takes the first AudioSource under that player's
 * NetworkPlayer, applies InitalizeSource and stores both under the Player key. Leaving removes the
 * entry, and the local player is never added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using NaughtyAttributes;

public class MultiPlayerAudioSourceSettings : MonoBehaviourPunCallbacks
{
    public Dictionary<Player, SpeakerSource> speakerSources = new Dictionary<Player, SpeakerSource>();
    [SerializeField] NetworkPlayerSpawner spawner;
    [SerializeField] bool useProximityChat;
    [ShowIf("useProximityChat")]
    [SerializeField] float minDistance = 0.125f;
    [ShowIf("useProximityChat")]
    [SerializeField] float maxDistance = 5f;
    
   public class SpeakerSource{
        public NetworkPlayer networkPlayer;

        public AudioSource source;

        public SpeakerSource(NetworkPlayer _networkPlayer, AudioSource _source){
            networkPlayer = _networkPlayer;
            source = _source;

        }
    }
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.StartCoroutine(PlayerEnterRoomRoutine(newPlayer));

    }

    IEnumerator PlayerEnterRoomRoutine(Player newPlayer){
        // The join callback can arrive before the spawner has registered the player, so this polls
        // each frame until the entry exists.
        yield return new WaitUntil(()=>spawner.NetworkPlayerList.ContainsKey(newPlayer));
        

        if(!newPlayer.IsLocal){
            Debug.Log("Player Joined: " + newPlayer);


            var player = spawner.NetworkPlayerList[newPlayer];

            Debug.Log("Network Player: " + player);

            var source = player.GetComponentInChildren<AudioSource>();

            Debug.Log("Source: " + source);

            var sd = new SpeakerSource(player, source);
            
            InitalizeSource(source);

            // Dictionary.Add throws if this player already has an entry.
            speakerSources.Add(newPlayer, sd);
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if(!otherPlayer.IsLocal){
            speakerSources.Remove(otherPlayer);
        }
    }

    public void InitalizeSource(AudioSource source)
    {
        // Proximity mode makes the source fully 3D, fading between minDistance and maxDistance;
        // otherwise spatialBlend 0 plays it at the same volume at any distance.
        if(useProximityChat){
            source.maxDistance =  maxDistance;
            source.minDistance = minDistance;
            source.spatialBlend = 1;
        }else{
            source.spatialBlend = 0;
        }
        

        
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
    }

    public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
    }

    public void MegaphoneGrabbed(Player player){
    }

    public void MegaphoneDropped(Player player){
    }
}
