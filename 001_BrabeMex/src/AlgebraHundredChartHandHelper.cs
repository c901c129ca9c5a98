/*
 * Marks a hand position for AlgebraHundredChart and keeps its Autohand.Hand reference.
 */
using UnityEngine;


public class AlgebraHundredChartHandHelper : MonoBehaviour
{
    public Autohand.Hand autohand;

}
