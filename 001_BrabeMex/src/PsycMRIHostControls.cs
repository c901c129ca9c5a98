/*
 * Runs a shared MRI control panel where only the master client can use the sequence buttons and
 * every client mirrors the result. Host-side Sync methods send named telegrams to all clients, and
 * the handlers registered in LazyRegister change the local state. That state covers the shown
 * sequence image, scan progress, sequence lockout and active tab. When a player joins, the master
 * replays its current state to that player alone. Sequence sprites come from the PsycSequence on
 * the clicked button: the first three are cycled on screen, and the fourth is the scan result.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TelegramSystem;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex;

public class PsycMRIHostControls : VXRLCallbacksPun, ILazyTelegram
{
    private PhotonView photon_view;
    private List<(string message, object[] parameters)> buffered_telegrams = new();
    private bool isSequenceRunning = false; 
    /// <summary>
    /// Index of the button whose sequence is shown; it is replayed to players who join later.
    /// </summary>
    private int currentSequenceIndex;
    /// <summary>
    /// Non-null only while a sequence is shown; HandleSyncRequest treats it as the sign that an
    /// image must be replayed.
    /// </summary>
    private Sprite currentSequenceSprite = null; 
    private Coroutine sequenceRoutine;
    private bool isScanning;
    private bool isProgressed;
    /// <summary>
    /// Starts true on every client; HandleSyncRequest relies on that starting value when bringing
    /// joiners in line.
    /// </summary>
    private bool isSequenceLocked = true;
    /// <summary>
    /// Must match one of the case strings in HandleSyncRequest, or the tab is not replayed to
    /// joiners.
    /// </summary>
    private string currentTab = "sequence";

    [Header("Tabs")]
    [SerializeField] private Image sequence_tab;
    [SerializeField] private Image dangers_tab;
    [SerializeField] private Image metal_detector_tab;

    [Header("Tab Content")]
    [SerializeField] private GameObject sequence_content;
    [SerializeField] private GameObject dangers_content;
    [SerializeField] private GameObject metal_detector_content;

    [Header("Images")]
    [SerializeField] private Image sequence_image;
    [SerializeField] private Image sequence_image_copy;
    [SerializeField] private Image mri_result_image;
    [SerializeField] private Sprite base_brain_image;
    [SerializeField] private Sprite blank_screen;

    [Header("Sequence")]
    [SerializeField] private Button[] sequence_buttons;
    private List<Sprite> sequence;

    [Header("UI Blockers")]
    [SerializeField] private GameObject sequence_lockout;
    [SerializeField] private GameObject non_host_lockout;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;

    public void LazyRegister()
    {
        // SyncImage receives the index sent along with "request_sync_image".
        Telegram.Register("request_sync_image", photon_view, new System.Action<int>(SyncImage));
        Telegram.Register("request_sync_scan", photon_view, StartScan);
        Telegram.Register("request_stop_all", photon_view, StopSequence);
        Telegram.Register("request_sync_progress", photon_view, ProgressScan);
        Telegram.Register("request_lockout_toggle", photon_view, ToggleSequenceLockout);
        Telegram.Register("sync_sequence_tab", photon_view, ToggleSequenceTab);
        Telegram.Register("sync_dangers_tab", photon_view, ToggleDangersTab);
        Telegram.Register("sync_metal_detector_tab", photon_view, ToggleMetalDetectorTab);
    }

    // Start is called before the first frame update
    void Start()
    {
        photon_view = GetComponent<PhotonView>();
        StartCoroutine(WaitForRoom());
    }

    private IEnumerator WaitForRoom()
    {
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        // Only the master gets working buttons and has non_host_lockout hidden; other clients act
        // only on the telegrams they receive.
        if (PhotonNetwork.IsMasterClient)
        {
            non_host_lockout.SetActive(false);
            for (int i = 0; i < sequence_buttons.Length; i++)
            {
                int index = i; // Capture index properly
                sequence_buttons[i].onClick.AddListener(() => OnButtonClicked(index));
            }
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        HandleSyncRequest(newPlayer);
    }
    private void HandleSyncRequest(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            

            // Each piece of state is sent only when it differs from a fresh client's starting
            // values, and the joiner's handlers bring it into line.
            if (currentSequenceSprite != null)
            {
                photon_view.SendTelegram("request_sync_image", newPlayer, currentSequenceIndex);
            }
            if (isScanning)
            {
                photon_view.SendTelegram("request_sync_scan", newPlayer);
            }
            if (isProgressed)
            {
                photon_view.SendTelegram("request_sync_progress", newPlayer);
            }
            // ToggleSequenceLockout flips the flag, so one toggle turns a joiner's starting true
            // into false, matching an unlocked host.
            if (!isSequenceLocked)
            {
                photon_view.SendTelegram("request_lockout_toggle", newPlayer);
            }
            // A currentTab value not listed in these cases sends nothing.
            switch (currentTab)
            {
                case "sequence":
                    photon_view.SendTelegram("sync_sequence_tab", newPlayer);
                    break;
                case "dangers":
                    photon_view.SendTelegram("sync_dangers_tab", newPlayer);
                    break;
                case "metal_detector":
                    photon_view.SendTelegram("sync_metal_detector_tab", newPlayer);
                    break;
            }
        }
    }

    private void OnButtonClicked(int index)
    {
        currentSequenceIndex = index;
        // The host applies the image locally and is also included in RpcTarget.All, so SyncImage
        // runs twice on the host. Each run replaces the previous IterateSequence coroutine.
        SyncImage(index);
        
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("request_sync_image", RpcTarget.All, index);
        }
    }


    private void SyncImage(int index)
    {
        currentSequenceIndex = index;
        // The clicked button must carry a PsycSequence, and index must lie within
        // sequence_buttons.
        sequence = sequence_buttons[index].GetComponent<PsycSequence>().sequence;
        currentSequenceSprite = sequence[0];

        sequence_image.sprite = currentSequenceSprite;
        sequence_image_copy.sprite = currentSequenceSprite;

        // Stopping the old IterateSequence first leaves only one routine cycling the images.
        if (sequenceRoutine != null)
        {
            StopCoroutine(sequenceRoutine);
        }
        sequenceRoutine = StartCoroutine(IterateSequence());
    }

    private void StartScan()
    {
        isScanning = true;
        audioSource.Play();
        // Each call starts another StartScanRoutine without stopping any earlier one.
        StartCoroutine(StartScanRoutine());
    }

    public void SyncStartScan()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("request_sync_scan", RpcTarget.All);
        }

    }

    public void SyncProgressScan()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("request_sync_progress", RpcTarget.All);
        }

    }

    public void SyncStopAll()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("request_stop_all", RpcTarget.All);
        }
            
    }

    private void StopSequence()
    {
        isScanning = false;
        isProgressed = false;
        currentSequenceSprite = null;
        // Stops every coroutine on this component, including IterateSequence and any pending
        // StartScanRoutine, so a scan stopped within its 5 seconds never shows the brain image.
        StopAllCoroutines();
        sequence_image.sprite = blank_screen;
        sequence_image_copy.sprite = blank_screen;
        audioSource.Stop();
    }

    private void ToggleSequenceLockout()
    {
        // This toggles rather than sets, so each delivery flips the flag and two deliveries leave
        // it unchanged.
        isSequenceLocked = !isSequenceLocked;
        sequence_lockout.SetActive(isSequenceLocked);
    }

    public void SyncSequenceLockout()
    {
        photon_view.SendTelegram("request_lockout_toggle", RpcTarget.All);

    }

    private void ToggleSequenceTab()
    {
        // Each tab handler records its name here for replay to joiners, lights its own tab white,
        // greys the other two tabs and shows only its own content.
        currentTab = "sequence";

        sequence_tab.color = Color.white;
        sequence_content.SetActive(true);
        dangers_tab.color = Color.gray;
        dangers_content.SetActive(false);
        metal_detector_tab.color = Color.grey;
        metal_detector_content.SetActive(false);
    }

    private void ToggleDangersTab()
    {
        currentTab = "dangers";

        dangers_tab.color = Color.white;
        dangers_content.SetActive(true);
        sequence_tab.color = Color.grey;
        sequence_content.SetActive(false);
        metal_detector_tab.color = Color.grey;
        metal_detector_content.SetActive(false);
    }

    public void ToggleMetalDetectorTab()
    {
        currentTab = "metal_detector";

        metal_detector_tab.color = Color.white;
        metal_detector_content.SetActive(true);
        dangers_tab.color = Color.grey;
        dangers_content.SetActive(false);
        sequence_tab.color = Color.grey;
        sequence_content.SetActive(false);
    }


    public void SyncSequenceTab()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("sync_sequence_tab", RpcTarget.All);
        }

    }
    public void SyncDangersTab()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("sync_dangers_tab", RpcTarget.All);
        }
    }
    public void SyncMetalDetectorTab()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photon_view.SendTelegram("sync_metal_detector_tab", RpcTarget.All);
        }
    }

    IEnumerator IterateSequence()
    {
        int i = 0;
        while(true)
        {
            // Only indices 0, 1 and 2 are cycled: i runs 0, 1, 2 and then resets to 0. The
            // sequence therefore needs at least three sprites, and index 3 is left for
            // ProgressScan.
            if (i >= 3)
            {
                i = 0;
            }
            sequence_image.sprite = sequence[i];
            sequence_image_copy.sprite = sequence[i];
            i++;
            yield return new WaitForSeconds(1f);
        }
    }

    public IEnumerator StartScanRoutine()
    {
        // The base brain image appears 5 seconds after the scan starts, unless StopSequence stops
        // this routine first.
        yield return new WaitForSeconds(5);
        mri_result_image.sprite = base_brain_image;
    }

    private void ProgressScan()
    {
        // Reads sequence, so SyncImage must already have run on this client, and the sequence
        // needs a fourth sprite.
        mri_result_image.sprite = sequence[3];
        // Clears isScanning and sets isProgressed, so a joiner is sent the progress step but not
        // the scan start.
        isScanning = false;
        isProgressed = true;
    }
}
