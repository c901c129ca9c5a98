using UnityEngine;
using UnityEngine.UI;

public class Multimeter : MonoBehaviour
{
    //This class is for the multimater object, it will have to check if a pin from the microcontroller is attached,
    //it will then reference that pin's voltage and value and display that on the text
    [SerializeField] private Text voltageText;
    [SerializeField] private Text groundText;
    [SerializeField] private Text ioText;

    [SerializeField] private MeshRenderer lightMesh;
    [SerializeField] private Material glassMaterial;
    [SerializeField] private Material emissiveGlassMaterial;
    [SerializeField] private AudioSource audioSource;

    private void OnTriggerEnter(Collider other)
    {
        // Rails are checked before rows, so a slot that has both shows the rail's reading and
        // leaves the IO text unchanged.
        if(other.GetComponent<BreadboardSlot>())
        {
            lightMesh.material = emissiveGlassMaterial;
            BreadboardSlot slot = other.GetComponent<BreadboardSlot>();
            if(slot.rail)
            {
                // Float ToString with no space, so 5 reads "5Volts" while the exit reset reads
                // "0V".
                voltageText.text = slot.rail.voltage.ToString() + "Volts";
                if(slot.rail.isGround)
                    groundText.text = "Yes";
                else
                    groundText.text = "No";
            }
            else if(slot.row)
            {
                voltageText.text = slot.row.voltage.ToString() + "Volts";
                if(slot.row.isGround)
                    groundText.text = "Yes";
                else
                    groundText.text = "No";
                if(slot.row.hasIO)
                    ioText.text = "Yes";
                else
                    ioText.text = "No";
                
            }
            // Sound and light fire for any slot, even one with neither rail nor row, whose text
            // keeps the previous reading.
            audioSource.Play();
        }
    }

    /// <summary>
    /// Any slot exit resets the display, so leaving one slot while still inside another shows zero.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if(other.GetComponent<BreadboardSlot>())
        {
            lightMesh.material = glassMaterial;
            voltageText.text = "0V";
            groundText.text = "No";
            ioText.text = "No";
        }
    }
}
