/*
 * Syncs an input field's text with selection bubble peers once the bubble is ready, passing the
 * text through ApplyXor(90) on both write and read.
 */
using CreatorSpace;
using UnityEngine;
using BrabeMex.Misc;

public class SpawnableStringSync : MonoBehaviour, SelectionBubble.IPeer
{
    [SerializeField] NewVXRLInputField field;
    
    void Start()
    {
        SelectionBubble.OnBubbleReady(gameObject, bubble => {
            (this as SelectionBubble.IPeer).RegisterPeer();
        });
    }
    
    public void RegisterMessages() { }
    
    public object[] StreamWrite()
    {
        return new object[1]
        {
            field.InputFieldText.ApplyXor(90)
        };
    }

    public void StreamRead(object[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }
        var d = ((string)data[0]).ApplyXor(90);
        // The field is set only when the received text differs from what it already shows.
        if (d != field.InputFieldText)
        {
            field.SetText(d, true);
        }
    }
}
