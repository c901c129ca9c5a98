using NaughtyAttributes;
using UnityEngine;
 

// This is the text message event that the environment documents send to the Tablet System

[System.Serializable]
[CreateAssetMenu(fileName = "TabletActionEvent", menuName = "Tablet Scriptable Objects/EasyFlowEvent - TextMessage")]
public class EasyFlow_TextMessage : BaseTabletEvent
{
    [Header("Who is this Text from?")]
    public string sender;

    [Header("Body of Text")]
    [TextArea(15, 20)]
    public string body;

    [HideInInspector]
    public byte[] spriteData;

    /// <summary>
    /// An imageID of -1, or any negative value, hides the image. An index past the page's array is
    /// also treated as no image.
    /// </summary>
    [Header("Optional attached image, according to the array found on the EasyFlow_TextMessagePage component. -1 for none.")]
    public int imageID = -1; 


    // When an EasyFlow_TextMessage is recieved from an environment, if there's a TextMessagePage component in the tablet,
    // then that component will also get it.  

    public override void DeserializeData(object[] data)
    {
        // The index order must match SerializeData. The casts throw if a telegram sends different
        // types.
        sender = (string)data[0];
        body = (string)data[1];
        imageID = (int)data[2];
    }


    public override object[] SerializeData()
    {
        // Only sender, body and imageID cross the network. spriteData is never serialized.
        return new object[] { sender, body, imageID };
    }
}
