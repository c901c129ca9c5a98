/*
 * Tracks the red and black probe leads of a voltmeter and advances a three-step guide from their
 * state. Each connect or disconnect call updates its flag and shows or hides the probe model. It
 * then reruns CheckConnection, which sets the displayed reading and switches the step objects.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Autohand;

public class HVACVoltmeterManager : MonoBehaviour
{
    public bool VoltmeterConnected = false;
    public bool RedWireConnected = false;
    public bool BlackWireConnected = false;

    [SerializeField]
    private Text voltageReading;
    [SerializeField]
    private GameObject step4;
    [SerializeField]
    private GameObject step5;
    [SerializeField]
    private GameObject step6;

    private bool testComplete;

    [SerializeField]
    private GameObject GrabbableVoltmeter;
    [SerializeField]
    private GameObject NonGrabbableVoltmeter;

    [SerializeField]
    private GameObject RedProbe;
    [SerializeField]
    private GameObject BlackProbe;

    [SerializeField]
    private TextMeshProUGUI UIvoltageReading;

    void Start()
    {
        UIvoltageReading.text = "0.0";
    }
    public void RedWireConnect()
    {
        RedWireConnected = true;
        RedProbe.SetActive(true);
        CheckConnection();
    }
    public void RedWireDisconnected()
    {
        RedWireConnected = false;
        RedProbe.SetActive(false);
        CheckConnection();
    }

    public void BlackWireConnect()
    {
        BlackWireConnected = true;
        BlackProbe.SetActive(true);
        CheckConnection();
    }
    public void BlackWireDisconnected()
    {
        BlackWireConnected = false;
        BlackProbe.SetActive(false);
        CheckConnection();
    }


    /// <summary>
    /// There are three cases. With both leads on, it shows "242.6" and moves step4 to step5 once.
    /// With exactly one lead on, it clears VoltmeterConnected and shows "0.0". With neither on
    /// while step5 is showing, it advances to step6 and swaps in the grabbable voltmeter. In that
    /// last case VoltmeterConnected and the reading keep their previous values.
    /// </summary>
    public void CheckConnection()
    {
        if (RedWireConnected && BlackWireConnected)
        {
            VoltmeterConnected = true;
            VoltageReading(VoltmeterConnected);
            TestComplete();
        }
        else if (!RedWireConnected && !BlackWireConnected)
        {
            if (step5.activeSelf)
            {
                step6.SetActive(true);
                GrabbableVoltmeter.SetActive(true);
                NonGrabbableVoltmeter.SetActive(false);
                // Detaching it from its parent lets the grabbable copy move freely in the scene.
                GrabbableVoltmeter.transform.SetParent(null);
                GrabbableVoltmeter.GetComponent<Grabbable>().onGrab = new UnityHandGrabEvent();

                // Hiding step5 last makes this branch run only once, because the branch is guarded
                // by step5 being active.
                step5.SetActive(false);
            }
        }
        else
        {
            VoltmeterConnected = false;
            VoltageReading(VoltmeterConnected);
        }
    }
    public void VoltageReading(bool VoltmeterConnected)
    {
        if (VoltmeterConnected)
        {
            voltageReading.text = "242.6";
        }
        else
        {
            voltageReading.text = "0.0";
        }

        // Mirrors the same text onto the TextMeshPro label.
        UIvoltageReading.text = voltageReading.text;
    }

    public void TestComplete()
    {
        // testComplete stops later reconnects from showing step5 again once the guide has moved
        // on.
        if (testComplete == false)
        {
            step4.SetActive(false);
            step5.SetActive(true);
            testComplete = true;
        }
    }
}
