/*
 * Puts gloves on the local player's avatar when the player grabs this object, and tints gloves on
 * avatars that receive a network message. A grab fires the per-hand events, sets the UMA glove
 * recipe for that hand and releases the hand. After the avatar's next CharacterUpdated, the glove
 * material is looked up on the avatar's first renderer. On the network path, the
 * "SetGloveMaterial" telegram registered in LazyRegister waits for the local NetworkPlayerRef and
 * then for the target player's UMA object. It then tints the "Glove" materials on that player's
 * next character update. tempColor and tempNetworkPlayer carry the pending tint from that wait to
 * the update callback.
 */
using TelegramSystem;
using Autohand;
using Photon.Pun;
using System.Collections;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;
using UMA;
using Photon.Realtime;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(Grabbable))]
public partial class GlovesApplicator : MonoBehaviourPun, ILazyTelegram
{

    /// <summary>
    /// Raised from ApplyGloveToHand, once per hand as that hand's glove is applied.
    /// </summary>
    public delegate void GloveApplicationDelegate();
    public GloveApplicationDelegate OnLeftGloveApply;
    public GloveApplicationDelegate OnRightGloveApply;
    Autohand.Grabbable grabbable;

    [SerializeField]
    private Material staticGloveInCaseMaterial;

    [SerializeField]
    private Material gloveMaterial;

    /// <summary>
    /// Built in Start as a new Material from gloveMaterial, so changing it leaves the asset
    /// untouched.
    /// </summary>
    Material gloveMaterialCopy;

    [SerializeField]
    private AudioSource gloveApplyAudioSource;

    [SerializeField]
    bool disableAfterApplyingBothHands;

    [SerializeField]
    Color blackGloveColor;

    [SerializeField]
    Color blueGloveColor;

    [SerializeField]
    Color purpleGloveColor;

    [SerializeField]
    Color yellowGloveColor;

    /// <summary>
    /// When set, the first grab by any hand applies both gloves at once.
    /// </summary>
    [SerializeField]
    private bool applyBothAtOnce;

    /// <summary>
    /// Set when the avatar next updates after a glove is applied: the last renderer-0 material
    /// whose name contains "Glove".
    /// </summary>
    Material gloveMatOnRenderer;

