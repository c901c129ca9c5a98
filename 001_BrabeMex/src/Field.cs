/*
 * Serializable typed value wrappers. Field<T> stores one value and reports typeof(T) as its Type.
 * Two fields are equal when the other is a Field<T> (including subclasses such as StringField) and
 * value.Equals holds. Attribute is a flags set, so members combine, for example Description |
 * Answers is 9.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class Field : IEquatable<Field>
{
    [Flags]
    public enum Attribute
    {
        None = 0,
        Description = 1 << 0,
        Explanation = 1 << 1,
        References = 1 << 2,
        Answers = 1 << 3
    };

    public abstract bool Equals(Field field);
    public virtual Type Type => null;
}

[Serializable]
public class Field<T> : Field
{
    [SerializeField]
    public T value;

    public override Type Type => typeof(T);

    public override bool Equals(Field other)
    {
        return other is Field<T> field && field.value.Equals(value);
    }
}

public class ReferenceField : Field<List<Sprite>>
{

}

public class StringField : Field<string>
{

}

public class DialogueField : Field<Dialogue>
{

}

[Serializable]
public class Dialogue
{
    [SerializeField]
    public string text;

    [SerializeField]
    public AudioClip clip;
}
