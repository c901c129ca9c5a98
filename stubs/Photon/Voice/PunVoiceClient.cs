// Stands in for Photon.Voice.Unity.VoiceConnection and Photon.Voice.PUN's PunVoiceClient and PhotonVoiceView: the voice client and its recorders, on this machine.
using Photon.Realtime;
using Photon.Voice.Unity;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class VoiceConnection : VoiceComponent
    {
        public AppSettings Settings = new AppSettings();

        public LoadBalancingClient Client { get; } = new LoadBalancingClient();
        public ClientState ClientState { get { return Client.State; } }
    }
}

namespace Photon.Voice.PUN
{
    public class PunVoiceClient : VoiceConnection
    {
        static PunVoiceClient instance;

        public static PunVoiceClient Instance
        {
            get
            {
                if (instance == null) instance = FindFirstObjectByType<PunVoiceClient>();
                return instance;
            }
        }

        public Recorder PrimaryRecorder;

        // A recorder added here transmits through this client.
        public void AddRecorder(Recorder rec) { if (PrimaryRecorder == null) PrimaryRecorder = rec; }

        protected virtual void Awake() { if (instance == null) instance = this; }
    }

    public class PhotonVoiceView : MonoBehaviour
    {
        public Recorder RecorderInUse { get; internal set; }
    }
}
