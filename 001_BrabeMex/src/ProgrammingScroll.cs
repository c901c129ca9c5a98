/*
 * Holds a type string and raises OnScripted whenever StartScript is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProgrammingScroll : MonoBehaviour
{

    public string type;
    public UnityEvent OnScripted;

    public void StartScript() => OnScripted.Invoke();


}
