/*
 * Holds the signed contracts and spreads them out or returns them to their filed positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class fileFolder : MonoBehaviour
{

    public List<GameObject> contracts = new List<GameObject>();
    public void explode() {
        // The i-th contract is raised by 0.3*(i+1); the third one goes up 0.9. A Canvas and an
        // Image are added on every call.
        for(int i = 0; i < contracts.Count; i++){
            var contract = contracts[i];
            var n = i + 1;
            var pos = new Vector3(contract.transform.position.x, (float)(contract.transform.position.y + (n * .3)), contract.transform.position.z);
            contract.transform.position = pos;
            contract.AddComponent<Canvas>();
            contract.AddComponent<UnityEngine.UI.Image>();
        }
    }

    /// <summary>
    /// Only positions are restored; the added components stay. Each entry needs a contract
    /// component whose filePosition was set by filing.
    /// </summary>
    public void collapse(){
        for(int i = 0; i < contracts.Count; i++){
            contracts[i].transform.position = contracts[i].GetComponent<contract>().filePosition;
        }
    }
}
