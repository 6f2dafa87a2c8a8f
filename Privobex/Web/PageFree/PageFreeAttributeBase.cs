using System;

namespace Privobex.Web.PageFree
{
    /// <summary>
    /// Do not use; will be expanded for Phase Two.
    /// </summary>
    public abstract class PageFreeAttributeBase
        : Attribute
    {
        /// <summary>
        /// The internal constructor prevents derivation outside this assembly.
        /// </summary>
        internal PageFreeAttributeBase() { }
    }
}
