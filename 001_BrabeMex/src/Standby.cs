/*
 * Declares a TaskComponent subclass that adds no members of its own.
 */
using UnityEngine;

public class Standby : TaskComponent
{


}
