/*
 * Returns a name and also hands back a UnityEvent through an out parameter.
 */
using UnityEngine.Events;

public interface IRpgStateProvider 
{
    string GetRpgName(out UnityEvent onInvoke);
}
