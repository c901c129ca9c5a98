using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// Space Utilization Container
/// DC Toggles: Mingo, Mason, Marion, Marshall, Morgan
public class SpaceUtilizationKPIDataHandler : AbstractKPIDataHandler<SpaceUtilizationKPI>
{
  /// <summary>
  /// Selects which space KPI event this panel listens to and which utilization value it reports.
  /// </summary>
  [SerializeField] private PlantType type;
  [Tooltip("0 = Day, 1 = Week, 2 = Month, 3 = Quarter, 4 = Year")]
  [SerializeField] private TimePeriod timePeriod;

  /// <summary>
  /// Receives the utilization value for the selected plant type each time UpdateUI runs.
  /// </summary>
  public UnityEvent<float> UtilizationAmount;

  [ShowIf("type", PlantType.DC)] public List<Toggle> dcToggles;
  [SerializeField] private List<Toggle> allToggles;
  private DistributionCenter[] allDCs;

  Dictionary<PlantType, UnityEvent> plantUpdateEventMap;

  // Start is called before the first frame update
  void Start()
  {
    allDCs = FindObjectsByType(typeof(DistributionCenter), FindObjectsSortMode.None) as DistributionCenter[];
    // Gathers every Toggle under this object, overwriting whatever the inspector assigned.
    allToggles = GetComponentsInChildren<Toggle>().ToList();

    // Only add toggles to dc kpis
    if(type == PlantType.DC)
    {
      // dcToggles needs at least as many entries as there are DCs in the scene, or this throws.
      for(int i = 0; i < allDCs.Length; i++)
      {
        // Setup toggles
        dcToggles[i].onValueChanged.AddListener(delegate (bool isOn) { UserUpdate(); });
        dcToggles[i].GetComponentInChildren<TextMeshProUGUI>().text = allDCs[i].gameObject.name;
      }
    }
  }

  void OnEnable()
  {
    switch (type)
    {
      case PlantType.DC: kpi.updateDCSpace.AddListener(UpdateUI); break;
      case PlantType.FG: kpi.updatePlantFG.AddListener(UpdateUI); break;
      case PlantType.RM: kpi.updatePlantRM.AddListener(UpdateUI); break;
    }
    // Pushes the current value straight away instead of waiting for the next KPI event.
    UpdateUI();
  }

  void OnDisable()
  {
    switch (type)
    {
      case PlantType.DC: kpi.updateDCSpace.RemoveListener(UpdateUI); break;
      case PlantType.FG: kpi.updatePlantFG.RemoveListener(UpdateUI); break;
      case PlantType.RM: kpi.updatePlantRM.RemoveListener(UpdateUI); break;
    }
  }

  void InitializeDictionaries()
  {
    plantUpdateEventMap = new Dictionary<PlantType, UnityEvent>
    {
      { PlantType.DC, kpi.updateDCSpace },
      { PlantType.FG, kpi.updatePlantFG },
      { PlantType.RM, kpi.updatePlantRM }
    };
  }

  protected override void UpdateUI()
  {
    switch (type)
    {
      case PlantType.DC: UtilizationAmount.Invoke(GetDCSpaceUtilization()); break;
      case PlantType.FG: UtilizationAmount.Invoke(GetFGSpaceUtilization()); break;
      case PlantType.RM: UtilizationAmount.Invoke(GetRMSpaceUtilization()); break;
    }

    if (type == PlantType.DC)
    {
      UpdateDCToggles();
    }
  }

  public void UpdateKPITimePeriod(int periodByValue)
  {
    // No offset here; the value matches the tooltip order, 0 = Day through 4 = Year.
    timePeriod = (TimePeriod)periodByValue;

    switch (type)
    {
      case PlantType.DC: kpi.dcSpacePeriod = timePeriod; break;
      case PlantType.FG: kpi.plantFGPeriod = timePeriod; break;
      case PlantType.RM: kpi.plantRMPeriod = timePeriod; break;
    }

    // When the kpi is updated, it calls its update event, so the display is updated
    // via the event rather than by calling UpdateUI here
    kpi.UpdateStats();
  }

  /// <summary>
  /// Reflects the same visibility of toggles in the UI to which DCs can be utilized in calculation
  /// </summary>
  private void UpdateDCToggles()
  {
    if (dcToggles.Count == 0) return;

    foreach (Toggle t in dcToggles)
    {
      t.interactable = false;
    }
    for (int i = 0; i < kpi.aggregatedDCs.Count; i++)
    {
      if (i < dcToggles.Count)
      {
        // A toggle can only be used while the DC at the same index is open; DCs beyond the toggle
        // count are logged as errors.
        dcToggles[i].interactable = kpi.aggregatedDCs[i].open;
      }
      else
      {
        Debug.LogError("There are more DC's than there are options to choose from.");
      }
    }
  }
  /// <summary>
  /// Indicates that a DC should be considered in the aggregate space value
  /// <para>Only used for DC Space KPI</para>
  /// </summary>
  /// <param name="index">DC to include</param>
  public void SetToggleTrue(int index)
  {
    // Indexes into kpi.allDCs, which is a different array from this handler's allDCs, so toggle
    // order and index must follow the KPI's array.
    if (kpi.aggregatedDCs.Contains(kpi.allDCs[index])) return;
    kpi.aggregatedDCs.Add(kpi.allDCs[index]);
    kpi.UpdateStats();
  }

  /// <summary>
  /// Indicates that a DC should not be considered in the aggregate space value
  /// <para>Does nothing if DC already removed</para>
  /// <para>Only used for DC Space KPI</para>
  /// </summary>
  /// <param name="index">DC to exclude</param>
  public void SetToggleFalse(int index)
  {
    if (!kpi.aggregatedDCs.Contains(kpi.allDCs[index])) return;
    kpi.aggregatedDCs.Remove(kpi.allDCs[index]);
    kpi.UpdateStats();
  }

  private float GetDCSpaceUtilization()
  {
    return kpi.dcSpaceUtilization;
  }

  private float GetFGSpaceUtilization()
  {
    return kpi.plantFGUtilization;
  }

  private float GetRMSpaceUtilization()
  {
    return kpi.plantRMUtilization;
  }

  /// <summary>
  /// Call when a user input or UI action modifies the current KPI values
  /// </summary>
  public void UserUpdate()
  {
    // Update
    switch (type)
    {
      // Recomputes only the utilization for this panel's plant type, then refreshes everything
      // through UpdateStats.
      case PlantType.DC: kpi.UpdateDCSpaceUtilization(); break;
      case PlantType.FG: kpi.UpdateFGPlantUtilization(); break;
      case PlantType.RM: kpi.UpdateRMPlantUtilization(); break;
    }

    kpi.UpdateStats();
  }
}
