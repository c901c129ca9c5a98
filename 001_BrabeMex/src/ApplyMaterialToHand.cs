/*
 * Swaps the material on a player's hand mesh and resets a hand wardrobe slot through the avatar
 * customize controller. Awake reads both hands from the AutoHandPlayer singleton, so that player
 * must exist first; Start then finds the controller by scene object name.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Apple;

public class ApplyMaterialToHand : MonoBehaviour
{
    public Material materialToApply;
    private Material originalHandMat;
    Hand leftHand;
    Hand rightHand;

    SkinnedMeshRenderer leftRenderer;
    SkinnedMeshRenderer rightRenderer;
    
    public AvatarCustomizeController playerCustomizeController;

    public AvatarConstants.Slot slot;
    public string femaleRecipeName;    
    public string maleRecipeName;

    void Awake()
    {
        leftHand = AutoHandPlayer.Instance.handLeft;
        rightHand = AutoHandPlayer.Instance.handRight;

        // The hand mesh is looked up two children deep, taking the first child each time;
        // ApplyMaterial relies on the same hierarchy.
        leftRenderer = leftHand.transform.GetChild(0).GetChild(0).gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        originalHandMat = leftRenderer.material;
    }

    private void Start()
    {
        playerCustomizeController = GameObject.Find("AvatarController").GetComponent<AvatarCustomizeController>();
    }

    public void ApplyMaterial(Hand hand)
    {
       hand.transform.GetChild(0).GetChild(0).gameObject.GetComponentInChildren<SkinnedMeshRenderer>().material = materialToApply;
    }

    public void ResetHands() {

        playerCustomizeController.SetDirectWardrobeRecipe(slot.ToString(), "None", false);
    }
}
