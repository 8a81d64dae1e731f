/*
 * Groups the tracing library's exception message texts as compile-time constants, each naming one
 * missing setting or state.
 */
namespace CyveZo.App.Tracing {
    public class ExceptionMessages {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so
        /// changing one needs those callers rebuilt.
        /// </summary>
        public const string TracerNotInitializedExceptionMessage = "Tracer is not initialized!";
        public const string ServiceNameMissingExceptionMessage = "ServiceName is missing!";
        public const string EnvironmentVariablesMissingExceptionMessage = "EnvironmentVariables are missing!";
        public const string EnvironmentVariablesHostMissingExceptionMessage = "EnvironmentVariables.Host is missing!";
        public const string EnvironmentVariablesPortMissingExceptionMessage = "EnvironmentVariables.Port is missing!";
        public const string EnvironmentVariablesFilePathMissingExceptionMessage = "EnvironmentVariables.FilePath is missing!";

        public const string LoggerFactoryMissingExceptionMessage = "LoggerFactory is missing!";
        /// <summary>
        /// The leading space and missing subject make this text a suffix to put after a name.
        /// </summary>
        public const string NullVariableExceptionMessage = " should not be empty!";

    }
}
