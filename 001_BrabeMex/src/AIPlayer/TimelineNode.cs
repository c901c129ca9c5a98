/*
 * Stores a timeline node's icon, its start value and the block index passed to SetBlockIndex.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AIPlayer
{
    public class TimelineNode : MonoBehaviour
    {
        public Image icon;
        int blockIndex;
        public float startValue;

        public void SwitchDialogueBlocks()
        {
        }

        // Set the block index reference
        public void SetBlockIndex(int index)
        {
            blockIndex = index;
        }
    }
}
