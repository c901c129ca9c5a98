/*
 * Tracks which inventory icon this trigger collider is touching and plays a sound when an icon is
 * entered. Only objects tagged "InventoryIcon" count, and they must carry an InventoryIcon
 * component.
 */
using UnityEngine;
using BrabeMex.Misc;

public partial class InventorySelector : MonoBehaviour
{

    /// <summary>
    /// The last icon entered; cleared only when that same icon is left.
    /// </summary>
    public InventoryIcon selectedIcon { get; private set; }

    [SerializeField]
    private AudioSource selectAudioSource;
    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.IsTaggedAs("InventoryIcon"))
        {
            InventoryIcon icon = other.GetComponent<InventoryIcon>();
            selectedIcon = icon;
            selectedIcon.Select();

            if(!selectAudioSource.isPlaying)
            {
                selectAudioSource.Stop();
            }
            selectAudioSource.Play();
        }       
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.gameObject.IsTaggedAs("InventoryIcon"))
        {
            // Leaving an older icon after a newer one was entered keeps the newer selection.
            if(selectedIcon == other.GetComponent<InventoryIcon>())
            {
                selectedIcon.DeSelect();
                selectedIcon = null;
            }           
        }
    }

    /// <summary>
    /// Calls DeSelect but keeps selectedIcon set.
    /// </summary>
    public void DeselectCurrentIcon()
    {
        if(selectedIcon != null)
        {
            selectedIcon.DeSelect();
        }
    }
}
