using System;

namespace RalnoRa.GC.Factories
{
    /// <summary>Marks a view factory whose views the navigation bar opens.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GenerateNavBarFactoryAttribute : Attribute
    {
    }

    /// <summary>Marks a view factory whose views a context menu opens.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GenerateContextMenuFactoryAttribute : Attribute
    {
    }
}
