/*
 * An empty component: Start and Update do nothing.
 */
using UnityEngine;
using Autohand;

public class HandDial : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
