/*
 * Connects an animal's leash events to its movement. On start it hooks leash placement to set the
 * animal moving and facing the player, and hooks leash removal to stop it.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    public class AnimalDecisions : MonoBehaviour
    {
        Animal animal;
        AnimalPersonality personality;
        bool handInFace;
    
        void Start()
        {
            animal = GetComponent<Animal>();
            
            personality = animal.personality;

            // Plain assignment replaces any handler already stored in these fields, so this
            // component must be their only listener. Animal must be on the same object.
            animal.events.onLeashPlace = OnLeashPlace;
            animal.events.onLeashRemove = OnLeashRemove;

            animal.events.onHandEnterNearFace = OnHandEnterNearFace;
            animal.events.onHandExitNearFace = OnHandExitNearFace;
        }

        void OnLeashPlace()
        {
            animal.movement.SetMoving(true);
            animal.movement.LookAtPlayer();
        }

        void OnLeashRemove()
        {
            animal.movement.SetMoving(false);
        }

        void OnHandEnterNearFace(Autohand.Hand hand)
        {

        }
        
        void OnHandExitNearFace(Autohand.Hand hand)
        {

        }
    }
}
