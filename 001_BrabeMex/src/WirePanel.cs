/*
 * Checks a wiring puzzle: four colour pairs of sockets, each lit by its own emissive material when
 * both sockets hold the matching plug. CheckSockets re-evaluates every pair and, when all four
 * match, plays both sounds, opens via the animator, updates the hint and shows the note. Sockets
 * are re-enabled two seconds after start.
 */
using UnityEngine;
using VXR;

public class WirePanel : MonoBehaviour
{
    [SerializeField]
    private Autohand.PlacePoint[] greenSockets;

    [SerializeField]
    private Autohand.PlacePoint[] redSockets;

    [SerializeField]
    private Autohand.PlacePoint[] yellowSockets;

    [SerializeField]
    private Autohand.PlacePoint[] orangeSockets;

    [SerializeField]
    private Autohand.PlacePoint[] allSockets;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioSource audioSource2;

    [SerializeField]
    private HintManager hintManager;

    [SerializeField]
    private GameObject novelNote;

    /// <summary>
    /// Cached from renderer material slots 1 to 4; slot 0 is left alone, so the renderer needs at
    /// least five materials.
    /// </summary>
    private Material greenLight;
    private Material redLight;
    private Material yellowLight;
    private Material orangeLight;

    // Start is called before the first frame update
    void Start()
    {
        redLight = this.gameObject.GetComponent<MeshRenderer>().materials[1];
        yellowLight = this.gameObject.GetComponent<MeshRenderer>().materials[2];
        orangeLight = this.gameObject.GetComponent<MeshRenderer>().materials[3];
        greenLight = this.gameObject.GetComponent<MeshRenderer>().materials[4];

        // The first check runs before Init, so the lights reflect the plugs placed at start.
        CheckSockets();

        StartCoroutine(Init());
    }

    private bool greenWire = false;
    private bool redWire = false;
    private bool orangeWire = false;
    private bool yellowWire = false;

    System.Collections.IEnumerator Init()
    {
        yield return new WaitForSeconds(2);
        // allSockets is a separate list from the colour arrays, so a socket missing from it is not
        // re-enabled here.
        foreach (Autohand.PlacePoint go in allSockets)
        {
            go.startPlaced = null;
            go.enabled = true;
        }
    }

    public void CheckSockets()
    {
         // Each colour is checked in its own statement, so every light updates on each call even
         // when an earlier colour fails.
         greenWire = CheckGreenSockets();
         redWire = CheckRedSockets();
         yellowWire = CheckYellowSockets();
         orangeWire = CheckOrangeSockets();

        // No flag records success, so each call made while all four pairs match repeats the
        // sounds, animation, hint update and note activation.
        if(greenWire && redWire && orangeWire && yellowWire)
        {
            audioSource2.Play();
            Debug.Log("puzzle solved");
            animator.SetTrigger("open");
            audioSource.Play();
            hintManager.UpdateHint();
            novelNote.SetActive(true);
        }
    }

    /// <summary>
    /// Only the first two sockets of the array are read; both must be filled and both must hold an
    /// object named exactly Green Wire Plug.
    /// </summary>
    bool CheckGreenSockets()
    {
        // Example: socket 0 holds the green plug and socket 1 is empty, so this test fails, the
        // light goes dark and false is returned.
        if (greenSockets[0].placedObject != null && greenSockets[1].placedObject != null)
        {
            if (greenSockets[0].placedObject.name == "Green Wire Plug" && greenSockets[1].placedObject.name == "Green Wire Plug")
            {
                greenLight.EnableKeyword("_EMISSION");
                return true;
            } else
            {
                greenLight.DisableKeyword("_EMISSION");
                return false;
            }
        } else
        {
            greenLight.DisableKeyword("_EMISSION");
            return false;
        }
    }

    /// <summary>
    /// Same rule as green, applied to the red pair and red light.
    /// </summary>
    bool CheckRedSockets()
    {
        if (redSockets[0].placedObject != null && redSockets[1].placedObject != null)
        {
            if (redSockets[0].placedObject.name == "Red Wire Plug" && redSockets[1].placedObject.name == "Red Wire Plug")
            {
                redLight.EnableKeyword("_EMISSION");
                return true;
            }
            else
            {
                redLight.DisableKeyword("_EMISSION");
                return false;
            }
        }
        else
        {
            redLight.DisableKeyword("_EMISSION");
            return false;
        }
    }

    /// <summary>
    /// Same rule for the yellow pair and yellow light.
    /// </summary>
    bool CheckYellowSockets()
    {
        if (yellowSockets[0].placedObject != null && yellowSockets[1].placedObject != null)
        {
            if (yellowSockets[0].placedObject.name == "Yellow Wire Plug" && yellowSockets[1].placedObject.name == "Yellow Wire Plug")
            {
                yellowLight.EnableKeyword("_EMISSION");
                return true;
            }
            else
            {
                yellowLight.DisableKeyword("_EMISSION");
                return false;
            }
        }
        else
        {
            yellowLight.DisableKeyword("_EMISSION");
            return false;
        }
    }

    /// <summary>
    /// Same rule for the orange pair and orange light.
    /// </summary>
    bool CheckOrangeSockets()
    {
        if (orangeSockets[0].placedObject != null && orangeSockets[1].placedObject != null)
        {
            if (orangeSockets[0].placedObject.name == "Orange Wire Plug" && orangeSockets[1].placedObject.name == "Orange Wire Plug")
            {
                orangeLight.EnableKeyword("_EMISSION");
                return true;
            }
            else
            {
                orangeLight.DisableKeyword("_EMISSION");
                return false;
            }
        }
        else
        {
            orangeLight.DisableKeyword("_EMISSION");
            return false;
        }
    }
}
