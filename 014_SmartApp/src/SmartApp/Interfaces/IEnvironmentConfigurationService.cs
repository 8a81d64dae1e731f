/*
 * Exposes the selected backend environment, which can be changed and raises
 * CurrentEnvironmentChanged. It also reports read-only switches for logging, the internal testing
 * menu and production analytics.
 */
using System;

namespace SmartApp.Core.Interfaces
{
    public interface IEnvironmentConfigurationService
    {
        event EventHandler CurrentEnvironmentChanged;

        Constants.Environment CurrentEnvironment { get; set; }

        bool LoggingEnabled { get; }

        bool InternalTestingMenuEnabled { get; }

        bool CallanoAnalyticsProdEnvironmentEnabled { get; }
    }
}
