/*
 * Singleton that holds one AssetBundle reference for other code to set and read.
 */
using UnityEngine;


public class StoreCurrentBundle : Singleton<StoreCurrentBundle>
{
    public AssetBundle CurrentBundle;
}
