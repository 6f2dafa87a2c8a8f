using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Provides a definition of types that may be mapped to form or query string
    /// elements on a web form.
    /// </summary>
    /// <remarks>
    /// In order to use strongly typed access to a Form or QueryString, you must create
    /// a class that derives from IHttpArgumentProvider.  Then, imeediately within the 
    /// class body (prior to the first child class), create all sub types of HttpArgument that
    /// you wish to use in that web application tier, layer or project.
    /// </remarks>
    public interface IHttpArgumentProvider
    {
        /// <summary>
        /// IHttpArgument implementations should provide all of their argument
        /// types within the context of the derived IHttpArgumentProvider that will
        /// manage them, and return the Types from the derived provider class.
        /// </summary>
        /// <example>
        /// <code>
        /// public sealed class MyArgumentProvider : IHttpArgumentProvider
        /// { 
        ///     public sealed class MyFirstArgument : QueryStringArgument&lt;int> { }
        ///     public sealed class MyOptionalValue : FormArgument&lt;bool> { }
        /// 
        ///     public IEnumerable&lt;Type> GetArgumentTypes()
        ///     {
        ///         Type[] GoodArgumentTypes = new Type[] { typeof(MyFirstArgument), typeof(MyOptionalValue) };
        ///         
        ///         return GoodArgumentTypes;
        ///     }
        /// } 
        /// </code>
        /// </example>
        IEnumerable<Type> GetArgumentTypes();
    }
}
