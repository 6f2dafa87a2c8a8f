using System;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// Marks a property of an action as persistent: it is saved with the action, and variables are replaced in it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PersistentAttribute : Attribute
    {
    }
}
