/*
 * Reuses ForensicsHotPlate's behaviour unchanged under its own component type.
 */
using UnityEngine;

public class IodineHotPlate : ForensicsHotPlate
{
}
