/*
 * Gates the ECG display on eight lead flags and toggles the printing simulation on and off, either
 * locally or through the network. Start hides the interface and disables the simulation component.
 * Each lead setter records one flag, and Update turns both back on once all eight are true. The
 * toggle can run directly or be sent as a telegram with RpcTarget.AllBuffered, which LazyRegister
 * binds to the RPC-named method.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class ECGActivationController : MonoBehaviourPunCallbacks, TelegramSystem.ILazyTelegram
{
    [SerializeField]
    private GameObject ECGInterface;
    [SerializeField]
    private ECGPrintingSimulation ecgPrintingSimulation;

    /// <summary>
    /// This flag is kept per client. The toggles flip it rather than set it, so each call reverses
    /// this client's current printing state.
    /// </summary>
    private bool simulationEnabled;

    private bool activateBlueLead1;
    private bool activateBlueLead2;
    private bool activateBlueLead3;
    private bool activateBlueLead4;
    private bool activateRedLead1;
    private bool activateRedLead2;
    private bool activateRedLead3;
    private bool activateRedLead4;

    private void Start()
    {
        ECGInterface.SetActive(false);
        ecgPrintingSimulation.enabled = false;
    }

    private void Update()
    {
        // The check runs every frame and only ever enables. Turning a lead off later does not hide
        // the interface or disable the simulation again.
        if(activateBlueLead1 && activateBlueLead2 && activateBlueLead3 && activateBlueLead4 &&
           activateRedLead1 && activateRedLead2 && activateRedLead3 && activateRedLead4)
        {
            ECGInterface.SetActive(true);
            ecgPrintingSimulation.enabled = true;
        }
    }

    public void ActivateBlueLead1(bool isActivated)
    {
        activateBlueLead1 = isActivated;
    }
    
    public void ActivateBlueLead2(bool isActivated)
    {
        activateBlueLead2 = isActivated;
    }
    
    public void ActivateBlueLead3(bool isActivated)
    {
        activateBlueLead3 = isActivated;
    }
    
    public void ActivateBlueLead4(bool isActivated)
    {
        activateBlueLead4 = isActivated;
    }
    
    public void ActivateRedLead1(bool isActivated)
    {
        activateRedLead1 = isActivated;
    }
    
    public void ActivateRedLead2(bool isActivated)
    {
        activateRedLead2 = isActivated;
    }
    
    public void ActivateRedLead3(bool isActivated)
    {
        activateRedLead3 = isActivated;
    }
    
    public void ActivateRedLead4(bool isActivated)
    {
        activateRedLead4 = isActivated;
    }

    [ContextMenu("Enable EKG Normal Printing Simulation")]
    public void RPC_EnableEKGPrintingSimulation()
    {
        // Flips simulationEnabled and passes the new state to the printer. A usage line is logged
        // only on the switch from off to on.
        if(simulationEnabled)
        {
            ecgPrintingSimulation.SetEnable(false);
            simulationEnabled = false;
        }else
        {
            ecgPrintingSimulation.SetEnable(true);
            simulationEnabled = true;
            
            // Record Usage
            LabReport.Instance.AddWithTimeStamp("Student used the ECG\n");
        }
    }

    [ContextMenu("Enable Networked EKG Printing Simulation")]
    public void EnableEKGPrintingSimulation()
    {
        // The telegram is sent by name, and nameof keeps that name identical to the one
        // LazyRegister registers.
        photonView.SendTelegram(nameof(RPC_EnableEKGPrintingSimulation), RpcTarget.AllBuffered);
    }

    public void LazyRegister()
    {
        TelegramSystem.Telegram.Register(nameof(RPC_EnableEKGPrintingSimulation), photonView, RPC_EnableEKGPrintingSimulation);
    }
    
    [ContextMenu("Enable Base Printing Simulation")]
    public void EnableBaseEKGPrintingSimulation()
    {
        if(simulationEnabled)
        {
            ecgPrintingSimulation.SetEnable(false);
            simulationEnabled = false;
        }else
        {
            ecgPrintingSimulation.SetEnable(true);
            simulationEnabled = true;
            
            // Record Usage
            LabReport.Instance.AddWithTimeStamp("Student used the ECG\n");
        }
    }
}
