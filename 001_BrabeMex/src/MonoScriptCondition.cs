/*
 * Abstract base whose subclasses implement Check and can use the sibling MonoFlag fetched in
 * Awake.
 */
using UnityEngine;

[RequireComponent(typeof(MonoFlag))]
public abstract class MonoScriptCondition : MonoBehaviour
{
    [HideInInspector]
    protected MonoFlag flag;

    public abstract void Check();

    private void Awake()
    {
        flag = GetComponent<MonoFlag>();
    }
}
