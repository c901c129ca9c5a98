/*
 * Coordinates a breadboard puzzle. Wires register and unregister here, and UpdateAll refreshes
 * rails, row source flags, wires, rows and devices in that order. When every device can be
 * powered, all devices are activated, isComplete is set, onComplete fires and the matching lesson
 * check runs on RoboticsLessonManager. ResetBreadboard replaces the whole puzzle with a fresh copy
 * and moves the lesson registration to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Breadboard : MonoBehaviour
{
    public List<Wire> connectedWires = new List<Wire>();
    [SerializeField] private GameObject puzzlePrefabCopy;
    [SerializeField] private BreadboardRow[] rows;
    [SerializeField] private BreadboardRail[] rails;
    [SerializeField] private BreadboardDevice[] devices;

    public BreadboardLesson breadboardLesson;
    /// <summary>
    /// Set when all devices power up and not cleared in this class; AGVAI reads it to leave the
    /// Broken state.
    /// </summary>
    public bool isComplete;
    
    public bool areRowSlotsActive { get; private set; }

    public delegate void OnCompleteDelegate();
    public OnCompleteDelegate onComplete;
    //        Public functions
    public void AddWireToBoard(Wire wire)
    {
        connectedWires.Add(wire);
    }

    public void RemoveWireFromBoard(Wire wire)
    {
        connectedWires.Remove(wire);
    }

    public void UpdateAllRows()
    {
        foreach (BreadboardRow row in rows)
        {
            row.UpdateRowVoltageAndGrounding();
        }
    }

    public void UpdateRowSourceStatus()
    {
         foreach (BreadboardRow row in rows)
        {
            row.CheckRailSourceStatus();
        }
    }

    public void UpdateAllRails()
    {
        foreach (BreadboardRail rail in rails)
        {
            rail.UpdateRailVoltageAndGrounding();
        }
    }

    public void UpdateAllWires()
    {
        foreach (Wire wire in connectedWires)
        {
            wire.UpdateWireVoltageAndGrounding();
        }
    }

    public void UpdateAllDevices()
    {
        int counter = 0;
        // Each device first refreshes its inputs from its rows. A device that cannot power and was
        // active is deactivated at once, while activation waits until all devices qualify. With no
        // devices, counter and length are both 0, so the full power-up still runs.
        foreach (BreadboardDevice device in devices)
        {
            device.UpdateIOVoltageAndGrounding();
            if(device.CheckCanPower())
            {            
                counter++;
            }
            else if(device.isActivated)
            {
                device.onDeactivate.Invoke();
                device.isActivated = false;
            }
        }

        if(counter == devices.Length)
        {
            PowerAllDevices();
        }
    }

    private void PowerAllDevices()
    {
         foreach (BreadboardDevice device in devices)
        {
            device.isActivated = true;
            device.onActivate.Invoke();
        }
         isComplete = true;                
         onComplete?.Invoke(); 
         if(breadboardLesson == BreadboardLesson.LessonTwo)
         {
            RoboticsLessonManager.Instance.CheckLessonTwoComplete();
         }
         else if(breadboardLesson == BreadboardLesson.LessonThree)
            RoboticsLessonManager.Instance.CheckLessonThreeComplete();
         else if(breadboardLesson == BreadboardLesson.LessonFour)
            RoboticsLessonManager.Instance.CheckLessonFourComplete();
    }

    public void UpdateAll()
    {
        // CheckRailSourceStatus reads rail voltage and ground, so rails refresh first; devices
        // read row values, so they run last.
        UpdateAllRails();
        UpdateRowSourceStatus();
        UpdateAllWires();
        UpdateAllRows();
        UpdateAllDevices();
    }

    public void ResetBreadboard()
    {
        if(breadboardLesson == BreadboardLesson.LessonTwo)
            RoboticsLessonManager.Instance.lessonTwoBreadboards.Remove(this);
        else if(breadboardLesson == BreadboardLesson.LessonThree)
            RoboticsLessonManager.Instance.lessonThreeBreadboards.Remove(this);
        else if(breadboardLesson == BreadboardLesson.LessonFour)
            RoboticsLessonManager.Instance.lessonFourBreadboards.Remove(this);
            

        // Two copies of the template are made. This first one stays at the template's pose and
        // becomes the new board's template for its own later reset. The second, placed at this
        // puzzle's parent position, is the live replacement.
        GameObject newCopy = Instantiate(puzzlePrefabCopy, puzzlePrefabCopy.transform.position, puzzlePrefabCopy.transform.rotation);
       
        GameObject newBreadBoardObj = Instantiate(puzzlePrefabCopy, transform.parent.transform.position, puzzlePrefabCopy.transform.rotation);
        // Only the replacement is activated explicitly; the template copy keeps whatever active
        // state the template had.
        newBreadBoardObj.SetActive(true);
        // The replacement's Breadboard component is expected on its first child.
        Breadboard breadboard = newBreadBoardObj.transform.GetChild(0).GetComponent<Breadboard>();
        breadboard.puzzlePrefabCopy = newCopy;
        if(breadboardLesson == BreadboardLesson.LessonTwo)
            RoboticsLessonManager.Instance.lessonTwoBreadboards.Add(breadboard);
        else if(breadboardLesson == BreadboardLesson.LessonThree)
            RoboticsLessonManager.Instance.lessonThreeBreadboards.Add(breadboard);
        else if(breadboardLesson == BreadboardLesson.LessonFour)
            RoboticsLessonManager.Instance.lessonFourBreadboards.Add(breadboard);
        // Destroying the parent removes this board together with the rest of the old puzzle.
        Destroy(transform.parent.gameObject);
    }

}
