/*
 * Builds the view model for the dual-side equalizer screen. The program-id constructor loads the
 * chosen program, picks presets through the matching non-user-defined program, and then refreshes
 * the bound properties.
 */
using System.Linq;
using MvvmCross.Commands;
using Microsoft.AppCenter.Analytics;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Presets;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.Core.Services.Tracking;

namespace SmartApp.ViewModel.InApp.Equalizer
{
    public class DualEqualizerViewModel : EqualizerViewModelBase
    {
        public DualEqualizerViewModel()
        {
            ScreenName = ScreenNameType.EqualizerDual;
        }

        public DualEqualizerViewModel(string programId)
            : this()
        {
            currentProgram = programRepository.GetById(programId);
            // Presets are keyed by the name of the non-user-defined program with the same program
            // number. When no program matches, the ?. operator passes a null name to GetPresets.
            var originalProgram = programRepository.GetAllPrograms().FirstOrDefault(program => program.ProgramNumber == currentProgram.ProgramNumber && !program.IsUserDefined);
            Presets = presetRepository.GetPresets(originalProgram?.Name).ToArray();
           
            this.UpdateProperties();
        }
    }
}
