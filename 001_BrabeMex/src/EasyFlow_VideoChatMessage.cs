using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

// This is the video chat event that the environment documents send to the Tablet System

[System.Serializable]
[CreateAssetMenuAttribute(fileName = "TabletActionEvent", menuName = "Tablet Scriptable Objects/EasyFlowEvent - VideoChat")]
public class EasyFlow_VideoChatMessage : BaseTabletEvent
{
    /// <summary>
    /// The index is clamped on the page, so negative values map to the first voice and too-large
    /// values to the last.
    /// </summary>
    [Header("Who is calling? The available indexes are Alloy, Echo, Fable, Onyx, Nova, Shimmer.")]
    public int voice;

    [Header("Body of Text")]
    [TextArea(15, 20)]
    public string body;

    [Header("Start the call when the page is opened?")]
    public bool startOnPageOpen = true; 


    // When an EasyFlow_VideoChatMessage event is recieved from an environment, if there's a VideoChatPage component in the tablet,
    // then that component will also get it.  

    public override void DeserializeData(object[] data)
    {
        // The index order must match SerializeData, which is int, string and then bool.
        voice = (int)data[0];
        body = (string)data[1];
        startOnPageOpen = (bool)data[2];

    }


    public override object[] SerializeData()
    {
        return new object[] { voice, body, startOnPageOpen };
    }
}
