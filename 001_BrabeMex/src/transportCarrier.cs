/*
 * Component holding a private type string and a day count.
 */
using UnityEngine;

public class transportCarrier : MonoBehaviour
{
    string type;
    int days;
}
