/*
 * Lets UnityEngine.JsonUtility read and write arrays by wrapping them in an object with one Items
 * field. JSON passed to FromJson must have the form {"Items":[...]}, and ToJson produces that same
 * shape.
 */
using System;
using UnityEngine;

public static class JsonHelper
{
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = UnityEngine.JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return UnityEngine.JsonUtility.ToJson(wrapper);
    }

    public static string ToJson<T>(T[] array, bool prettyPrint)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return UnityEngine.JsonUtility.ToJson(wrapper, prettyPrint);
    }

    [Serializable]
    private class Wrapper<T>
    {
        /// <summary>
        /// The field name is the JSON key, so renaming it changes the format that is read and
        /// written.
        /// </summary>
        public T[] Items;
    }
}
