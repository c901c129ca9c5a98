/*
 * Implements one matching card with two mutually exclusive buttons, cardiovascular and
 * pulmonary/respiratory. Pushing one lights it, dims and clears the other, and sets systemMatch
 * when the choice equals systemData.System. The manager reads these public flags.
 */
using UnityEngine;
using TMPro;

public class SystemMatching : MonoBehaviour
{
    public SystemMatchingManager manager;

    //scriptable object
    public SystemData systemData;

    public TextMeshProUGUI descriptionText;
    public GameObject cvButtonMesh;
    public GameObject prButtonMesh;

    public bool systemMatch = false;
    public bool cvButtonPushed = false;
    public bool prButtonPushed = false;

    // Start is called before the first frame update
    void Start()
    {
        //this is where translation for the text in the lesson happens
        VXRLTranslationHandler.Translate(descriptionText, systemData.TranslationKey);
    }

    //button pushed logic
    public void CVButtonPushed()
    {
        cvButtonPushed = true;
        cvButtonMesh.GetComponent<MeshRenderer>().material = manager.litButtonMat;

        // Switching from the other button clears systemMatch first, so a wrong second choice
        // leaves it false.
        if (prButtonPushed == true)
        {
            prButtonPushed = false;
            systemMatch = false;
            prButtonMesh.GetComponent<MeshRenderer>().material = manager.dimButtonMat;
        }

        // Only the exact string Cardiovascular sets the match; any other value does not set it.
        if (systemData.System == "Cardiovascular") { systemMatch = true; }
    }

    //button pushed logic
    public void PRButtonPushed()
    {
        prButtonPushed = true;
        prButtonMesh.GetComponent<MeshRenderer>().material = manager.litButtonMat;

        if (cvButtonPushed == true)
        {
            cvButtonPushed = false;
            systemMatch = false;
            cvButtonMesh.GetComponent<MeshRenderer>().material = manager.dimButtonMat;
        }

        // The same rule applies with the exact string Pulmonary/Respiratory.
        if (systemData.System == "Pulmonary/Respiratory") { systemMatch = true; }
    }
}
