/*
 * Drives the setup wizard. NextWindow and PrevWindow step through the windows, skipping any whose
 * shouldDisplay is false. StartGame pushes each setup panel's choices into its main-game
 * counterpart, enables the game objects and calls controller.Setup. With bypassSetup set, Start
 * skips the wizard entirely. YearlySetup reopens the wizard partway through, and StartNextYear
 * closes it and starts the day.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetupMaster : MonoBehaviour
{
    /// <summary>
    /// Index of the window currently shown; it starts at 0.
    /// </summary>
    int index;
    public bool bypassSetup;
    public SLGameController controller;
    public ManufacturingPlant plant;
    public List<GameObject> enableOnStart;
    public List<SetupWindow> windows;
    public List<RMSupplierUI> supplierUIs;
    public List<OpenDCUI> openDCs;
    public List<OpenDCUI> mainOpenDCs;
    public PalletCapacityUI expandPlantRM;
    public PalletCapacityUI expandPlantFG;
    public PalletCapacityUI mainExpandPlantRM;
    public PalletCapacityUI mainExpandPlantFG;
    public List<PalletCapacityUI> expandDCs;
    public List<PalletCapacityUI> mainExpandDCs;
    public ProdLineUI expandScoop;
    public ProdLineUI expandRetail;
    public ProdLineUI mainExpandScoop;
    public ProdLineUI mainExpandRetail;
    public InventoryPolicyUI inventoryPolicyRM;
    public InventoryPolicyUI mainInventoryPolicyRM;
    public List<InventoryPolicyUI> inventoryPoliciesDC;
    public List<InventoryPolicyUI> mainInventoryPoliciesDC;
    public ProductionScheduleUI scheduleUI;
    public ProductionScheduleUI mainScheduleUI;
    public List<GameObject> disableForYearlyUpdate;
    // Start is called before the first frame update
    public void Start()
    {
        if(bypassSetup)
        {
            foreach(GameObject obj in enableOnStart)
            {
                obj.SetActive(true);
            }
            controller.Setup();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void NextWindow()
    {
        windows[index].gameObject.SetActive(false);
        index++;
        // Skips hidden windows going forward but stops at the last window, which is shown even if
        // its flag is false.
        while(!windows[index].shouldDisplay)
        {
            if (index == windows.Count-1)
                break;
            index++;
        }
        windows[index].gameObject.SetActive(true);
    }

    public void PrevWindow()
    {
        windows[index].gameObject.SetActive(false);
        index--;
        // Mirrors NextWindow, stopping at window 0.
        while (!windows[index].shouldDisplay)
        {
            if (index == 0)
                break;
            index--;
        }
        windows[index].gameObject.SetActive(true);
    }

    public void YearlySetup()
    {
        Debug.Log("Yearly setup");
        gameObject.SetActive(true);
        // Hides the second-to-last window and restarts the wizard at window 2. Windows from 9 up
        // to, but not including, the last are flagged hidden so stepping forward passes over them.
        windows[windows.Count - 2].gameObject.SetActive(false);
        index = 2;
        windows[2].gameObject.SetActive(true);
        for (int i = 9; i < windows.Count-1; i++)
            windows[i].shouldDisplay = false;
        foreach(GameObject obj in disableForYearlyUpdate)
        {
            obj.SetActive(false);
        }
    }

    public void StartNextYear()
    {
        gameObject.SetActive(false);
        // The beginning-of-day process runs before dayBeginEvent listeners are told that a new day
        // has started.
        controller.BeginningOfDayProcess();
        controller.time.dayBeginEvent.Invoke();
    }

    public void StartGame()
    {
        // Runs in this order: supplier contracts, DC openings, plant and DC expansions, production
        // lines, inventory policies, then the schedule. Each setup panel executes before its
        // main-game counterpart initializes.
        for (int i = 0; i < supplierUIs.Count; i++)
            supplierUIs[i].SetContract();

        for (int i = 0; i < openDCs.Count; i++)
            openDCs[i].ExecuteSetup();
        for (int i = 0; i < mainOpenDCs.Count; i++)
            mainOpenDCs[i].INitializeOnSetup();

        expandPlantRM.ExecuteSetup(plant.expandRMDates, 3);
        expandPlantFG.ExecuteSetup(plant.expandFGDates, 3);
        mainExpandPlantRM.InitializeOnSetup(false);
        mainExpandPlantFG.InitializeOnSetup(true);

        for (int i = 0; i < expandDCs.Count; i++)
            expandDCs[i].ExecuteSetup(expandDCs[i].dc.expandDCDates, 2);
        for (int i = 0; i < mainExpandDCs.Count; i++)
            mainExpandDCs[i].InitializeOnSetup(true);

        expandRetail.ExecuteSetup(plant.expandRetailProdDates, 3);
        expandScoop.ExecuteSetup(plant.expandScoopProdDates, 3);
        mainExpandRetail.InitializeOnSetup(true);
        mainExpandScoop.InitializeOnSetup(false);

        inventoryPolicyRM.ExecuteSetup();
        mainInventoryPolicyRM.InitializeOnSetup();

        for (int i = 0; i < inventoryPoliciesDC.Count; i++)
            inventoryPoliciesDC[i].ExecuteSetup();
        for (int i = 0; i < mainInventoryPoliciesDC.Count; i++)
            mainInventoryPoliciesDC[i].InitializeOnSetup();

        scheduleUI.ExecuteSetup();
        mainScheduleUI.InitializeSetup();

        foreach (GameObject obj in enableOnStart)
            obj.SetActive(true);
        // The wizard is hidden and the game objects are shown before controller.Setup begins play.
        gameObject.SetActive(false);
        controller.Setup();
    }
}
