/*
 * Reconciles the app's stored settings, programs and locations with the data read from a connected
 * sound processor. FindSynchronizationIssues only compares and returns flags, while Synchronize
 * and InitializeProgramRepositoryForSide write to the settings service and the repositories. Each
 * method turns the device side into a program side through ConnectionServiceHelper, using the
 * connection mode. Plus and PlusStreaming programs hang off other programs through ParentId, and
 * are relinked by LinkTag. Removing a program through the shared helper also deletes the locations
 * tied to its Id. The class holds no state of its own, so everything it changes lives in the
 * services passed in.
 */
using System.Collections.Generic;
using System.Linq;
using SmartApp.Core.Services.Locations;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Stateless helpers, so the caller owns the repositories and settings and decides when each
    /// step runs.
    /// </summary>
    internal static class RepositorySynchronizer
    {
        /// <summary>
        /// Returns every mismatch found between stored data and the device, and changes nothing; an
        /// empty list means no problem was detected.
        /// </summary>
        public static List<SynchronizationIssue> FindSynchronizationIssues(IConnectionDevice soundProcessor, ConnectionMode connectionMode, ISettingsService settingsService, IProgramRepository programRepository)
        {
            var issues = new List<SynchronizationIssue>();

            // In live-listen mode no comparison is made, and the caller gets an empty list.
            if (ConnectionServiceHelper.IsSoundProcessorInLiveListenMode(soundProcessor))
            {
                return issues;
            }

            // No stored serial means this side was never recorded, so it counts as an empty
            // repository rather than a mismatch.
            var serialNumber = settingsService.GetSerialNumber(soundProcessor.Side);
            if (string.IsNullOrEmpty(serialNumber))
            {
                issues.Add(SynchronizationIssue.RepositoryEmpty);
            }
            else if (serialNumber != soundProcessor.SerialNumber)
            {
                issues.Add(SynchronizationIssue.MismatchSerialNumber);
            }

            // The device's serial being stored for the opposite side means it was moved between
            // sides; this check is independent of the serial check above.
            if (DidSoundProcessorChangeSide(soundProcessor, settingsService))
            {
                issues.Add(SynchronizationIssue.MismatchSoundProcessorSide);
            }

            var fittingId = settingsService.GetFittingId(soundProcessor.Side);
            // An empty stored fitting id is not compared, so a side with no recorded fitting never
            // reports this issue.
            if (fittingId != string.Empty && fittingId != soundProcessor.LastFittedID)
            {
                issues.Add(SynchronizationIssue.MismatchLastFittingId);
            }

            var side = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(soundProcessor.Side, connectionMode);

            var soundProcessorPrograms = soundProcessor.ExtractProgramsFromSoundProcessor(side);
            var repositoryOriginalPrograms = GetAllOriginalProgramsFromRepository(side, programRepository).ToList();

            // In mix-in mode the wireless originals in the repository are left out of the count.
            // Example: 5 stored originals, 2 of them wireless, and a device with 3 programs gives
            // 5 - 2 = 3, so no count issue is raised.
            int numberOfUdpSpecialPrograms = soundProcessor.IsInMixInMode ? repositoryOriginalPrograms.Count(p => p.IsWireless) : 0;

            // The Any check keeps an empty repository from being flagged as a count mismatch.
            if (repositoryOriginalPrograms.Any() && repositoryOriginalPrograms.Count - numberOfUdpSpecialPrograms != soundProcessorPrograms.Count)
            {
                issues.Add(SynchronizationIssue.MismatchProgramsNumber);
            }

            // Slots are matched by program number 1..Count, not by list position, and only the
            // first slot with a different name is recorded.
            for (int i = 0; i < soundProcessorPrograms.Count; i++)
            {
                int programNumber = i + 1;
                var spProgram = soundProcessorPrograms.FirstOrDefault(p => p.ProgramNumber == programNumber);
                var spRepoProgram = repositoryOriginalPrograms.FirstOrDefault(p => p.ProgramNumber == programNumber);

                if (spProgram != null && spRepoProgram != null && spRepoProgram.Name != spProgram.Name)
                {
                    issues.Add(SynchronizationIssue.MismatchProgramType);
                    break;
                }
            }

            // For each device program, user-defined children whose noise reduction settings differ
            // are flagged. The break leaves only the inner loop, so this issue can appear once per
            // device program.
            foreach (var spProgram in soundProcessorPrograms)
            {
                foreach (var currentProgram in programRepository.Programs.Where(p => p.IsUserDefined && p.ParentId == spProgram.Id))
                {
                    if (spProgram.ImpulseNoiseReduction != currentProgram.ImpulseNoiseReduction
                        || spProgram.BackgroundNoiseReduction != currentProgram.BackgroundNoiseReduction)
                    {
                        issues.Add(SynchronizationIssue.ProgramFeatureUpdated);
                        break;
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// The stored serial, fitting id and model are overwritten only where they differ. When
        /// isFullSynchronization is set, the side's programs are rebuilt from the device.
        /// </summary>
        public static void Synchronize(IConnectionDevice device, ConnectionMode connectionMode, ISettingsService settingsService, IProgramRepository programRepository, ILocationRepository locationRepository, bool isFullSynchronization)
        {
            if (settingsService.GetSerialNumber(device.Side) != device.SerialNumber)
            {
                // The identifier is written only together with a changed serial.
                settingsService.SetSoundProcessorIdentifier(device.Side, device.Identifier);
                settingsService.SetSerialNumber(device.Side, device.SerialNumber);
            }

            if (settingsService.GetFittingId(device.Side) != device.LastFittedID)
            {
                settingsService.SetFittingId(device.Side, device.LastFittedID);
            }

            if (settingsService.GetSoundProcessorModel(device.Side) != device.Model)
            {
                settingsService.SetSoundProcessorModel(device.Side, device.Model);
            }

            if (isFullSynchronization)
            {
                if (connectionMode == ConnectionMode.Bilateral)
                {
                    // In Bilateral mode, Plus programs of every side are cleared, because
                    // GetAllPrograms is not filtered by side.
                    ClearAllUdpProgramsFromRepository(programRepository, locationRepository);
                }
                else if (connectionMode == ConnectionMode.BilateralSync || connectionMode == ConnectionMode.None)
                {
                    // In these modes only the children of originals that no longer match the
                    // device are removed. The children of matching originals survive and are
                    // relinked below.
                    RemoveNonLinkedUdpPrograms(GetOriginalProgramsToRemoveFromRepository(device, connectionMode, programRepository), programRepository, locationRepository);
                }

                // This must follow the pruning above, because it reinserts the remaining Plus
                // programs of this side and sets their ParentId from LinkTag.
                ReSynchronizeOriginalPrograms(device, connectionMode, programRepository, locationRepository);

                // This runs last, so that a Plus program whose LinkTag matched no device program,
                // and whose earlier ParentId now points to no program, is removed together with
                // its locations.
                InsureNoUdpProgramsWithoutParentArePresentInRepository(programRepository, locationRepository);
            }
        }

        /// <summary>
        /// Called on connection. It seeds the side's programs from the device, handles a device
        /// that moved sides, and overwrites stored program values with device values. It then
        /// removes data that does not fit the connection mode. Nothing happens when the device is
        /// not available, apart from the refit reset.
        /// </summary>
        public static void InitializeProgramRepositoryForSide(IConnectionDevice device, ConnectionMode connectionMode, ISettingsService settingsService, IProgramRepository programRepository, ILocationRepository locationRepository, bool isRefitted)
        {
            var programSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(device.Side, connectionMode);

            if (isRefitted)
            {
                // A refit clears everything stored for the side first, which also makes the serial
                // look unstored below.
                settingsService.ClearAllInformation(device.Side);
            }

            // The side is empty when no program carries this program side, and that applies to
            // programs of every type.
            bool repositoryIsEmpty = programRepository.Programs.All(x => x.Side != programSide);
            bool forceInsertion = settingsService.DemoMode && repositoryIsEmpty;

            if (device.Available)
            {
                if (!settingsService.DemoMode)
                {
                    settingsService.SetContentSetting(device.Model);
                }

                var isSerialNumberStored = !string.IsNullOrEmpty(settingsService.GetSerialNumber(device.Side));

                var devicePrograms = device.ExtractProgramsFromSoundProcessor(programSide);

                // Programs are inserted when the side has no stored serial, was refitted, or holds
                // no programs; otherwise only the existing slots are updated below.
                if (!isSerialNumberStored || isRefitted || forceInsertion || repositoryIsEmpty)
                {
                    for (int programIndex = 0; programIndex < devicePrograms.Count; programIndex++)
                    {
                        var program = devicePrograms[programIndex];
                        // A device program is skipped only when its slot number on this side is
                        // already held by a program with a different Id.
                        if (!programRepository.Programs.Any(p => p.Side == programSide && p.ProgramNumber == program.ProgramNumber && p.Id != program.Id))
                        {
                            programRepository.Insert(program);
                        }
                    }

                    // In demo mode the device identity is not recorded, so the next connection
                    // still sees no stored serial.
                    if (!settingsService.DemoMode)
                    {
                        settingsService.SetSerialNumber(device.Side, device.SerialNumber);
                        settingsService.SetSoundProcessorIdentifier(device.Side, device.Identifier);
                        settingsService.SetFittingId(device.Side, device.LastFittedID);
                        settingsService.SetSoundProcessorModel(device.Side, device.Model);
                    }
                }

                // This runs after the serial may have been stored above, and checks the opposite
                // side's stored serial. When that serial matches, the opposite side's programs are
                // moved to this side and its settings are cleared.
                if (DidSoundProcessorChangeSide(device, settingsService))
                {
                    var sourceProcessorSide = device.Side.GetOppositeSide();
                    var sourceConnectionDefinedSide = device.Side;

                    TransferRepositoryData(sourceProcessorSide, sourceConnectionDefinedSide, programRepository, connectionMode);

                    settingsService.ClearSpInformation(sourceProcessorSide);
                }

                // Each existing slot on this side takes the device's name and tone levels. The
                // Initial and current noise reduction values are both reset to the device values,
                // which discards user changes to them.
                for (int deviceProgramIndex = 0; deviceProgramIndex < devicePrograms.Count; deviceProgramIndex++)
                {
                    var programInSoundProcessor = devicePrograms[deviceProgramIndex];
                    var program = programRepository.Programs.FirstOrDefault(p => p.Side == programSide && p.ProgramNumber == programInSoundProcessor.ProgramNumber);

                    if (program != null)
                    {
                        program.Name = programInSoundProcessor.Name;
                        program.BassLevel = programInSoundProcessor.BassLevel;
                        program.MiddleLevel = programInSoundProcessor.MiddleLevel;
                        program.TrebleLevel = programInSoundProcessor.TrebleLevel;
                        program.InitialBackgroundNoiseReduction = programInSoundProcessor.BackgroundNoiseReduction;
                        program.InitialImpulseNoiseReduction = programInSoundProcessor.ImpulseNoiseReduction;
                        program.BackgroundNoiseReduction = programInSoundProcessor.BackgroundNoiseReduction;
                        program.ImpulseNoiseReduction = programInSoundProcessor.ImpulseNoiseReduction;
                        program.Enabled = device.Available;
                        programRepository.Update(program);
                    }
                }

                // In demo mode duplicates by program number are pruned, except right after a
                // refit.
                if (settingsService.DemoMode && !isRefitted)
                {
                    InsureNoProgramCopiesAndRelatedLocationsArePresentInRepository(programRepository, locationRepository, programSide);
                }

                if (connectionMode == ConnectionMode.Bilateral)
                {
                    // Bilateral keeps per-side programs, so programs marked Both are removed with
                    // their locations.
                    RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Both);
                }
                else if (connectionMode == ConnectionMode.BilateralSync)
                {
                    // BilateralSync keeps only Both, so the per-side programs are removed.
                    RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Left);
                    RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Right);
                }
                else if (connectionMode == ConnectionMode.None)
                {
                    // In None mode only the current program side is kept, and duplicate slot
                    // numbers on it are removed.
                    InsureNoProgramCopiesAndRelatedLocationsArePresentInRepository(programRepository, locationRepository, programSide);
                }

                InsureNoLocationCopiesArePresentInRepository(locationRepository);
            }
        }

        /// <summary>
        /// Both device sides are mapped through the connection mode, and every program on the
        /// source program side is relabelled to the target side and saved. Example: when the mode
        /// maps Left and Right to the same program side, the programs keep their side.
        /// </summary>
        public static void TransferRepositoryData(Side sourceSide, Side targetSide, IProgramRepository programRepository, ConnectionMode connectionMode)
        {
            var sourceProcessorSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(sourceSide, connectionMode);
            var targetConnectionSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(targetSide, connectionMode);

            foreach (var program in programRepository.Programs.Where(x => x.Side == sourceProcessorSide))
            {
                program.Side = targetConnectionSide;
                programRepository.Update(program);
            }
        }

        /// <summary>
        /// Returns a lazy query over the repository for non-demo Original, Streaming and LiveListen
        /// programs on the side. It gives an empty list when the repository is null or holds no
        /// programs.
        /// </summary>
        private static IEnumerable<Program> GetAllOriginalProgramsFromRepository(ProgramSide side, IProgramRepository programRepository)
        {
            if (programRepository != null && programRepository.Programs.Any())
            {
                return programRepository.Programs.Where(program => program.Side == side && !program.IsDemo && (program.ProgramType == ProgramType.Original || program.ProgramType == ProgramType.Streaming || program.ProgramType == ProgramType.LiveListen));
            }

            return new List<Program>();
        }

        /// <summary>
        /// Each linked location has its ProgramId cleared and saved before it is deleted, and the
        /// program is deleted last.
        /// </summary>
        private static void RemoveProgramAndRelatedLocationsFromRepository(Program program, IProgramRepository programRepository,
            ILocationRepository locationRepository)
        {
            foreach (var location in locationRepository.Locations.Where(x => x.ProgramId == program.Id))
            {
                location.ProgramId = string.Empty;
                locationRepository.Update(location);
                locationRepository.Delete(location);
            }

            programRepository.Delete(program);
        }

        private static void ClearAllUdpProgramsFromRepository(IProgramRepository programRepository, ILocationRepository locationRepository)
        {
            // Every Plus and PlusStreaming program is removed regardless of side, together with
            // its locations.
            foreach (var program in programRepository.GetAllPrograms().Where(program => program.ProgramType == ProgramType.Plus || program.ProgramType == ProgramType.PlusStreaming))
            {
                RemoveProgramAndRelatedLocationsFromRepository(program, programRepository, locationRepository);
            }
        }

        /// <summary>
        /// Deletes the programs of the other two program sides together with their locations. It
        /// then keeps the first program per ProgramNumber on the kept side and deletes the later
        /// ones.
        /// </summary>
        private static void InsureNoProgramCopiesAndRelatedLocationsArePresentInRepository(IProgramRepository programRepository, ILocationRepository locationRepository, ProgramSide keepProgramsOnSide)
        {
            // Delete data from other sides.
            if (keepProgramsOnSide == ProgramSide.Both)
            {
                RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Left);
                RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Right);
            }
            else if (keepProgramsOnSide == ProgramSide.Left)
            {
                RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Both);
                RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Right);
            }
            else if (keepProgramsOnSide == ProgramSide.Right)
            {
                RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Both);
                RemoveProgramsAndRelatedLocationsFromRepositories(programRepository, locationRepository, ProgramSide.Left);
            }

            // The list is materialized, so the deletions below do not change what is being
            // enumerated.
            var programs = programRepository.Programs.Where(program => program.Side == keepProgramsOnSide).ToList();
            var distinctProgramsByProgramNumber = programs.GroupBy(x => x.ProgramNumber).Select(y => y.First());

            // Example: programs numbered 1, 1 and 2 leave the second 1 as a copy. It is deleted
            // directly, so its locations stay, unless it is a Plus or PlusStreaming program, which
            // is always kept.
            foreach (var program in programs.Except(distinctProgramsByProgramNumber))
            {
                if (program.ProgramType != ProgramType.Plus && program.ProgramType != ProgramType.PlusStreaming)
                {
                    programRepository.Delete(program);
                }
            }
        }

        private static void InsureNoLocationCopiesArePresentInRepository(ILocationRepository locationRepository)
        {
            // Locations are grouped by Id, and all but the first of each group are deleted. The
            // list is built before any deletion.
            foreach (Location location in locationRepository.Locations.GroupBy(location => location.Id).SelectMany(group => group.Skip(1)).ToList())
            {
                locationRepository.Delete(location);
            }
        }

        /// <summary>
        /// Removes Plus and PlusStreaming programs whose ParentId matches no program Id in the
        /// repository.
        /// </summary>
        private static void InsureNoUdpProgramsWithoutParentArePresentInRepository(IProgramRepository programRepository, ILocationRepository locationRepository)
        {
            var updPrograms = programRepository.Programs.Where(program => program.ProgramType == ProgramType.Plus || program.ProgramType == ProgramType.PlusStreaming).ToList();

            var updProgramsWithoutParents = new List<Program>();
            // All orphans are found before any removal, so a Plus program whose parent is itself
            // an orphan still counts as having a parent in this pass.
            foreach (var updProgram in updPrograms)
            {
                if (programRepository.Programs.All(program => program.Id != updProgram.ParentId))
                {
                    updProgramsWithoutParents.Add(updProgram);
                }
            }

            foreach (var updProgramWithoutParent in updProgramsWithoutParents)
            {
                RemoveProgramAndRelatedLocationsFromRepository(updProgramWithoutParent, programRepository, locationRepository);
            }
        }

        private static void RemoveProgramsAndRelatedLocationsFromRepositories(IProgramRepository programRepository, ILocationRepository locationRepository, ProgramSide programSide)
        {
            foreach (var program in programRepository.Programs.Where(program => program.Side == programSide))
            {
                // The Contains check skips programs that are no longer in the repository when
                // their turn comes.
                if (programRepository.Programs.Contains(program))
                {
                    RemoveProgramAndRelatedLocationsFromRepository(program, programRepository, locationRepository);
                }
            }
        }

        /// <summary>
        /// Only the children whose ParentId equals one of the given programs' Ids are removed; the
        /// given programs themselves stay.
        /// </summary>
        private static void RemoveNonLinkedUdpPrograms(IEnumerable<Program> originalPrograms, IProgramRepository programRepository, ILocationRepository locationRepository)
        {
            var updPrograms = new List<Program>();
            foreach (var originalProgram in originalPrograms)
            {
                updPrograms.AddRange(programRepository.Programs.Where(p => p.ParentId == originalProgram.Id));
            }

            foreach (var updProgram in updPrograms)
            {
                RemoveProgramAndRelatedLocationsFromRepository(updProgram, programRepository, locationRepository);
            }
        }

        /// <summary>
        /// Rebuilds the side's programs from the device while keeping its Plus programs and their
        /// locations. First it snapshots the Plus programs and clones of their locations. Then it
        /// deletes every program on the side with its locations, inserts the device programs and
        /// the saved Plus programs, and restores the cloned locations.
        /// </summary>
        private static void ReSynchronizeOriginalPrograms(IConnectionDevice device, ConnectionMode connectionMode, IProgramRepository programRepository, ILocationRepository locationRepository)
        {
            var programSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(device.Side, connectionMode);
            var programsOnSideInRepository = programRepository.Programs.Where(program => program.Side == programSide).ToList();
            var programs = programsOnSideInRepository.Where(program => program.ProgramType == ProgramType.Plus || program.ProgramType == ProgramType.PlusStreaming).ToList();
            var changedOriginalLocations = new List<Location>();
            foreach (var program in programs)
            {
                // Only one location per Plus program is kept, whatever GetByProgramId returns.
                var changedOriginalLocation = locationRepository.GetByProgramId(program.Id);
                if (changedOriginalLocation != null)
                {
                    changedOriginalLocations.Add(changedOriginalLocation.Clone());
                }
            }

            foreach (var originalProgram in programsOnSideInRepository)
            {
                RemoveProgramAndRelatedLocationsFromRepository(originalProgram, programRepository, locationRepository);
            }

            var soundProcessorPrograms = device.ExtractProgramsFromSoundProcessor(programSide);

            foreach (var program in soundProcessorPrograms)
            {
                // Both the device programs and the reinserted Plus programs take the device's
                // current availability.
                program.Enabled = device.Available;
                programRepository.Insert(program);
            }

            foreach (var program in programs)
            {
                program.Enabled = device.Available;
                programRepository.Insert(program);
            }

            foreach (var location in changedOriginalLocations)
            {
                locationRepository.Insert(location);
            }

            // Each Plus program takes the Id of the device program with the same LinkTag. A Plus
            // program with no match keeps its old ParentId. ParentId is set after Insert, with no
            // further Update call here.
            foreach (var program in soundProcessorPrograms)
            {
                foreach (var originalProgram in programs.Where(p => p.LinkTag == program.LinkTag))
                {
                    originalProgram.ParentId = program.Id;
                }
            }
        }

        /// <summary>
        /// Picks the stored originals on this side that no longer match the device. A stored
        /// original is picked when the device has fewer programs and the stored original's slot is
        /// missing from the device or past the device count, or when the device holds a different
        /// name in the same slot.
        /// </summary>
        private static IEnumerable<Program> GetOriginalProgramsToRemoveFromRepository(IConnectionDevice device, ConnectionMode connectionMode, IProgramRepository programRepository)
        {
            var programSide = ConnectionServiceHelper.GetProgramSideFromSoundProcessorSide(device.Side, connectionMode);
            var originalProgramsToRemove = new List<Program>();

            // Both lists are sorted by ProgramNumber, because the tail loop below picks programs
            // by position.
            var soundProcessorPrograms = device.ExtractProgramsFromSoundProcessor(programSide).OrderBy(p => p.ProgramNumber).ToList();
            var repositoryPrograms = GetAllOriginalProgramsFromRepository(programSide, programRepository).OrderBy(p => p.ProgramNumber).ToList();

            //Case when sp has less programs than current repository
            //e.g., 3 wireless programs + 2 microphone programs in repo, and 2 wireless programs + 2 microphone programs in sp. It should remove one wireless program from repo
            if (repositoryPrograms.Count > soundProcessorPrograms.Count)
            {
                int repositoryCount = repositoryPrograms.Count;
                for (int i = 0; i < repositoryCount; i++)
                {
                    int programNumber = i + 1;
                    var soundProcessorProgram = soundProcessorPrograms.FirstOrDefault(p => p.ProgramNumber == programNumber);
                    var repositoryProgram = repositoryPrograms.FirstOrDefault(p => p.ProgramNumber == programNumber);

                    //We find mismatched program number and add them to removal list
                    if (soundProcessorProgram == null && repositoryProgram != null)
                    {
                        originalProgramsToRemove.Add(repositoryProgram);
                    }
                }

                //To include the last program after the above search for mismatched number
                //e.g., same example as above. By the time we finish searching for mismatched numbers, with wireless program mismatch already added for removal.
                //   our index is length of 1 wireless program removed, and 2 microphone programs in repo = 3
                //   so if we don't include the last program we will miss removal of last microphone program.
                int currentIndex = originalProgramsToRemove.Count;
                int numberOfProgramsAdded = soundProcessorPrograms.Count + currentIndex;
                // Example: the stored numbers are 1, 2, 3, 4 and 6, and the device has 1 and 2.
                // The first loop checks numbers 1 to 5 and adds 3 and 4; number 5 is in neither
                // list. The tail then starts at 2 + 2 = 4, so it adds index 4, which is program 6.
                for (int i = numberOfProgramsAdded; i < repositoryPrograms.Count; i++)
                {
                    originalProgramsToRemove.Add(repositoryPrograms[i]);
                }
            }

            // Case when there are different program types in sp and repo i.e. Slot 1 in sp is FM and Slot1 in repo is Wireless, it should remove FM from repo.
            for (int i = 0; i < soundProcessorPrograms.Count; i++)
            {
                int programNumber = i + 1;
                var soundProcessorProgram = soundProcessorPrograms.FirstOrDefault(p => p.ProgramNumber == programNumber);
                var repositoryProgram = repositoryPrograms.FirstOrDefault(p => p.ProgramNumber == programNumber);

                // Slots are compared by name only, within the device's count. A stored original
                // that was already picked above can be added again here.
                if (soundProcessorProgram != null && repositoryProgram != null && repositoryProgram.Name != soundProcessorProgram.Name)
                {
                    originalProgramsToRemove.Add(repositoryProgram);
                }
            }

            return originalProgramsToRemove;
        }

        /// <summary>
        /// Compares the device's serial with the serial stored for the opposite side, without
        /// looking at the serial stored for its own side.
        /// </summary>
        private static bool DidSoundProcessorChangeSide(IConnectionDevice soundProcessor, ISettingsService settingsService)
        {
            var serialNumberOnOppositeSide = settingsService.GetSerialNumber(soundProcessor.Side.GetOppositeSide());
            return soundProcessor.SerialNumber == serialNumberOnOppositeSide;
        }

    }
}
