/*
 * Plain data struct that holds an avatar's variant, voice number, personality and name.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using UMA;
using Object = UnityEngine.Object;
using TMPro;



public struct AvatarObject 
{
    public string variant;
    public int voice;
    public string personality;
    public string name;


}
