using System.Collections.Generic;
using UnityEngine;

public class EnableObjectGroup : MonoBehaviour
{
    public List<GameObject> objects;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Shows only the given object and hides every other one in the list.
    /// </summary>
    public void EnableObject(GameObject enabledObject)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            bool enabling = objects[i] == enabledObject;
            objects[i].SetActive(enabling);
        }
    }
}
