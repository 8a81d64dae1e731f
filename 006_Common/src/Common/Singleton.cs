using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// The manager registry. Each manager is installed through its factory under the type its users ask for,
    /// and created once: after the managers it depends on, when it is installed or on its first use,
    /// as its factory's <see cref="ManagerInitializationMode"/> says.
    /// </summary>
    public static class Singleton
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<Type, IManagerFactory> factories = new Dictionary<Type, IManagerFactory>();
        private static readonly Dictionary<Type, Lazy<Task<object>>> instances = new Dictionary<Type, Lazy<Task<object>>>();

        private static readonly ManagerInitializationMode[] onFirstUse =
        {
            ManagerInitializationMode.Lazy, ManagerInitializationMode.Singleton
        };

        public static IEnumerable<Type> ManagerTypesInstalled
        {
            get
            {
                lock (sync)
                {
                    return factories.Keys.ToList();
                }
            }
        }

        public static void Set<T>(IManagerFactory factory)
        {
            lock (sync)
            {
                factories[typeof(T)] = factory;
                instances.Remove(typeof(T));
            }

            if (!onFirstUse.Contains(factory.InitializationMode))
            {
                Get(typeof(T));
            }
        }

        public static async Task<T> Get<T>()
        {
            return (T)await Get(typeof(T));
        }

        public static Task<object> Get(Type type)
        {
            Lazy<Task<object>> instance;
            lock (sync)
            {
                if (!factories.TryGetValue(type, out var factory))
                {
                    return Task.FromException<object>(new InvalidOperationException($"No manager installed for {type}"));
                }

                // A manager whose creation failed (a dependency not installed yet) is created anew on its next use.
                if (!instances.TryGetValue(type, out instance) || (instance.IsValueCreated && instance.Value.IsFaulted))
                {
                    instance = new Lazy<Task<object>>(() => Create(factory));
                    instances[type] = instance;
                }
            }

            return instance.Value;
        }

        private static async Task<object> Create(IManagerFactory factory)
        {
            foreach (var dependency in factory.Dependencies ?? new List<Type>())
            {
                await Get(dependency);
            }

            return await factory.CreateInstance();
        }
    }
}
