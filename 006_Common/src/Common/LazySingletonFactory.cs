using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Factory for a manager without dependencies that is created on its first use.
    /// </summary>
    public class LazySingletonFactory : IManagerFactory
    {
        private readonly Func<object> _create;

        public LazySingletonFactory(Func<object> create)
        {
            _create = create;
        }

        public Task<object> CreateInstance()
        {
            return Task.FromResult(_create());
        }

        public List<Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Lazy;
    }
}
