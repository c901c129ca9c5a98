/*
 * Adds nothing to LabComputerPage, so it keeps the base page's empty open methods and its request
 * to return to the desktop.
 */
using UnityEngine;

public class DesktopApp : LabComputerPage
{

}
