using System.Collections.Generic;
using Autohand;
using Obi;
using UnityEngine;

public class EKGWireManager : MonoBehaviour
{
    public List<EKGWire> wires;
    public int index;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Hides the current wire and shows the next one. At the last wire it only hides it, and index
    /// stays on that wire.
    /// </summary>
    public void NextWire()
    {
        wires[index].gameObject.SetActive(false);
        if (index < wires.Count - 1)
        {
            index++;
            wires[index].gameObject.SetActive(true);
        }
    }
}
