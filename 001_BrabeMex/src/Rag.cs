/*
 * Derives from Mop; its own Start and Update have empty bodies.
 */
using UnityEngine;

public class Rag : Mop
{
    void Start()
    {
    }

    void Update()
    {
        
    }
}
