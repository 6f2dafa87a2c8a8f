/*
 * Attaches a required SecuredTask to any target, possibly several times; derived members do not
 * inherit it.
 */
using System;
using System.Linq;

namespace Privobex.Security
{
	[CLSCompliant(false)]
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class SecuredTaskRequiredAttribute : Attribute
    {
		public SecuredTaskRequiredAttribute(SecuredTask task)
		{
			// Rejecting null here keeps SecuredTaskRequired non-null.
			if (task == null) throw new ArgumentNullException("task");
			this.SecuredTaskRequired = task;
		}

		public SecuredTask SecuredTaskRequired { get; private set; }
    }
}
