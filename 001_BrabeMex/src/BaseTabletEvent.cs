using System;
using UnityEngine;

// Base class for all tablet events
public abstract class BaseTabletEvent : ScriptableObject 
{
    // Serialize the event data into an array of objects
    public abstract object[] SerializeData();

    // Deserialize the event data from an array of objects
    public abstract void DeserializeData(object[] data);

    // Returns the assembly-qualified name of the type to use as an identifier during serialization/deserialization
    public virtual string GetTypeName()
    {
        return this.GetType().AssemblyQualifiedName;
    }

    // Deserialize an event from its type name and serialized data
    public static BaseTabletEvent Deserialize(string typeName, object[] data)
    {
        // A type name only resolves if the same assembly-qualified name exists on the receiving
        // build.
        Type type = Type.GetType(typeName);
        if (type == null || !typeof(BaseTabletEvent).IsAssignableFrom(type))
        {
            throw new Exception("Invalid type for event: " + typeName);
        }

        // Create a new instance of the event and deserialize its data
        BaseTabletEvent newEvent = (BaseTabletEvent)CreateInstance(type);
        newEvent.DeserializeData(data);
        return newEvent;
    }

    

}
