/*
 * Switches the scene to a zero-based lesson index. It records the one-based lesson number and
 * hides every lesson object, office barrier and lesson three extra. It then shows the chosen
 * lesson object and sets up the AGV and box spawner for that lesson. Finally it teleports the
 * player to the lesson's transform with the AutohandTeleporter on this GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using RTLTMPro;

public class MainMenu : MonoBehaviour
{
    [Header("Teleporting")]
    [SerializeField]
    private List<Transform> lessonTransformList = new List<Transform>();

    [Header("Objects")]
    [SerializeField]
    private List<GameObject> lessonObjectList = new List<GameObject>();

    [SerializeField] private List<GameObject> lessonThreeExtras;
    [SerializeField] private GameObject[] officeBarriers; 

    [SerializeField] private AGVAI agv;
    [SerializeField] private BoxSpawner boxSpawner;


    private void LessonSelect(int lesson)
    { 
        // The stored number is one-based: index 2 becomes 3.
        RoboticsLessonManager.Instance.currentLessonNum = lesson + 1;
        foreach (GameObject lessonObject in lessonObjectList)
        {
            lessonObject.SetActive(false);
        }

        // Barriers are hidden for every lesson and never shown again here.
        foreach (GameObject officeBarrier in officeBarriers)
        {
            officeBarrier.SetActive(false);
        }

        foreach (GameObject extra in lessonThreeExtras)
        {
            extra.SetActive(false);
        }

        // lessonObjectList and lessonTransformList must share the same order, and lesson must be a
        // valid index in both.
        lessonObjectList[lesson].SetActive(true);

        // Index 2 is lesson three. It shows the extras, sets the AGV to Broken and disables the
        // box spawner.
        if (lesson == 2)
        {
            foreach (GameObject extra in lessonThreeExtras)
            {
                extra.SetActive(true);
            }

            // In every branch, any pallet the AGV holds is hidden and cleared before its state
            // changes.
            if (agv && agv.newPalet != null)
            {
                agv.newPalet.gameObject.SetActive(false);
                agv.newPalet = null;
            }

            if (agv)
            {
                agv.currentState = AGVAI.AGVState.Broken;
            }

            if (boxSpawner)
            {
                boxSpawner.enabled = false;
            }

        } else if (lesson == 0) {

            // Lesson one also leaves the AGV Broken, but keeps the box spawner running.
            if (agv && agv.newPalet != null)
            {
                agv.newPalet.gameObject.SetActive(false);
                agv.newPalet = null;
            }

            if (agv)
            {
                agv.currentState = AGVAI.AGVState.Broken;
            }

            if (boxSpawner)
            {
                boxSpawner.enabled = true;
            }
        }
        else
        {
            // All other lessons set the AGV to Idle with the spawner running.
            if (agv && agv.newPalet != null)
            {
                agv.newPalet.gameObject.SetActive(false);
                agv.newPalet = null;
            }

            if (agv)
            {
                agv.currentState = AGVAI.AGVState.Idle;
            }

            if (boxSpawner)
            {
                boxSpawner.enabled = true;
            }
        }
        GetComponent<AutohandTeleporter>().TeleportPlayer(lessonTransformList[lesson]);
    }
}
