/*
 * Links a victim's interaction handler to an on-screen record. Awake adds listeners to the "name",
 * "age", "pain" and "history" entries of the handler's action map, and each listener reveals one
 * field. RevealRecord fills the matching text from the victim's dialog data. Name and age are
 * written directly, while pain, symptoms and history go through the translation handler. The
 * victim reference must be assigned before Awake runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.MassCasualty;

public class VictimRecord : MonoBehaviour
{
    public Victim victim;

    [SerializeField] private TextMeshProUGUI tmpName;
    [SerializeField] private TextMeshProUGUI tmpAge;
    [SerializeField] private TextMeshProUGUI tmpMedicalHistory;
    [SerializeField] private TextMeshProUGUI tmpAdministered;
    [SerializeField] private TextMeshProUGUI tmpSymptoms;
    [SerializeField] private TextMeshProUGUI tmpPain;

    public enum RecordField
    {
        Name,
        Age,
        Pain,
        Symptoms,
        MedicalHistory

    }

    private void Awake()
    {

        // Checking the key first lets several records share one UnityEvent per action, since
        // Dictionary.Add throws on a duplicate key.
        if (!victim.GetInteractionHandler.actionMap.ContainsKey("name"))
        {
            victim.GetInteractionHandler.actionMap.Add("name", new UnityEvent());
        }
        // The anonymous delegate captures this record, so each record's listener fills only its
        // own text fields.
        victim.GetInteractionHandler.actionMap["name"].AddListener(delegate
        {
            RevealRecord(RecordField.Name);
        });

        if (!victim.GetInteractionHandler.actionMap.ContainsKey("age"))
        {
            victim.GetInteractionHandler.actionMap.Add("age", new UnityEvent());
        }
        victim.GetInteractionHandler.actionMap["age"].AddListener(delegate
        {
            RevealRecord(RecordField.Age);
        });


        if (!victim.GetInteractionHandler.actionMap.ContainsKey("pain"))
        {
            victim.GetInteractionHandler.actionMap.Add("pain", new UnityEvent());
        }
        victim.GetInteractionHandler.actionMap["pain"].AddListener(delegate
        {
            RevealRecord(RecordField.Pain);
        });


        // No "symptoms" key is registered, so the Symptoms field is filled only by a direct
        // RevealRecord call.
        if (!victim.GetInteractionHandler.actionMap.ContainsKey("history"))
        {
            victim.GetInteractionHandler.actionMap.Add("history", new UnityEvent());
        }
        victim.GetInteractionHandler.actionMap["history"].AddListener(delegate
        {
            RevealRecord(RecordField.MedicalHistory);
        });
    }

    public void RevealRecord(RecordField field)
    {
        switch (field)
        {
            case RecordField.Name:
                // Name joins first and last name with a single space.
                tmpName.text = $"{victim.Dialog.firstName} {victim.Dialog.lastName}";
                break;
            case RecordField.Age:
                // Age is written with ToString and is not translated.
                tmpAge.text = victim.Dialog.age.ToString();
                break;
            case RecordField.Pain:
                VXRLTranslationHandler.Translate(tmpPain, victim.Dialog.GetSymptomsTranslation());
                break;
            case RecordField.Symptoms:
                VXRLTranslationHandler.Translate(tmpSymptoms, victim.Dialog.GetSymptomsTranslation());
                break;
            case RecordField.MedicalHistory:
                VXRLTranslationHandler.Translate(tmpMedicalHistory, victim.Dialog.GetMedicalHistoryTranslation());
                break;
            default: break;
        }
    }

        public void AddTreatment()
    {

    }
}
