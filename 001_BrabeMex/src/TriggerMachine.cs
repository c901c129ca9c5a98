using UnityEngine;

public class TriggerMachine : MonoBehaviour
{
    [SerializeField]
    //this is to integrate this script with the updated promptmenu logic
    //the promptmenu is what populates the menu in the respiratory system lesson
    PromptMenu promptMenu;

    [SerializeField]
    //this is the value attributed to the machine in the trigger inspector. 
    //See the heart in the respiratory lesson to see how this works
    int machineValue;

    int promptValue;

    [SerializeField]
    //this is the object that will be shown when the correct machine is selected
    GameObject objectEnable;

    [SerializeField]
    AudioSource audioSource;

    [SerializeField]
    ParticleSystem particleSystemObject;
    ParticleSystemRenderer particleRenderer;

    [SerializeField]
    Material correctParticleMaterial;
    [SerializeField]
    Material incorrectParticleMaterial;


    [SerializeField]
    AudioClip answerCorrectSound;
    [SerializeField]
    AudioClip answerIncorrectSound;
    // Start is called before the first frame update
    void Start()
    {
        particleRenderer = particleSystemObject.GetComponent<ParticleSystemRenderer>();
    }


    public void RetrievePromptValue()
    {
        // Pulls the current prompt from the menu before comparing, so the check uses the latest
        // value.
        promptValue = promptMenu.ReturnPromptValue();
        CheckValue();
    }

    /// <summary>
    /// Compares against the stored promptValue. Calling this directly uses the last retrieved
    /// value, or 0 before any retrieval.
    /// </summary>
    public void CheckValue()
    {
        if (machineValue == promptValue)
        {
            // objectEnable is optional; the feedback still plays without it.
            if (objectEnable != null)
            {
                objectEnable.SetActive(true);
            }
            // The material is set before Play so the burst uses the matching colour.
            particleRenderer.material = correctParticleMaterial;
            audioSource.PlayOneShot(answerCorrectSound);
            particleSystemObject.Play();
            // Only a correct answer reports back to the prompt menu.
            promptMenu.CheckValue(machineValue);

        }
        else
        {
            particleRenderer.material = incorrectParticleMaterial;
            audioSource.PlayOneShot(answerIncorrectSound);
            particleSystemObject.Play();
        }

    }


}
