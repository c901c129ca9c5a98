/*
 * Turns a click on its Button into an OnEntryClick event carrying this suspect record, whose
 * fields listeners read.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabComputerDatabaseEntry : MonoBehaviour
{
    private Button button;

    public EntryClickDelegate OnEntryClick;

    public string suspectName;
    public int suspectAge;
    public string suspectGender;
    public Mesh fingerprintMesh;

    private void Start()
    {
        button = GetComponent<Button>();
        // ?. makes a click with no subscribers do nothing; the Button must be on the same
        // GameObject.
        button.onClick.AddListener(() => OnEntryClick?.Invoke(this));
    }

    public delegate void EntryClickDelegate(LabComputerDatabaseEntry entry);
}
