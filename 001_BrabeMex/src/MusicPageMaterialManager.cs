/*
 * When an object named "iron" touches this page, it swaps the page's material, reveals the knock
 * object, arms KnockTrigger, advances the hint once and plays the iron particles.
 */
using Autohand;
using UnityEngine;
using VXR;


public class MusicPageMaterialManager : MonoBehaviour
{
    [SerializeField] private Material newMat;
    [SerializeField] private GameObject knockObject;
    [SerializeField] private KnockTrigger knockTrigger;
    [SerializeField] private HintManager hintManager; 
    [SerializeField] private ParticleSystem ironParticleSystem;
    private bool hintGiven;

    void OnTriggerEnter (Collider other)
    {
        
        if(other.name == "iron") 
        {
            this.GetComponent<MeshRenderer>().material = newMat;
            knockObject.SetActive(true);
            knockTrigger.ActivateTrigger();
            
            // hintGiven keeps repeated contacts from advancing the hint more than once. The other
            // steps repeat on every contact.
            if(!hintGiven)
            {
                hintManager.UpdateHint();
                hintGiven = true;
            }

            ironParticleSystem.Play();
        }
    }

}
