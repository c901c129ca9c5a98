using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Global Registry for TaskData. 
/// All task data scriptable objects must be referenced here in a specific order
/// for tracking and logging purposes. Never change the order of data here. 
/// </summary>
public class TaskDataRegistry : ScriptableObject, IDictionary<string, TaskData>
{
    [SerializeField]
    private List<TaskData> datas = new List<TaskData>();

    [SerializeField]
	private List<string> IDs = new List<string>();

    public TaskData this[string key]
    {
        get
        {
            int index = this.IDs.IndexOf(key);
            if (index >= 0)
            {
                return this.datas[index];
            }
            return null;
        }
        set
        {
            int index = this.IDs.IndexOf(key);
            if (index == -1)
            {
                _Add(key, value);
            }
            else if (value == null)
            {
                _RemoveAt(index);
            }
            else if (value != this.datas[index])
            {
                _Replace(index, value);
            }
        }
    }

    #region IDictionary
    public bool IsFixedSize => false;
    public bool IsReadOnly => false;

    public ICollection<string> Keys => IDs;

    public ICollection<TaskData> Values => datas;

    public int Count => IDs.Count;

    public bool IsSynchronized => false;

    public object SyncRoot => null;

    public void Add(string key, TaskData value)
    {
        int index = this.IDs.IndexOf(key);
        if (index >= 0)
        {
            return;
        }

        _Add(key, value);
    }

    public void Add(KeyValuePair<string, TaskData> keyValuePair)
    {
        int index = this.IDs.IndexOf(keyValuePair.Key);
        if (index >= 0)
        {
            return;
        }

        _Add(keyValuePair.Key, keyValuePair.Value);
    }

    private void _Add(string key, TaskData value)
    {
        this.IDs.Add(key);
        datas.Add(value);
    }

    private void _Replace(int index, TaskData value)
    {
        this.datas[index] = value;
    }

    public void Clear()
    {
        for (int i = this.Count - 1; i >= 0; i--)
        {
            _RemoveAt(i);
        }
    }

    public bool ContainsKey(string ID)
    {
        return this.IDs.Contains(ID);
    }

    public bool Contains(KeyValuePair<string, TaskData> keyValuePair)
    {
        return this.IDs.Contains(keyValuePair.Key);
    }

    public void CopyTo(KeyValuePair<string, TaskData>[] keyValuePairs, int n)
    {
        
    }

    public bool Remove(string key)
    {
        int index = IDs.IndexOf(key);
        if (index >= 0)
        {
            _RemoveAt(index);
            return true;
        }

        return false;
    }

    public bool Remove(KeyValuePair<string, TaskData> keyValuePair)
    {
        int index = this.IDs.IndexOf(keyValuePair.Key);
        if (index >= 0)
        {
            _RemoveAt(index);
            return true;
        }

        return false;
    }
    
    private void _RemoveAt(int index)
    {
        this.IDs.RemoveAt(index);
        datas.RemoveAt(index);
    }

    public bool TryGetValue(string key, out TaskData data)
    {
        int index = this.IDs.IndexOf(key);
        if (index < 0)
        {
            data = null;

            this.SetDirty(this);
            return false;
        }
        data = datas[index];

        this.SetDirty(this);
        return true;
    }

    public IEnumerator<KeyValuePair<string, TaskData>> GetEnumerator()
    {
        return this.IDs.Zip(this.datas, (id, data) => new KeyValuePair<string, TaskData>(id, data))
            .GetEnumerator();

    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.IDs.Zip(this.datas, (id, data) => new KeyValuePair<string, TaskData>(id, data))
            .GetEnumerator();
    }

    void SetDirty(UnityEngine.Object obj)
    {
#if UNITY_EDITOR
        UnityEditor.EditorUtility.SetDirty(obj);
#endif
    }
    #endregion
}
