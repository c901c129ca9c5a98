// Stands in for the VR Keyboard asset's keys (VRKeyboard.Utils Key, Alphabet, Shift): a key raises OnKeyClicked with its character;
// letter keys follow caps lock, and the shift key flips the letters of its keyboard.
using System;
using UnityEngine;

namespace VRKeyboard.Utils
{
    public class Key : MonoBehaviour
    {
        [SerializeField] protected string character = "";

        public event Action<string, bool> OnKeyClicked;

        public virtual void CapsLock(bool isUppercase) { }

        // A press of the key's button.
        public void Click()
        {
            OnKeyClicked?.Invoke(character, true);
        }
    }

    public class Alphabet : Key
    {
        internal bool upper;

        public override void CapsLock(bool isUppercase)
        {
            upper = isUppercase;
            character = isUppercase ? character.ToUpperInvariant() : character.ToLowerInvariant();
        }
    }

    public class Shift : Key
    {
        public void ShiftKey()
        {
            Transform keyboard = transform.parent ? transform.parent : transform;
            foreach (Alphabet letter in keyboard.GetComponentsInChildren<Alphabet>(true))
                letter.CapsLock(!letter.upper);
        }
    }
}
