/*
 * Applies glove recipes to each hand and reports the step when both hands are gloved;
 * RemoveMaterial clears both flags and both recipes.
 */
using UnityEngine;

public class CheckBothGlovesEquip : MonoBehaviour
{
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private int stepTriggerID;

    Material startMaterial;
    ApplyRecipeOnActivate applyUMARecipe;

    bool RightHandEquip;
    bool LeftHandEquip;

    private void Start()
    {
        applyUMARecipe = GetComponent<ApplyRecipeOnActivate>();
    }

    /// <summary>
    /// 1 equips the right hand and 2 the left; any other value only re-runs the check.
    /// </summary>
    public void EquipGlove(int i)
    {
        if (i == 1)
        {
            RightHandEquip = true;
            applyUMARecipe.SetGloveRecipe("Right");
        }

        if (i == 2)
        {
            LeftHandEquip = true;
            applyUMARecipe.SetGloveRecipe("Left");
        }

        CheckBothGloves();

    }

    public void CheckBothGloves()
    {
        // Reported on every call while both flags hold, so equipping a hand again repeats the
        // report.
        if (RightHandEquip && LeftHandEquip)
        {
            lessonSystem.IncrementLessonStep(stepTriggerID);
        }
    }

    public void RemoveMaterial()
    {
        LeftHandEquip = false;
        RightHandEquip = false;

        if (applyUMARecipe != null)
        {
            applyUMARecipe.RemoveRecipe("Left");
            applyUMARecipe.RemoveRecipe("Right");
        }
    }
}
