/*
 * Loads presets once from a JSON array string and answers lookups by id or program type from that
 * in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SmartApp.Core.Services.Presets
{
    public class PresetRepository : IPresetRepository
    {
        private List<Preset> internalRepository;

        public PresetRepository(string data)
        {
            this.internalRepository = JsonConvert.DeserializeObject<List<Preset>>(data);
        }

        public IPreset GetPreset(int id)
        {
            // Linear scan that returns the first preset with a matching id.
            foreach (var item in this.internalRepository)
            {
                if (id == item.Id)
                {
                    return item;
                }
            }

            // An unknown id throws instead of returning null.
            throw new ArgumentOutOfRangeException($"Preset Id: {id} not found");
        }

        public List<IPreset> GetPresets()
        {
            // A new list, so callers can change it without touching the repository, though the
            // presets in it are shared.
            return new List<IPreset>(this.internalRepository);
        }

        public List<IPreset> GetPresets(string programName)
        {
            // Exact, case-sensitive match of ProgramType against programName.
            return new List<IPreset>(internalRepository.Where(item => item.ProgramType == programName));
        }
    }
}
