/*
 * Inspector-editable international transport option: quality, speedy chance and time range, daily
 * and discounted costs, and container costs.
 */
using UnityEngine;

[System.Serializable]
public class InternationalTransportData
{
    public TransportType type;
    public int quality;
    public float speed; //probabilityOfBeingSpeedy
    public int minTime; //minAmountOfTimeSpeedy
    public int maxTime; //maxAmountOfTimeSpeedy
    public float cost; //costPerDayPer
    public float discCost;
    public int feuCost;
    public int teuCost;
}
