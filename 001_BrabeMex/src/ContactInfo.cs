/*
 * Plain struct that holds a contact's name, gender and id strings.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using UMA;
using Object = UnityEngine.Object;
using TMPro;

public struct ContactInfo
{
    public string Name;
    public string Gender;
    public string id;
}
