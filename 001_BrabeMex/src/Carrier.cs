/*
 * Stores six fixed carrier rate tables, Alpha to Omega, as public fields on a Unity component,
 * along with two mode flags, Air and Ocean. Each table is a string-keyed dictionary with the same
 * seven keys: rate, breakpoint weight, discounted rate, minimum shipment weight, packing cost,
 * service days and damage percent.
 */
using System.Collections.Generic;
using UnityEngine;


public class Carrier : MonoBehaviour
{
    public bool Air = false;   //for air
    public bool Ocean = false; //for ocean

    /// <summary>
    /// Unity does not serialize Dictionary fields, so these values cannot be edited in the
    /// Inspector and must be changed here. Lookups must match each key exactly, including its unit
    /// suffix and the spelling "Shippment". Indexing with a missing key throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<string, double> Alpha = new Dictionary<string, double>()
    {
        {"Rate ($/kg)", 1.5},
        {"Breakpoint (kg)", 1000},
        {"Discounted Rate ($/kg)", 1.25},
        {"Minimum per Shippment (kg)", 500},
        {"Packing Cost ($/kg)", 0.75},
        {"Service Time (Days)", 10},
        {"DMG (%)", 1},
    };

    public Dictionary<string, double> Beta = new Dictionary<string, double>()
    {
        {"Rate ($/kg)", 2},
        {"Breakpoint (kg)", 1500},
        {"Discounted Rate ($/kg)", 1.8},
        {"Minimum per Shippment (kg)", 100},
        {"Packing Cost ($/kg)", 0.8},
        {"Service Time (Days)", 7},
        {"DMG (%)", 2},
    };

    public Dictionary<string, double> Gamma = new Dictionary<string, double>()
    {
        {"Rate ($/kg)", 1.8},
        {"Breakpoint (kg)", 2000},
        {"Discounted Rate ($/kg)", 1.75},
        {"Minimum per Shippment (kg)", 1000},
        {"Packing Cost ($/kg)", 0.65},
        {"Service Time (Days)", 7},
        {"DMG (%)", 1},
    };

    /// <summary>
    /// Delta has the largest breakpoint (40000 kg) and a 5000 kg minimum, with an 18-day service
    /// time and 7% damage.
    /// </summary>
    public Dictionary<string, double> Delta = new Dictionary<string, double>()
    {
        {"Rate ($/kg)", 0.75},
        {"Breakpoint (kg)", 40000},
        {"Discounted Rate ($/kg)", 0.5},
        {"Minimum per Shippment (kg)", 5000},
        {"Packing Cost ($/kg)", 0.25},
        {"Service Time (Days)", 18},
        {"DMG (%)", 7},
    };

    public Dictionary<string, double> Neptune = new Dictionary<string, double>()
    {
        {"Rate ($/kg)", 0.8},
        {"Breakpoint (kg)", 20000},
        {"Discounted Rate ($/kg)", 0.6},
        {"Minimum per Shippment (kg)", 5000},
        {"Packing Cost ($/kg)", 0.25},
        {"Service Time (Days)", 20},
        {"DMG (%)", 5},
    };

    /// <summary>
    /// Omega pairs the lowest discounted rate (0.45) and packing cost (0.1) with the longest
    /// service time (25 days) and the highest damage (15%).
    /// </summary>
    public Dictionary<string, double> Omega = new Dictionary<string, double>()
    {
        {"Rate ($/kg)", 0.75},
        {"Breakpoint (kg)", 10000},
        {"Discounted Rate ($/kg)", 0.45},
        {"Minimum per Shippment (kg)", 1000},
        {"Packing Cost ($/kg)", 0.1},
        {"Service Time (Days)", 25},
        {"DMG (%)", 15},
    };
}
