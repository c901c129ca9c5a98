/*
 * Holds the Text cells of one table row; SLTableIndefiniteUI creates and fills them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class SLRowIndefiniteUI : MonoBehaviour
{
    public List<Text> cells;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
