/*
 * Registers the Android BLE manager with the app's manager framework. Each CreateInstance call
 * builds a new BLEDroidManager from the stored Context and returns it as an already completed
 * task, and the factory asks for lazy initialization.
 */
using Android.Bluetooth;
using Android.Content;
using Common;
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BLE.Droid
{
    public class BLEDroidManagerFactory : IManagerFactory, ICreator<object>
    {
        private readonly Context _context;
        public BLEDroidManagerFactory(Context context)
        {
            _context = context;
        }

        #region ICreator implementation

        public Task<object> CreateInstance()
        {
            return Task.FromResult<object>(new BLEDroidManager(_context));
        }
        #endregion

        #region IManagerFactory implementation

        public List<Type> Dependencies
        {
            get
            {
                // Gives null rather than an empty list, so callers must handle a missing list.
                return null;
            }
        }
        public ManagerInitializationMode InitializationMode
        {
            get
            {
                return ManagerInitializationMode.Lazy;
            }
        }
        #endregion
    }
}
