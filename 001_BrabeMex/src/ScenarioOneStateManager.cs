using UnityEngine;
using TMPro;

/// <summary>
/// Both lifecycle methods are empty, so this component has no effect.
/// </summary>
public class ScenarioOneStateManager : MonoBehaviour
{
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
  }
}
