using System;
using System.Configuration;
using System.Linq;

namespace Privobex.Factories
{
    /// <summary>
    /// Base class of a type whose implementation is chosen once per application: the type named
    /// for <typeparamref name="T"/> in the application's appSettings (keyed by the full name of
    /// <typeparamref name="T"/>), else the concrete subclass of <typeparamref name="T"/> in its own assembly.
    /// </summary>
    public abstract class AbstractFactoryBase<T> where T : AbstractFactoryBase<T>
    {
        /// <summary>
        /// Lazy's default mode runs CreateInstance at most once per closed T, even across threads.
        /// An exception it throws is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<T> instance = new Lazy<T>(CreateInstance);

        /// <summary>
        /// Gets the current implementation of <typeparamref name="T"/>.
        /// </summary>
        protected static T FactoryInstance
        {
            get { return instance.Value; }
        }

        private static T CreateInstance()
        {
            string configuredTypeName = ConfigurationManager.AppSettings[typeof(T).FullName];

            // A configured name must resolve, or GetType throws. Without one, the first
            // non-abstract subclass in T's assembly is used, and GetTypes gives no set order when
            // there are several.
            Type implementationType = !string.IsNullOrEmpty(configuredTypeName)
                ? Type.GetType(configuredTypeName, true)
                : typeof(T).Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(T)) && !t.IsAbstract);

            if (implementationType == null)
                throw new InvalidOperationException("No implementation of " + typeof(T).FullName + " was found.");

            // Passing true lets an implementation have a non-public parameterless constructor.
            return (T)Activator.CreateInstance(implementationType, true);
        }
    }
}
