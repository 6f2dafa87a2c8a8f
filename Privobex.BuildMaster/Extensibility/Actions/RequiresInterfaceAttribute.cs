using System;

namespace Privobex.BuildMaster.Extensibility.Actions
{
    /// <summary>
    /// Declares an interface that the agent must implement for the action to run on it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequiresInterfaceAttribute : Attribute
    {
        /// <summary>
        /// Apply once per required interface; derived action classes inherit it. The type is stored
        /// unchecked.
        /// </summary>
        public RequiresInterfaceAttribute(Type requiredInterface)
        {
            this.RequiredInterface = requiredInterface;
        }

        public Type RequiredInterface { get; private set; }
    }
}
