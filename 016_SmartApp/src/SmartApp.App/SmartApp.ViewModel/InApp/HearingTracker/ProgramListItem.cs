/*
 * Builds a read-only row for a program's usage: display name, inverted icon path, formatted hour
 * text, colour index and bar width. Every value is fixed at construction.
 */
using SmartApp.Core.Helpers;
using SmartApp.Core.Services.Programs;

namespace SmartApp.ViewModel.InApp.HearingTracker
{
    public class ProgramListItem : ViewModelBase
    {
        public ProgramListItem(Program program, int index, float usageHours, float widthValue)
        {
            Name = program.DisplayName;
            ProgramIconImage = IconHelper.GetInvertedIconPath(program.IconPathNormal);
            // HourFormatText looks up the localized format text on each read. usageHours is turned
            // into text with the current culture before it is inserted into that format.
            ProgramUsage = string.Format(HourFormatText, usageHours.ToString());
            ColorIndex = index;
            WidthValue = widthValue;
        }

        public int ColorIndex { get; }

        public float WidthValue { get; }

        public string Name { get; }

        public string ProgramUsage { get; }

        public string ProgramIconImage { get; }

        public string HourFormatText
        {
            get => TextSource.GetText("GUI.SystemInfo.HourFormat");
        }
    }
}
