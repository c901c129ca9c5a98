// Stands in for Photon.Pun.PunExtensions: GetPhotonView on a GameObject or component.
using UnityEngine;

namespace Photon.Pun
{
    public static class PunExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
        public static PhotonView GetPhotonView(this Component component) { return component.GetComponent<PhotonView>(); }
    }
}
