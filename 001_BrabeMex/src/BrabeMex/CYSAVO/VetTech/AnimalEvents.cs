/*
 * Holds an animal's gameplay callbacks as plain delegate fields, so any code holding the object
 * can assign or invoke them.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.VetTech
{
    public class AnimalEvents
    {
        // Events that can happen during gameplay
        public System.Action onLeashPlace, onLeashRemove, onMuzzlePlace, onMuzzleRemove, onLifted, onDropped, onLeashGrabbed, onLeashReleased;
        public System.Action<Autohand.Hand> onHandEnterNearFace, onHandExitNearFace;
    }
}
