// Stands in for Xamarin.Forms: Forms.Init and DependencyService resolving [assembly: Dependency(typeof(X))].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static readonly List<Assembly> Assemblies = new List<Assembly>();

        public static void Init(object context, object bundle)
        {
            var assemblies = new[] { Assembly.GetCallingAssembly(), Assembly.GetEntryAssembly(), context?.GetType().Assembly };
            lock (Assemblies)
            {
                foreach (var assembly in assemblies.Where(a => a != null && !Assemblies.Contains(a)))
                {
                    Assemblies.Add(assembly);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public Type Implementor { get; }

        public DependencyAttribute(Type implementor)
        {
            Implementor = implementor;
        }
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        /// <summary>
        /// The one shared instance of the registered type implementing T, or null when none is registered
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (Forms.Assemblies)
            {
                // Only assembly-level Dependency attributes from assemblies added by Init are
                // searched, and the first assignable one wins. Xamarin.Forms also offers
                // DependencyService.Register, which this stub lacks.
                var implementor = Forms.Assemblies
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                    .Select(d => d.Implementor)
                    .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (implementor == null)
                {
                    return null;
                }
                if (!Instances.TryGetValue(implementor, out var instance))
                {
                    instance = Activator.CreateInstance(implementor, true);
                    Instances[implementor] = instance;
                }
                return (T)instance;
            }
        }
    }
}
