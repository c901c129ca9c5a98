/*
 * Stores a single Text string on its GameObject; it has no behaviour.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour
{

    public string Text;

}
