/*
 * Turns a UI icon into a button that spawns a tool once and brings it back on later presses. The
 * pointer entering the icon plays a select sound, and a pointer press calls SpawnItem. On the
 * first press while in a Photon room, the tool spawn manager spawns the named tool one unit in
 * front of the camera. Later presses release the tool, move it there again, activate it and turn
 * it to face the camera. Each press then plays the spawn sound and closes the inventory.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class InventoryIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [SerializeField]
    private ForensicsToolSpawnManager toolSpawnManager;

    [SerializeField]
    bool objNeedsSceneRefs;

    [SerializeField]
    private Sprite highlightedSprite;

    [SerializeField]
    private Sprite defaultSprite;

    [SerializeField]
    private Image image;

    [SerializeField]
    private AudioSource spawnAudioSource;

    /// <summary>
    /// Name handed to the spawn manager when the tool is first spawned.
    /// </summary>
    public string toolName;

    public GameObject toolToSpawn;

    [SerializeField]
    AudioSource selectIconAudioSource;


    Vector3 objectSpawnOffset;

    GameObject spawnedTool;
    Autohand.Hand rightHand;

    /// <summary>
    /// Becomes true only after a spawn made while in a room; from then on, presses reuse
    /// spawnedTool.
    /// </summary>
    bool hasInstantiatedTool;

    Camera cachedCamera;

    private void Start()
    {
        cachedCamera = Camera.main;
        rightHand = LocalPlayerManager.GetInstance.aHPlayer.handRight;
        objectSpawnOffset = new Vector3(0f, 0f, 1f);
    }
    public void Select()
    {

        if(selectIconAudioSource.isPlaying)
        {
            selectIconAudioSource.Stop();
        }
        selectIconAudioSource.Play();
    }


    public void DeSelect()
    {

    }

    public void SpawnItem()
    {

        if(!hasInstantiatedTool)
        {
            // Outside a room nothing spawns and the flag stays false, but the sound still plays
            // and the inventory still closes below.
            if (Photon.Pun.PhotonNetwork.InRoom)
            {
                // camera position + forward places the tool one unit along the camera's view
                // direction.
                spawnedTool = toolSpawnManager.SpawnTool(toolName, cachedCamera.transform.position + cachedCamera.transform.forward, objNeedsSceneRefs);
                hasInstantiatedTool = true;
            }      
        }else
        {
            // The release comes before the move, so the tool is let go before its position
            // changes.
            toolSpawnManager.ReleaseObjectBeforeTeleportNetworked(spawnedTool.GetPhotonView().ViewID);
            spawnedTool.transform.position = cachedCamera.transform.position + cachedCamera.transform.forward;

            toolSpawnManager.ActivateToolInSceneNetworked(spawnedTool.GetPhotonView().ViewID, true);


            // The direction from tool to camera becomes the tool's forward axis, so the tool faces
            // the viewer.
            Quaternion objRotation = Quaternion.LookRotation(cachedCamera.transform.position - spawnedTool.transform.position);

            spawnedTool.transform.rotation = objRotation;

        }


        spawnAudioSource.Play();

        toolSpawnManager.CloseInventory();

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Select();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DeSelect();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        SpawnItem();
    }

}
