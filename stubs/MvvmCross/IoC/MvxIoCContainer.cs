// Stand-in for MvvmCross's IoC container (Mvx.IoCProvider): a small container of singletons (given, or built
// once on first use) and of types built anew on each resolve through their widest constructor it can fill.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T GetSingleton<T>() where T : class;
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void LazyConstructAndRegisterSingleton(Type type, Func<object> constructor);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
    }

    public sealed class MvxIoCContainer : IMvxIoCProvider
    {
        // A registration: a singleton (Lazy, built once) or a type built on each resolve.
        private sealed class Entry
        {
            public Lazy<object> Singleton;
            public Type Implementation;
        }

        private readonly Dictionary<Type, Entry> entries = new Dictionary<Type, Entry>();

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var entry = Find(typeof(T));
            resolved = entry == null ? null : (T)Build(entry);
            return entry != null;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            var entry = Find(type);
            resolved = entry == null ? null : Build(entry);
            return entry != null;
        }

        public T GetSingleton<T>() where T : class
        {
            var entry = Find(typeof(T));
            if (entry?.Singleton == null)
            {
                throw new InvalidOperationException($"No singleton registered for {typeof(T).FullName}.");
            }
            return (T)entry.Singleton.Value;
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            Set(typeof(TInterface), new Entry { Singleton = new Lazy<object>(instance) });
        }

        public void LazyConstructAndRegisterSingleton(Type type, Func<object> constructor)
        {
            Set(type, new Entry { Singleton = new Lazy<object>(constructor) });
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            Set(typeof(TFrom), new Entry { Implementation = typeof(TTo) });
        }

        private object Resolve(Type type)
        {
            // When nothing is registered for the type, this stub throws InvalidOperationException,
            // unlike MvvmCross, which throws its own MvxIoCResolveException.
            var entry = Find(type) ?? throw new InvalidOperationException($"Nothing registered for {type.FullName}.");
            return Build(entry);
        }

        private Entry Find(Type type)
        {
            lock (entries)
            {
                return entries.TryGetValue(type, out var entry) ? entry : null;
            }
        }

        private void Set(Type type, Entry entry)
        {
            lock (entries)
            {
                entries[type] = entry;
            }
        }

        private object Build(Entry entry)
        {
            if (entry.Singleton != null)
            {
                return entry.Singleton.Value;
            }
            // The public constructor with the most parameters that all resolve.
            var constructor = entry.Implementation.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => Find(p.ParameterType) != null))
                ?? throw new InvalidOperationException($"No constructor of {entry.Implementation.FullName} can be filled.");
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
