/*
 * Moves the selection within a ToggleGroup, one step at a time with wrap-around or straight to a
 * given position, and runs in edit mode too. The toggles are cached from the group's children in
 * Start, or through the inspector button, and both methods read that cache.
 */
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;
using NaughtyAttributes;

namespace BrabeMex.Experiments
{
    [ExecuteAlways]
    public class TerminalKeyboard : MonoBehaviour
    {
        [SerializeField] private ToggleGroup group;
        [SerializeField] private AudioClip click;

        private Toggle[] _toggles;

        private void Start() => CacheToggles();

        [Button]
        private void CacheToggles()
        {
            _toggles = group.GetComponentsInChildren<Toggle>();
        }

        [Button]
        public void DoCycle(bool reverse = false)
        {
            // Only the first toggle that is on is moved from.
            for (int i = 0; i < _toggles.Length; i++)
            {
                if (_toggles[i].isOn)
                {
                    // Forward steps go to the previous index and reverse steps to the next; for
                    // example, with 4 toggles, a forward step from index 0 wraps to 3.
                    int targetIndex = reverse ? i + 1 : i - 1;

                    if (targetIndex > _toggles.Length - 1) // wrap around top
                    {
                        targetIndex = 0;
                    }
                    else if (targetIndex < 0) // wrap around bottom
                    {
                        targetIndex = _toggles.Length - 1;
                    }

                    Toggle target = _toggles[targetIndex];
                    target.isOn = true;
                    group.NotifyToggleOn(target, true);
                    return;
                }
            }
        }

        public void DoSet(int index)
        {
            // 100 picks the last index, which after the reversal below is the first toggle in the
            // cache.
            if (index == 100)
                index = _toggles.Length - 1;
            
            if (index > _toggles.Length - 1 || index < 0)
                return;

            // Indices count from the end of the cache: with 4 toggles, index 0 selects _toggles[3]
            // and index 1 selects _toggles[2].
            Toggle target = _toggles[_toggles.Length - 1 - index];
            target.isOn = true;
            group.NotifyToggleOn(target, true);
        }
    }
}
