/*
 * OpenLinkURL hands the URL field to Application.OpenURL, for example from a UI button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OpenLink : MonoBehaviour
{
    public string URL;
    public void OpenLinkURL()
    {
        Application.OpenURL(URL);
    }
}
