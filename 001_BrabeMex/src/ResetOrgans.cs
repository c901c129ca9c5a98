/*
 * Returns every organ not yet marked placed to the label at the same index. organLabels must be
 * parallel to organs, and duplicates map to the first matching index.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResetOrgans : MonoBehaviour
{

    public List<GameObject> organs;
    public List<GameObject> organLabels;

    public void ResetLooseOrgans()
    {
        foreach (var organ in organs)
        {
            if (organ.GetComponent<OrganCardData>().isPlaced == false)
            {
                var index = organs.IndexOf(organ);

                organ.transform.position = organLabels[index].transform.position;
                organ.transform.rotation = organLabels[index].transform.rotation;
                Debug.Log(organLabels[index].name);
            }
        }
    }
}
