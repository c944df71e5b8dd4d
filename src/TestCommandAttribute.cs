/*
 * Marker attribute with no members, usable only on classes.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class TestCommandAttribute: Attribute
{
}