    public Autohand.Hand playerRightHand;
    /// <summary>
    /// Uses the inspector reference when set; otherwise it fetches the hand from LocalPlayerManager
    /// once and caches it in the field.
    /// </summary>
    Autohand.Hand PlayerRightHand
    {
        get
        {
            if(playerRightHand == null)
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }
            return playerRightHand;
        }
    }

    public Autohand.Hand playerLeftHand;

    Autohand.Hand PlayerLeftHand
    {
        get
        {
            if (playerLeftHand == null)
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
            }
            return playerLeftHand;
        }
    }
    public bool hasAppliedRightHand { get; set; }
    public bool hasAppliedLeftHand { get; set; }

    /// <summary>
    /// Hand-off from WaitUntilUMAObjectIsSet to BufferedGloveRecolorAfterCharacterUpdate; a second
    /// pending tint overwrites the first.
    /// </summary>
    Color tempColor;
    NetworkPlayer tempNetworkPlayer;

    [SerializeField]
    UnityEvent eventToFireAfterGloveApply;

    ApplyRecipeOnActivate applyUMARecipe;

    private void Start()
    {
        applyUMARecipe = GetComponent<ApplyRecipeOnActivate>();
        grabbable = GetComponent<Grabbable>();
        grabbable.onGrab.AddListener(ApplyGloveToHand);
        // Start runs before any grab can reach ApplyGloveToHand, which relies on applyUMARecipe
        // being fetched here.
        gloveMaterialCopy = new Material(gloveMaterial);
    }

    /// <summary>
    /// Checks for LocalPlayerManager.NetworkPlayerRef once per frame and retries
    /// SetNetworkPlayerGloveMaterial once it exists.
    /// </summary>
    private IEnumerator WaitForNetworkPlayerRef(Player player,bool isChangingRightHand, string color)
    {
        while (LocalPlayerManager.NetworkPlayerRef == null)
        {
            yield return null;
        }
        Debug.LogError("FINISHED COROUTINE");
        SetNetworkPlayerGloveMaterial(player, isChangingRightHand,color);
    }

    public void ApplyGloveToHand(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
        // With applyBothAtOnce, the first grab fires both hand events and recipes and sets both
        // flags; the per-hand branches below are then skipped.
        if(applyBothAtOnce && !hasAppliedRightHand && !hasAppliedLeftHand)
        {
            hasAppliedLeftHand = true;
            hasAppliedRightHand = true;
            OnLeftGloveApply?.Invoke();
            applyUMARecipe.SetGloveRecipe("Left");
            OnRightGloveApply?.Invoke();
            applyUMARecipe.SetGloveRecipe("Right");
        }
        else if (hand == PlayerLeftHand && !hasAppliedLeftHand)
        {
            hasAppliedLeftHand = true;
            OnLeftGloveApply?.Invoke();
            applyUMARecipe.SetGloveRecipe("Left");
        }else if (hand == PlayerRightHand && !hasAppliedRightHand)
        {
            hasAppliedRightHand = true;
            OnRightGloveApply?.Invoke();
            applyUMARecipe.SetGloveRecipe("Right");
        }else if (hand == PlayerLeftHand && hasAppliedLeftHand && !hasAppliedRightHand)
        {

            hasAppliedRightHand = true;
            OnRightGloveApply?.Invoke();
            applyUMARecipe.SetGloveRecipe("Right");
        }
        else if (hand == PlayerRightHand && hasAppliedRightHand && !hasAppliedLeftHand)
        {

            hasAppliedLeftHand = true;
            OnLeftGloveApply?.Invoke();
            applyUMARecipe.SetGloveRecipe("Left");
        }
        else
        {
            // A grab by a hand that is neither player hand, or any grab after both gloves are on,
            // does nothing further.
            return;
        }

        eventToFireAfterGloveApply?.Invoke();

        // The hand lets go straight away, so the applicator is not kept in hand after the glove
        // goes on.
        hand.Release();

        // The listener removes itself on its first call, so each application waits for exactly one
        // avatar update.
        LocalPlayerManager.GetInstance.avatarController.umaAvatar.CharacterUpdated.AddListener(SwapToGloveMaterialCopy);
        gloveApplyAudioSource.Play();
        // Disabling happens only after both flags are set, so with applyBothAtOnce it happens on
        // the first grab.
        if(hasAppliedRightHand && hasAppliedLeftHand && disableAfterApplyingBothHands)
        {
            gameObject.SetActive(false);
        }
    }

    private void SwapToGloveMaterialCopy(UMAData data)
    {
        DynamicCharacterAvatar avatar = LocalPlayerManager.GetInstance.avatarController.umaAvatar;
        avatar.CharacterUpdated.RemoveListener(SwapToGloveMaterialCopy);
        // Only renderer index 0 is searched; if several materials match, the last one wins.
        Material[] mats = avatar.umaData.GetRenderer(0).materials;
        for(int i = 0; i < mats.Length; i++)
        {
            if(mats[i].name.Contains("Glove"))
            {
                gloveMatOnRenderer = mats[i];
            }
        }
    }
   
    private void SetNetworkPlayerGloveMaterialNetworked(Player player, bool isChangingRightHand, string color)
    {
        // The null-conditional skips sending when no PhotonView is found; the target is
        // RpcTarget.AllBuffered.
        photonView?.SendTelegram("SetGloveMaterial", RpcTarget.AllBuffered, player, isChangingRightHand, color);
    }
    private void SetNetworkPlayerGloveMaterial(Player player, bool isChangingRightHand, string color)
    {
        NetworkPlayer cachedPlayer;
        // Without the local player reference, the player list cannot be read, so the work is
        // deferred to the polling coroutine.
        if (LocalPlayerManager.NetworkPlayerRef != null)
        {
            Debug.LogError(LocalPlayerManager.NetworkPlayerRef.networkPlayerSpawner.NetworkPlayerList[player].name);
            cachedPlayer = LocalPlayerManager.NetworkPlayerRef.networkPlayerSpawner.NetworkPlayerList[player];

        }
        else
        {
            StartCoroutine(WaitForNetworkPlayerRef(player, isChangingRightHand, color));
            return;
        }
        // Names other than the four listed fall back to black, and the comparison is
        // case-sensitive.
        Color newColor = blackGloveColor;

        if (color == "Black")
        {
            newColor = blackGloveColor;
        }
        else if (color == "Blue")
        {
            newColor = blueGloveColor;
        }
        else if (color == "Purple")
        {
            newColor = purpleGloveColor;
        }
        else if (color == "Yellow")
        {
            newColor = yellowGloveColor;
        }
        StartCoroutine(WaitUntilUMAObjectIsSet(cachedPlayer, newColor));
    }
    private IEnumerator WaitUntilUMAObjectIsSet(NetworkPlayer cachedPlayer, Color newColor)
    {
        // The network player's UMA object may not exist yet, so the listener is added only once it
        // does.
        yield return new WaitUntil(() => cachedPlayer.UMAObject != null);
        tempColor =newColor;
        tempNetworkPlayer = cachedPlayer;
        cachedPlayer.networkAvatarController.umaAvatar.CharacterUpdated.AddListener(BufferedGloveRecolorAfterCharacterUpdate);
    }

    private void BufferedGloveRecolorAfterCharacterUpdate(UMAData data)
    {
        tempNetworkPlayer.networkAvatarController.umaAvatar.CharacterUpdated.RemoveListener(BufferedGloveRecolorAfterCharacterUpdate);
        // Every renderer-0 material whose name contains "Glove" gets tempColor.
        var list = tempNetworkPlayer.UMAObject.GetComponent<DynamicCharacterAvatar>().umaData.GetRenderer(0).materials;
        Material mat = new Material(gloveMaterial);
        for (int i = 0; i < list.Length; i++)
        {


            if (list[i].name.Contains("Glove"))
            {
                list[i].color = tempColor;
            }

        }
    }


    void StartApplyGlovesToNetworkPlayer(Player player, bool isChangingRightHand, string color)
    {
        SetNetworkPlayerGloveMaterial(player, isChangingRightHand, color);
    }
    /// <summary>
    /// Does nothing without a PhotonView; otherwise it binds the "SetGloveMaterial" telegram to
    /// StartApplyGlovesToNetworkPlayer.
    /// </summary>
    public void LazyRegister()
    {
        if (!photonView) { return; }
        Telegram.Register("SetGloveMaterial", photonView, new Action<Player, bool, string>(StartApplyGlovesToNetworkPlayer));
    }

    /// <summary>
    /// Local colour change: it uses the same name-to-colour mapping as the networked path, with
    /// black as the default.
    /// </summary>
    public void ChangeGloveColor(string color)
    {

        Color newColor = blackGloveColor;

        if (color == "Black")
        {
            newColor = blackGloveColor;
        }
        else if (color == "Blue")
        {
            newColor = blueGloveColor;
        }
        else if (color == "Purple")
        {
            newColor = purpleGloveColor;
        }
        else if (color == "Yellow")
        {
            newColor = yellowGloveColor;
        }

        // Tints the glove shown in the case and hands the colour to the recipe component, whose
        // SetSharedColor applies it.
        staticGloveInCaseMaterial.color = newColor;
        applyUMARecipe.color = newColor;
        applyUMARecipe.SetSharedColor();
    }

}
