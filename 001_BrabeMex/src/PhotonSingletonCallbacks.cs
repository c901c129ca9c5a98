/*
 * Empty subclass of MonoBehaviourPunCallbacks that adds no behaviour of its own.
 */
using Photon.Pun;

public class PhotonSingletonCallbacks : MonoBehaviourPunCallbacks
{

}
