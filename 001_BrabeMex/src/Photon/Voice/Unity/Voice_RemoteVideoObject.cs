using UnityEngine;

namespace Photon.Voice.Unity
{
    /// <summary>
    /// For future expansion
    /// </summary>
    public class LocalVideoObject : VoiceComponent
    {
    }

    /// <summary>
    /// For future expansion
    /// </summary>
    public class RemoteVideoObject : VoiceComponent
    {
    }
}
