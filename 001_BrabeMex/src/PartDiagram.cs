using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data holder for a part and its line anchors; it has no behaviour of its own.
/// </summary>
public class PartDiagram : MonoBehaviour
{
    public PartInformation PartInformation;
    public PartInformation spanishPart;
    public List<Transform> LinePoints;

    public Assignment assignment;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
