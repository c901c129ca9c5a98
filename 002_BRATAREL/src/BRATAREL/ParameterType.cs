/*
 * Five value kinds a parameter can take, from text to enum.
 */
using System;
using UnityEngine;

namespace BRATAREL
{ 
    public enum ParameterType 
    {
        String,
        Integer,
        Number,
        Boolean,
        Enum
    }
} 
