/*
 * ScriptableObject asset that holds a reference to one TaskData.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Task Object", menuName = "ScriptableObjects/Task Object", order = 100)]
public class TaskObject : ScriptableObject
{
    public TaskData data;
}
