/*
 * Takes the gloves off both of the player's hands. RemoveBoth looks up the first
 * ApplyRecipeOnActivate and the first GlovesApplicator in the scene. Then, for each hand the
 * applicator marks as gloved, it removes the "Left" or "Right" recipe and clears that flag.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class RemoveBothGloves : MonoBehaviour
{
    [SerializeField] private ApplyRecipeOnActivate applyUMARecipe;
    [SerializeField] private GlovesApplicator glovesApplicator;
    private Hand playerRightHand;
    private Hand playerLeftHand;

    /// <summary>
    /// Fetched from LocalPlayerManager on first read and cached. Unity's null check fetches it
    /// again if the cached hand is destroyed.
    /// </summary>
    private Hand PlayerRightHand
    {
        get
        {
            if (playerRightHand == null)
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
            }

            return playerRightHand;
        }
    }
    private Hand PlayerLeftHand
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

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    [Button]
    public void RemoveBoth()
    {
        // These lookups replace the inspector-assigned references on every call.
        applyUMARecipe = FindFirstObjectByType<ApplyRecipeOnActivate>();
        glovesApplicator = FindFirstObjectByType<GlovesApplicator>();
        RemoveGloves();
    }

    private void RemoveGloves()
    {
        // Clearing the flag keeps it in step with the recipe, so a second call finds nothing to
        // remove.
        if (glovesApplicator.hasAppliedLeftHand)
        {
            applyUMARecipe.RemoveRecipe("Left");
            glovesApplicator.hasAppliedLeftHand = false;
        }

        if (glovesApplicator.hasAppliedRightHand)
        {
            applyUMARecipe.RemoveRecipe("Right");
            glovesApplicator.hasAppliedRightHand = false;
        }
    }
}
