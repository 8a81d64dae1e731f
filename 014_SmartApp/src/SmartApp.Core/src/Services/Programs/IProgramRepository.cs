/*
 * A switchable program store and its enums. SwitchToRepository chooses Standard, Demo or
 * PhoneStreaming, and RepositoryTypeChanged lets observers react to the switch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SmartApp.Core.Services.Programs
{
    public interface IProgramRepository
    {
        event EventHandler RepositoryTypeChanged;
        IList<Program> Programs { get; }
        Program GetById(string id);
        void Update(Program program);
        void Insert(Program program);
        void Delete(Program program);
        ObservableCollection<Program> DataSource { get; }
        void SwitchToRepository(ProgramRepositoryType programRepositoryType);
        IList<Program> GetAllPrograms();
        void ModifyProgramIconNamesIfNeeded();
    }

    public enum ProgramRepositoryType
    {
        Standard = 0,
        Demo = 1,
        PhoneStreaming = 2,
        /// <summary>
        /// Live is an alias of Standard (both 0), so asking for Live selects the same repository
        /// type.
        /// </summary>
        Live = Standard
    }

    public enum ProgramSide
    {
        Left = 0,
        Right = 1,
        Both = 2,
        None = 3,
        /// <summary>
        /// Bilateral is an alias of Both (2), so the two compare equal.
        /// </summary>
        Bilateral = Both
    }

    public enum ProgramType
    {
        Unknown = 0,
        Original = 1,
        Plus = 2,
        Streaming = 3,
        PlusStreaming = 4,
        LiveListen = 5,
        /// <summary>
        /// Aliases share values: OriginalProgram and Manual equal Original (1), AcousticPlus equals
        /// Plus (2), ConnectivityPlus equals PlusStreaming (4), and Connectivity equals Streaming
        /// (3). Comparisons cannot tell an alias from its base name.
        /// </summary>
        OriginalProgram = Original,
        Manual = Original,
        AcousticPlus = Plus,
        ConnectivityPlus = PlusStreaming,
        Connectivity = Streaming
    }
}
