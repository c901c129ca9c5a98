/*
 * Marker attribute with no members, allowed only on fields.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ActivityLogged : Attribute
{
}
