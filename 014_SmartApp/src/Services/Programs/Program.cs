/*
 * Models one program with its side, number, icon, tone levels, noise-reduction settings and preset
 * state, and notifies bound views through MvvmCross. The display name depends on program type,
 * number and name, so it is recomputed after any of these is set in the constructor or in
 * CloneFrom. The noise-reduction values given at construction are kept apart so
 * ResetProgramFeaturesToInitialValues can restore them later.
 */
using MvvmCross.ViewModels;
using SmartApp.Core.Helpers;

namespace SmartApp.Core.Services.Programs
{
    public class Program : MvxNotifyPropertyChanged
    {
        private int programNumber;
        private ProgramSide side;
        private string name;

        public Program(
            string name,
            string linkTag,
            ProgramSide side,
            int programNumber,
            string iconPath,
            int bassLevel,
            int middleLevel,
            int trebleLevel,
            string parentProgramId,
            bool isDemo,
            ProgramType programType = ProgramType.Original,
            string id = null,
            int activePresetId = 0,
            bool userChangedPreset = false,
            bool isActive = false,
            string backgroundNoiseReduction = "",
            string impulseNoiseReduction = "")
        {
            // A null or empty id gets a new GUID, so each program has a non-empty identifier.
            this.Id = string.IsNullOrEmpty(id) ? System.Guid.NewGuid().ToString() : id;
            this.Name = name;
            this.Side = side;
            this.ProgramNumber = programNumber;
            this.IconPathNormal = iconPath ?? string.Empty;
            this.ProgramType = programType;
            this.BassLevel = bassLevel;
            this.MiddleLevel = middleLevel;
            this.TrebleLevel = trebleLevel;
            this.ParentId = parentProgramId;
            this.IsDemo = isDemo;
            // The Name setter already ran SetDisplayName, but before ProgramType and ProgramNumber
            // were assigned, so it is run again here with final values.
            this.SetDisplayName();
            // Without a link tag it becomes name followed by number, for example "Music" and 2
            // give "Music2".
            this.LinkTag = string.IsNullOrEmpty(linkTag)
                ? this.name + this.programNumber
                : linkTag;
            this.ActivePresetId = activePresetId;
            this.UserChangedPreset = userChangedPreset;
            this.IsActive = isActive;
            // Kept separately from the current values below as the target for
            // ResetProgramFeaturesToInitialValues.
            this.InitialBackgroundNoiseReduction = backgroundNoiseReduction;
            this.InitialImpulseNoiseReduction = impulseNoiseReduction;
            this.BackgroundNoiseReduction = backgroundNoiseReduction;
            this.ImpulseNoiseReduction = impulseNoiseReduction;
        }

        public string Id { get; }

        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                this.SetDisplayName();
                // Only Name, Side, ProgramNumber and DisplayName raise change notifications; the
                // auto-properties change silently.
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        public string DisplayName { get; private set; }

        public string IconPathNormal { get; set; }

        /// <summary>
        /// Derived on every read from IconPathNormal, so it follows later icon changes.
        /// </summary>
        public string IconPathSelected => IconHelper.GetInvertedIconPath(IconPathNormal);

        public ProgramType ProgramType { get; set; }

        public ProgramSide Side
        {
            get { return this.side; }
            set
            {
                this.side = value;
                this.RaisePropertyChanged(() => this.Side);
            }
        }

        public int BassLevel { get; set; }

        public int TrebleLevel { get; set; }

        public int MiddleLevel { get; set; }

        public string BackgroundNoiseReduction { get; set; }

        public string ImpulseNoiseReduction { get; set; }

        internal string InitialBackgroundNoiseReduction { get; set; }

        internal string InitialImpulseNoiseReduction { get; set; }

        public int ProgramNumber
        {
            get { return this.programNumber; }
            set
            {
                this.programNumber = value;
                this.RaisePropertyChanged(() => this.ProgramNumber);
            }
        }

        public string ParentId { get; set; }

        public string LinkTag { get; private set; }

        public int ActivePresetId { get; set; }

        public bool UserChangedPreset { get; set; }

        public bool IsDemo { get; private set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Not set by the constructor or by CloneFrom, so it starts false.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Plus and PlusStreaming are user-defined; Streaming and PlusStreaming are wireless, so
        /// PlusStreaming is both.
        /// </summary>
        public bool IsUserDefined => this.ProgramType == ProgramType.Plus || this.ProgramType == ProgramType.PlusStreaming;

        public bool IsWireless => this.ProgramType == ProgramType.Streaming || this.ProgramType == ProgramType.PlusStreaming;

        /// <summary>
        /// Copies every value except Id and Enabled, so the target keeps its identity.
        /// </summary>
        public void CloneFrom(Program program)
        {
            this.Name = program.Name;
            this.IconPathNormal = program.IconPathNormal;
            this.ProgramType = program.ProgramType;
            this.Side = program.Side;
            this.ProgramNumber = program.ProgramNumber;
            this.BassLevel = program.BassLevel;
            this.MiddleLevel = program.MiddleLevel;
            this.TrebleLevel = program.TrebleLevel;
            this.ParentId = program.ParentId;
            this.IsActive = program.IsActive;
            this.UserChangedPreset = program.UserChangedPreset;
            this.LinkTag = program.LinkTag;
            this.IsDemo = program.IsDemo;
            this.ActivePresetId = program.ActivePresetId;
            this.BackgroundNoiseReduction = program.BackgroundNoiseReduction;
            this.ImpulseNoiseReduction = program.ImpulseNoiseReduction;
            this.InitialBackgroundNoiseReduction = program.InitialBackgroundNoiseReduction;
            this.InitialImpulseNoiseReduction = program.InitialImpulseNoiseReduction;
            // Needed because ProgramType and ProgramNumber are assigned after Name, whose setter
            // computed the display name from the old values.
            this.SetDisplayName();
        }

        public void ResetBassMiddleTrebleLevels()
        {
            this.BassLevel = 0;
            this.MiddleLevel = 0;
            this.TrebleLevel = 0;
            // Uses -1 as the preset id after a reset, while the constructor defaults it to 0.
            this.ActivePresetId = -1;
        }

        public void ResetProgramFeaturesToInitialValues()
        {
            this.BackgroundNoiseReduction = this.InitialBackgroundNoiseReduction;
            this.ImpulseNoiseReduction = this.InitialImpulseNoiseReduction;
        }

        private void SetDisplayName()
        {
            // Original and Streaming programs show their number, for example 3 becomes "3"; other
            // types show the name.
            this.DisplayName = this.ProgramType == ProgramType.Original || this.ProgramType == ProgramType.Streaming
                ? this.programNumber.ToString()
                : this.name;
            this.RaisePropertyChanged(() => this.DisplayName);
        }
    }
}
