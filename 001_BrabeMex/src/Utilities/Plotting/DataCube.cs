/*
 * Shows a plot's name on a networked cube. When Photon instantiates it, the first instantiation
 * data item becomes Data and sets the title if it is PlotData; otherwise nothing changes.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Utilities.Plotting
{
    public class DataCube : MonoBehaviourPun, IPunInstantiateMagicCallback
    {
        [SerializeField] private TextMeshPro title;

        public PlotData Data;
        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            //early exit, since data is needed to init 
            if (info.photonView.InstantiationData[0] is not PlotData data)
                return;

            Data = data;

            title.text = Data.Name;
        }
    }
}
