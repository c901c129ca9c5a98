/*
 * Use logs the press and then calls PlaySequenceFromOther on the assigned HologramVideoSequencer.
 */
using UnityEngine;

public class Rewind : MonoBehaviour
{
    [SerializeField]
    private HologramVideoSequencer Sequence;

    private GameObject buttonsParent;

    void OnEnable()
    {
        // Caches the topmost ancestor's game object each time this component is enabled.
        buttonsParent = transform.root.gameObject;
    }

    public void Use()
    {
        Debug.Log("PressedRewind");
        Sequence.PlaySequenceFromOther();
    }

}
