using UnityEngine;

namespace Photon.Voice.Unity
{
    /// <summary>
    /// For future expansion
    /// </summary>
    public class RemoteVoiceScreen : VoiceComponent
    {
    }
}
