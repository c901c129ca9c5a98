using Photon.Pun;
using UnityEngine;

public class CreatorSpaceSFX : MonoBehaviour
{
    public static CreatorSpaceSFX Instance { get; private set; } // Singleton pattern

    // Expose AudioSource components in the Inspector
    public AudioSource spawnEffect;
    public AudioSource deleteEffect;
    public AudioSource floorEffect;
    public AudioSource skyEffect;
    public AudioSource lockEffect;
    public AudioSource unlockEffect; 

    private void Start()
    {
        // Whichever instance runs Start last becomes Instance, and it stays null until Start has
        // run.
        Instance = this; // Singleton initialization
    }
}
