using System;
using System.Collections;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;

namespace DorsaVel
{
    /// <summary>
    /// Handles Network-Switching NPCs that you can use to have one NPC disappear and a new one take their place.
    /// </summary>
    public class NPCSwitcher : MonoBehaviourPun, ILazyTelegram
    {
	    /// <summary>
	    /// The initial position for the instantiated NPCs.
	    /// </summary>
        [SerializeField]
        Transform npcTransform;

        /// <summary>
        /// The dropdown used for selecting which NPC you want to talk to.
        /// </summary>
        [SerializeField]
        TMP_Dropdown dropdown;

        /// <summary>
        /// The prefabs to instantiate at the start.
        /// </summary>
        [SerializeField]
        NPC[] npcPresets;

        NPC[] _npcs;
        /// <summary>
        /// Holds the PhotonView ID of each NPC, by preset index. The master fills it, and -1 means
        /// no networked view, so the scene preset is used.
        /// </summary>
        int[] _npcsByPhotonViewID;

        int currentIndex = 0;

        private void Awake()
        {
            foreach (var p in npcPresets)
            {
                // A null scene name means the reference is a prefab asset and not a scene object.
                // Every client registers these by NPC name so PhotonNetwork.Instantiate can find
                // them.
                if (p.gameObject.scene.name == null)
                {
                    PhotonNetwork.PrefabPool.RegisterPrefab(p.GetNPCName, p.gameObject);
                }
            }
        }

        /// <summary>
        /// Register the nessisary telegrams with Photon.
        /// </summary>
        public void LazyRegister()
        {
            // The payload is an int[] of view IDs. The handler takes object and casts it back.
            Telegram.Register("master_init_finished", photonView, new Action<int[]>(OnMasterInitFinished));
            Telegram.Register("change_npc", photonView, new Action<int>(OnDropdownValueChanged));
        }

        private void OnMasterInitFinished(object data)
        {
            StartCoroutine(ClientStartRoutine(data));
        }

        /// <summary>
        /// Once we're done with that, we instantiate the npcs in all the Client's area. Don't worry, it's all synced :)
        /// </summary>
        /// <param name="data">The networked data I.E. the Network-ID</param>
        private IEnumerator ClientStartRoutine(object data)
        {
            int[] _data = data as int[];

            // Clients rebuild the dropdown from the master's ID list so the option order matches
            // index for index.
            dropdown.options.Clear();

            dropdown.onValueChanged.AddListener((int id) =>
            {
                // Every client sends its own choice to all players, buffered, so late joiners
                // replay the switches in order.
                photonView.SendTelegram("change_npc", RpcTarget.AllBuffered, id);
            }
            );


            // initialize our variables.
            _npcsByPhotonViewID = new int[npcPresets.Length];
            Array.Fill(_npcsByPhotonViewID, -1);
            _npcs = new NPC[npcPresets.Length];

            // handle the client-side instantiation and management.
            for (int i = 0; i < _data.Length && i < _npcs.Length; i++)
            {
                // get the NPC via the ID acquired from the networked data.
                if (_data[i] != -1) _npcs[i] = PhotonNetwork.GetPhotonView(_data[i]).GetComponent<NPC>();

                // ...Or, if there is no networked ID, use the scene preset.
                else _npcs[i] = npcPresets[i];
                
                // turn off every NPC outside of the first one, which is deafult unless told otherwise.
                if (i != 0) _npcs[i].DisableNPC();

                // add to the dropdown menu, for the client's information
                dropdown.options.Add(new TMP_Dropdown.OptionData(_npcs[i].GetNPCName));
            }

            //update the dropdown shown value.
            dropdown.RefreshShownValue();


            // Waiting one frame lets all DisableNPC calls take effect before the first NPC is
            // enabled.
            yield return new WaitForEndOfFrame();

            // Turn on the current NPC, which is the first one unless a switch already arrived
            _npcs[currentIndex].EnableNPC();

        }

        /// <summary>
        /// Starts the routine for the first time
        /// </summary>
        private void Start()
        {
            StartCoroutine(MasterStartRoutine());
        }

        /// <summary>
        /// We need to do this once the master client is instantiated.
        /// </summary>
        private IEnumerator MasterStartRoutine()
        {
            // Wait until we're in a room.
            yield return new WaitUntil(() => PhotonNetwork.InRoom);

            //if we're not the master client, we don't want to do the following.
            if (!PhotonNetwork.IsMasterClient) yield break;

            dropdown.options.Clear();

            // initialize our listener.
            dropdown.onValueChanged.AddListener((int id) => 
            {
                photonView.SendTelegram("change_npc", RpcTarget.AllBuffered, id);
            }
            );

            // instantiate our variables. They're persistent between instances.
            _npcsByPhotonViewID = new int[npcPresets.Length];
            Array.Fill(_npcsByPhotonViewID, -1);
            _npcs = new NPC[npcPresets.Length];


            // This is where we'll be instantiating all the actual NPCs
            if(npcTransform == null) npcTransform = GetComponent<Transform>();
            for (int i = 0; i < npcPresets.Length; i++)
            {
                // get our current reference.
                NPC preset = npcPresets[i];


                // if the preset is a prefab,...
                if (preset.gameObject.scene.name == null)
                {
                    // instantiate a prefab, and make ourselves a child.
                    preset = PhotonNetwork.Instantiate(preset.GetNPCName, npcTransform.position, npcTransform.rotation).GetComponent<NPC>();
                    // The NPC is parented only on the master. On clients, networked NPCs are found
                    // by view ID and are not parented.
                    preset.transform.parent = this.transform;

                    // assign the networked npc to our preset, effectively 'replacing it' so it's always synced.
                    npcPresets[i] = preset;
                }

                //...either way our NPCs are instantiated!
                _npcs[i] = preset;
                PhotonView presetView = preset.GetComponent<PhotonView>();
                _npcsByPhotonViewID[i] = presetView != null ? presetView.ViewID : -1;
                preset.DisableNPC(); // disable, so only one at a time will appear.

                //add it to the dropdown.
                dropdown.options.Add(new TMP_Dropdown.OptionData(preset.GetNPCName));
            }

            // update dropdown options shown value.
            dropdown.RefreshShownValue();

            // send a telegram to tell the clients they can start collecting, and instantiating them into their namespace.
            photonView.SendTelegram("master_init_finished", RpcTarget.OthersBuffered, _npcsByPhotonViewID);

            yield return new WaitForEndOfFrame();

            // turn the first NPC on
            _npcs[0].EnableNPC();
        }

        private void OnDropdownValueChanged(int index)
        {
            // Indexes outside the list are ignored. This also guards against calls that arrive
            // before _npcs has been built.
            if (index < 0 || index >= _npcs.Length) return;

            // Disabling the current NPC before enabling the new one keeps only one NPC active.
            _npcs[currentIndex].DisableNPC();
            currentIndex = index;
            _npcs[index].EnableNPC();
            // Updates the dropdown without raising onValueChanged, which would otherwise send
            // change_npc again and loop.
            dropdown.SetValueWithoutNotify(index);
        }
    }
}
