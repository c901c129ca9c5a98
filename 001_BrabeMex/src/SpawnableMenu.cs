/*
 * Overrides the spawnables-loaded callback with an empty body, so the menu takes no action when
 * spawnables finish loading.
 */
using BNG;
using CreatorSpace;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VXR;
using EasyButtons;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using BrabeMex.Features;
using BrabeMex.Startup;

public class SpawnableMenu : VXRLCallbacks
{
    public override void OnSpawnablesLoaded()
    {
    }
}
