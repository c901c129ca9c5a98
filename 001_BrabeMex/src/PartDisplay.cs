/*
 * Shows a part's name and description, placing the outgoing part's text in the old fields and the
 * incoming text in the new and main fields, then fires the animator's Toggle trigger so the change
 * can be animated.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class PartDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameElement = null;
    [SerializeField] private TextMeshProUGUI descriptionElement = null;

    [SerializeField] private TextMeshProUGUI oldName = null;
    [SerializeField] private TextMeshProUGUI oldDescription = null;

    [SerializeField] private TextMeshProUGUI newName = null;
    [SerializeField] private TextMeshProUGUI newDescription = null;

    public Animator animator;
    private PartInformation currentPart;

    public void ChangeDisplay(PartInformation partInfo)
    {
        if (partInfo == null)
        {
            return;
        }

        // On the first call there is no previous part, so the old fields copy whatever the main
        // fields currently show.
        if (currentPart != null)
        {
            Translate(oldName, currentPart.GetNameTranslation());
            Translate(oldDescription, currentPart.GetDescriptionTranslation());
        }
        else
        {
            if (oldName != null && nameElement != null)
            {
                oldName.text = nameElement.text;
            }

            if (oldDescription != null && descriptionElement != null)
            {
                oldDescription.text = descriptionElement.text;
            }
        }

        var newNameTranslation = partInfo.GetNameTranslation();
        var newDescriptionTranslation = partInfo.GetDescriptionTranslation();

        Translate(newName, newNameTranslation);
        Translate(newDescription, newDescriptionTranslation);

        Translate(nameElement, newNameTranslation);
        Translate(descriptionElement, newDescriptionTranslation);

        // Stored so the next call can fill the old fields with this part's translations.
        currentPart = partInfo;

        if (animator != null)
        {
            animator.SetTrigger("Toggle");
        }
    }

    /// <summary>
    /// Skips a missing target or translation, so fields left unassigned in the Inspector do no
    /// harm.
    /// </summary>
    private static void Translate(TMPro.TMP_Text target, VXRLTranslation translation)
    {
        if (target == null || translation == null)
        {
            return;
        }

        VXRLTranslationHandler.Translate(target, translation);
    }
}
