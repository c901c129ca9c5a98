/*
 * Takes the player's gloves off when a hand grabs the disposal object. It clears the glove recipes
 * on the avatar and the applied flags on the GlovesApplicator, then plays a removal sound. The
 * local player's hands are looked up lazily from LocalPlayerManager and compared with the grabbing
 * hand, so any other hand is ignored. OnRemoveGloves offers a second path that clears both sides
 * without a release, a sound or the per-hand events.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

public class GloveDisposal : MonoBehaviour
{
    public GlovesApplicator.GloveApplicationDelegate OnLeftGloveRemove;
    public GlovesApplicator.GloveApplicationDelegate OnRightGloveRemove;

    Hand playerRightHand;
    Hand playerLeftHand;

    Hand PlayerRightHand
    {
        get
        {
            // Fetched on first use and cached, so later reads skip the manager lookup.
            if (playerRightHand == null)
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }
            return playerRightHand;
        }
    }

    Hand PlayerLeftHand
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

    [SerializeField] GlovesApplicator glovesApplicator;

    [SerializeField] AudioSource gloveRemoveAudioSource;

    [SerializeField] Grabbable disposalGrabbable;

    [SerializeField] ApplyRecipeOnActivate applyUMARecipe;

    public UnityEvent OnRemoveGloves;
    // Start is called before the first frame update
    void Start()
    {
        disposalGrabbable.OnGrabEvent += CheckIfCanRemoveGlove;
        OnRemoveGloves.AddListener(ManualRemoveGloves);
    }

    private void OnDestroy()
    {
        OnRemoveGloves.RemoveListener(ManualRemoveGloves);
    }

    public void CheckIfCanRemoveGlove(Hand hand, Grabbable grabbable)
    {
        // The hand is released before OnLeftGloveRemove or OnRightGloveRemove is raised.
        if (hand == PlayerLeftHand) {
            RemoveGloves(hand);
            OnLeftGloveRemove?.Invoke();
        }
        else if (hand == PlayerRightHand) {
            RemoveGloves(hand) ;
            OnRightGloveRemove?.Invoke();
        }

    }
    void RemoveGloves(Hand hand) {
        hand.Release();
        if (hand == PlayerLeftHand)
        {
            applyUMARecipe.RemoveRecipe("Left");
            glovesApplicator.hasAppliedLeftHand = false;
        }
        else if (hand == PlayerRightHand)
        {
            applyUMARecipe.RemoveRecipe("Right");
            glovesApplicator.hasAppliedRightHand = false;
        }

        // The block above has just cleared this same hand's flag, so this branch always runs and
        // also removes the other side. Grabbing with either hand therefore takes off both gloves.
        if(hand == PlayerLeftHand && !glovesApplicator.hasAppliedLeftHand)
        {
            applyUMARecipe.RemoveRecipe("Right");
            glovesApplicator.hasAppliedRightHand = false;
        }
        else if(hand == PlayerRightHand && !glovesApplicator.hasAppliedRightHand)
        {
            applyUMARecipe.RemoveRecipe("Left");
            glovesApplicator.hasAppliedLeftHand = false;
        }

        // Stopping first restarts the clip from the beginning on each removal.
        if(gloveRemoveAudioSource.isPlaying)
        {
            gloveRemoveAudioSource.Stop();
        }
        gloveRemoveAudioSource.Play();
    }

    public void ManualRemoveGloves()
    {
        if(PlayerLeftHand != null)
        {
            applyUMARecipe.RemoveRecipe("Left");
            glovesApplicator.hasAppliedLeftHand = false;
        }
        if(PlayerRightHand != null)
        {
            applyUMARecipe.RemoveRecipe("Right");
            glovesApplicator.hasAppliedRightHand = false;

        }
 
    }


}
