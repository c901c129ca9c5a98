/*
 * Shows the child object while this object's Toggle is on and hides it when it is off.
 */
using Autohand;
using UnityEngine;
using UnityEngine.UI;


public class ToggleManager : MonoBehaviour
{
    public GameObject child;


    public void enable()
    {
        if (gameObject.GetComponent<Toggle>().isOn)
        {
            child.SetActive(true);
        }
        else
        {
            child.SetActive(false);
        }
    }
}
