/*
 * Declares a factory contract that reports an initialization mode and a list of dependency types,
 * along with the enum of modes.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public interface IManagerFactory : ICreator<object>
    {
        ManagerInitializationMode InitializationMode { get; }
        List<Type> Dependencies { get; }
    }

    public enum ManagerInitializationMode
    {
        Lazy,
        Strict,
        Constructor,
        CreateInstanceOnInit,
        EagerWhenBackground,
        Singleton,
        Early,
        /// <summary>
        /// Has the same underlying value as Lazy, so the two names compare equal.
        /// </summary>
        OnComponentResolve = Lazy
    }
}
