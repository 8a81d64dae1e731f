/*
 * Supplies Android persistence managers built around the Context passed in. The untyped
 * CreateInstance forwards to the explicit typed implementation, which wraps a new
 * PersistenceManager in an already-completed task on each call.
 */
using Common;
using CyveZo.App.Persistence;
using Android.Content;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Persistence.Droid
{
    public class PersistenceDroidManagerFactory : IManagerFactory, ICreator<IPersistenceManager>
    {
        private readonly Context _context;

        public PersistenceDroidManagerFactory(Context context)
        {
            _context = context;
        }

        public async Task<object> CreateInstance()
        {
            return await((ICreator<IPersistenceManager>)this).CreateInstance();
        }

        Task<IPersistenceManager> ICreator<IPersistenceManager>.CreateInstance()
        {
            return Task.FromResult<IPersistenceManager>(new PersistenceManager(_context));
        }

        /// <summary>
        /// No dependencies are declared, and callers get null rather than an empty list.
        /// </summary>
        public List<Type> Dependencies => null;

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Constructor;
    }
}
