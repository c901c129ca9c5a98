/*
 * Keeps all of AgroAccident's placement, material and event behaviour without any change.
 */
using UnityEngine;

public class AgroCattleAccident : AgroAccident
{
}
