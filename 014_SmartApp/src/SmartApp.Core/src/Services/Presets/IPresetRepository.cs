/*
 * Lookup contract that returns presets by integer id, all at once, or filtered by program name.
 */
using System.Collections.Generic;

namespace SmartApp.Core.Services.Presets
{
    public interface IPresetRepository
    {
        IPreset GetPreset(int id);
        List<IPreset> GetPresets();
        List<IPreset> GetPresets(string programName);
    }
}
