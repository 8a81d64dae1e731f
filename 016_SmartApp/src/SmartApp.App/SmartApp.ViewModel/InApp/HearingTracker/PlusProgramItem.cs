/*
 * Wraps one program as an expandable list row that shows its name, icon, bass level, treble level
 * and linked locations. The constructor resolves the location and program repositories through the
 * MvvmCross IoC provider. It also takes a single snapshot of the locations whose ProgramId equals
 * this program's id. Tapping the row toggles the location list and reports this program's id to
 * the parent SideInformationViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;

namespace SmartApp.ViewModel.InApp.HearingTracker
{
    public class PlusProgramItem : ViewModelBase
    {
        private Program currentProgram;
        private Program originalProgram;
        private bool showLocations;
        private ICommand handleTapCommand;
        private SideInformationViewModel parentModel;
        private readonly ILocationRepository locationRepository;
        private readonly IProgramRepository programRepository;

        public PlusProgramItem(Program program, SideInformationViewModel parentModel)
        {
            this.locationRepository = Mvx.IoCProvider.Resolve<ILocationRepository>();
            this.programRepository = Mvx.IoCProvider.Resolve<IProgramRepository>();
            this.currentProgram = program;
            // The icon comes from the original or connectivity program with the same number and
            // side, not from this program itself. If no program matches, originalProgram stays
            // null.
            this.originalProgram = this.programRepository.Programs.FirstOrDefault(x => x.ProgramNumber == currentProgram.ProgramNumber && ((x.ProgramType == ProgramType.OriginalProgram || x.ProgramType == ProgramType.Connectivity) && x.Side == currentProgram.Side));
            // Locations are copied into new LocationItem objects once, here. Later changes in the
            // repository do not reach this list unless the Locations property is set again.
            this.Locations = this.locationRepository.Locations.Where(x => x.ProgramId == program.Id).Select(x => new LocationItem { Name = x.Name }).ToList();
            this.parentModel = parentModel;
        }

        public string Name
        {
            get
            {
                return currentProgram.Name;
            }
        }

        public string ProgramIcon
        {
            get
            {
                return originalProgram.IconPathNormal;
            }
        }

        public string Bass
        {
            get
            {
                return currentProgram.BassLevel.ToString();
            }
        }

        public string Treble
        {
            get
            {
                return currentProgram.TrebleLevel.ToString();
            }
        }

        public string Id
        {
            get
            {
                return currentProgram.Id;
            }
        }

        public bool ShowLocations
        {
            get
            {
                return showLocations;
            }
            set
            {
                showLocations = value;
                // Notifies bindings on every set, including when the value is unchanged, so the
                // shown expanded state follows the field.
                RaisePropertyChanged(() => ShowLocations);
            }
        }

        public List<LocationItem> Locations
        {
            get;
            set;
        }

        public ICommand HandleTapCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                handleTapCommand = handleTapCommand ?? (new MvxCommand(() =>
                {
                    ShowLocations = !ShowLocations;
                    // The parent is given this row's id on every tap, whether the tap expands or
                    // collapses the row.
                    parentModel.ExpandPlusProgramId = Id;
                }));
                return handleTapCommand;
            }
        }
    }
}
