/*
 * Reads the executing assembly's version once, in the static constructor, and exposes it so
 * payloads can stamp their API version.
 */
using System;
using System.Reflection;

namespace Callano.Bas.Analytics.Apis.Helpers
{
    public static class ApplicationVersionInfo
    {
        static ApplicationVersionInfo()
        {
            AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }
        public static Version AssemblyVersion { get;}
    }
}
