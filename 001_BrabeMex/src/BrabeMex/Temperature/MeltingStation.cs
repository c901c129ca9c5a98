/*
 * Heats or cools up to three capillary tubes seated in stacked place points, and shows the
 * station's temperature. A sibling NetworkedTempHandler supplies the temperature: it runs normally
 * while the station is powered, and while unpowered Update drifts it toward room temperature. Each
 * temperature change is shown in the unit of the handler's modulator and is passed to each seated
 * tube's Melt. A seated tube cannot break until it is removed, and then its earlier break impulse
 * is restored.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using BrabeMex.Breakables;
using BrabeMex.Experiments;
using BrabeMex.Misc.Tags;
using Tags = BrabeMex.Misc.Tags.Tags;

namespace BrabeMex.Temperature
{
    /// <summary>
    /// Handles heating and cooling objects when they are placed into the station.
    /// </summary>
    public class MeltingStation : MonoBehaviour, ITempReceiver
    {
	    [SerializeField] private TextMeshProUGUI tempText;
	    [SerializeField] private float roomTemperature;
	    private NetworkedTempHandler _tempHandler;
	    
	    private bool _powered;

	    private readonly Dictionary<BreakableItem, float> _originalBreakImpulses = new Dictionary<BreakableItem, float>();

	    private CapillaryTubes _slot1;
	    private CapillaryTubes _slot2;
	    private CapillaryTubes _slot3;

	    [SerializeField] private Autohand.PlacePoint p1;
	    [SerializeField] private Autohand.PlacePoint p2;
	    [SerializeField] private Autohand.PlacePoint p3;
	    
	    private void Start()
	    {
		    _tempHandler = GetComponent<NetworkedTempHandler>();
	    }

	    private void Update()
	    {
		    // TogglePowered disables the handler while unpowered, so overrideEnabled is needed for
		    // this call to apply. The multiplier of 5 makes the temperature drift toward room
		    // temperature five times faster than the handler's step.
		    if (!_powered)
		    {
		    	//If it's unpowered, assume it is a room temperature
				_tempHandler.ReceiveTemp(roomTemperature, false, true, 5f);
		    }
	    }
	    
	    public void TogglePowered()
	    {
		    _powered = !_powered;
		    _tempHandler.enabled = _powered;
	    }

	    public void ConnectTo(Autohand.PlacePoint p, Autohand.Grabbable g)
	    {
		    if (!g.TryGetComponent(out CapillaryTubes capillaryTube)) return;
		    if (capillaryTube.TryGetComponent(out BreakableItem breakableItem))
		    {
			    // Only the first impulse seen is stored, so reseating a tube before it leaves
			    // cannot overwrite the real value with Infinity.
			    if (!_originalBreakImpulses.ContainsKey(breakableItem))
				    _originalBreakImpulses[breakableItem] = breakableItem.breakImpulse;
			    breakableItem.breakImpulse = Mathf.Infinity;
		    }
		    // A tube fills the lowest empty slot.
		    if (!_slot1) _slot1 = capillaryTube;
		    else if (!_slot2) _slot2 = capillaryTube;
		    else if (!_slot3) _slot3 = capillaryTube;
		    g.GetComponent<Tags>().RemoveTag("capillary_tube");
		    SetEnabledAndGrabbable();
	    }

	    public void DisconnectFrom(Autohand.PlacePoint p, Autohand.Grabbable g)
	    {
		    if (!g.TryGetComponent(out CapillaryTubes capillaryTube)) return;
		    if (capillaryTube.TryGetComponent(out BreakableItem breakableItem))
		    {
			    if (_originalBreakImpulses.TryGetValue(breakableItem, out float originalImpulse))
			    {
				    breakableItem.breakImpulse = originalImpulse;
				    _originalBreakImpulses.Remove(breakableItem);
			    }
		    }
		    // Slots are cleared from the top down.
		    if (_slot3 == capillaryTube) _slot3 = null;
		    else if (_slot2 == capillaryTube) _slot2 = null;
		    else if (_slot1 == capillaryTube) _slot1 = null;
		    
		    g.GetComponent<Tags>().AddTag("capillary_tube");
			SetEnabledAndGrabbable();
	    }

	    private void SetEnabledAndGrabbable()
	    {
		    // Only the top of the stack stays usable. With slots 1 and 2 full, p1 is disabled
		    // while p2 and p3 are enabled, so the slot 1 tube cannot be grabbed until slot 2 is
		    // emptied.
		    p1.enabled = !_slot2;
		    p2.enabled = !_slot3 && _slot1;
		    p3.enabled = _slot2;
		    if (_slot1)
			    _slot1.GrabComponent.isGrabbable = p1.enabled;
		    if (_slot2)
			    _slot2.GrabComponent.isGrabbable = p2.enabled;
		    if (_slot3)
			    _slot3.GrabComponent.isGrabbable = p3.enabled;
	    }

	    public void OnTempChanged(float temperature)
	    {
		    float displayTemp = _tempHandler.ThermalModulator.GetUnit switch
		    {
				ThermalModulator.Units.FAHRENHEIT => ThermalModulator.ConvertToFahrenheit(temperature),
				ThermalModulator.Units.KELVIN => ThermalModulator.ConvertToKelvin(temperature),
				_ => temperature
		    };
			// The prefix is the first letter of the unit name, so 25 degrees Celsius shown in
			// Fahrenheit reads 77.0°F.
			char prefix = _tempHandler.ThermalModulator.GetUnit.ToString()[0];
			tempText.text = $"{displayTemp:F1}°{prefix}"; 
			
			// Tubes receive the Celsius value, not the displayed one, along with the handler's
			// step.
			if(_slot1) _slot1.Melt(temperature, _tempHandler.Step);
			if(_slot2) _slot2.Melt(temperature, _tempHandler.Step);
			if(_slot3) _slot3.Melt(temperature, _tempHandler.Step);
	    }
    }
}
