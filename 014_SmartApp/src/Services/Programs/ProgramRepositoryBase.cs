/*
 * Presents one of three program stores (live, demo or phone streaming) as the active one and
 * mirrors its contents into its own DataSource collection. SwitchToRepository moves the
 * CollectionChanged subscription to the chosen store, refills DataSource and raises
 * RepositoryTypeChanged; after that, adds and removes in that store reach DataSource through
 * HandleSourceChanged. Reads and updates go to the active store. Insert and Delete are serialised
 * by a static lock, and a delete sweeps the active, live and demo stores. The constructor empties
 * the streaming store and then requests demo mode.
 */
using SmartApp.Core.Services.Repository;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;

namespace SmartApp.Core.Services.Programs
{
    public abstract class ProgramRepositoryBase : IProgramRepository
    {
        /// <summary>
        /// Static, so Insert and Delete are serialised across every instance, not just within one
        /// object.
        /// </summary>
        private static readonly object repositoryLock = new object();
        /// <summary>
        /// A separate lock from repositoryLock, so a switch does not wait for an insert or delete
        /// to finish.
        /// </summary>
        private static readonly object repositorySwitchLock = new object();

        private ProgramRepositoryType currentProgramRepositoryType;

        /// <summary>
        /// Points at one of the three injected stores and is the target of Programs, Update and
        /// Insert.
        /// </summary>
        private IRepository<Program> currentRepository;
        private readonly IRepository<Program> programsRepository;
        private readonly IRepository<Program> demoProgramsRepository;
        private readonly IRepository<Program> phoneStreamingProgramsRepository;

        public event EventHandler RepositoryTypeChanged;

        protected ProgramRepositoryBase(IRepository<Program> programsRepository,
                                        IRepository<Program> demoProgramsRepository,
                                        IRepository<Program> phoneStreamingProgramsRepository)
        {
            this.DataSource = new ObservableCollection<Program>();
            this.programsRepository = programsRepository;
            this.demoProgramsRepository = demoProgramsRepository;
            this.phoneStreamingProgramsRepository = phoneStreamingProgramsRepository;

            // The streaming store's contents are cleared on every construction, before anything is
            // mirrored.
            this.phoneStreamingProgramsRepository.DataSource.Clear();

            this.SwitchToRepository(ProgramRepositoryType.Demo);
        }

        /// <summary>
        /// Each call builds a new list from the active store, so changing the returned list does
        /// not change the store.
        /// </summary>
        public IList<Program> Programs => this.currentRepository.GetAll().ToList();

        public ObservableCollection<Program> DataSource { get; }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException when more than one program in the
        /// searched store has the id; null means neither store had a match.
        /// </summary>
        public Program GetById(string id)
        {
            // When the live programs are active, streaming programs are searched as well,
            // so that the lookup works for both.
            Program item = this.currentRepository.GetAll().SingleOrDefault(x => x.Id == id);
            if (item == null && this.currentRepository == this.programsRepository)
            {
                return this.phoneStreamingProgramsRepository.GetAll().SingleOrDefault(x => x.Id == id);
            }
            return item;
        }

        /// <summary>
        /// Only edits a program that already exists: the match by Id in the active store is
        /// overwritten in place through CloneFrom and committed. If no program matches, nothing
        /// happens and nothing is inserted.
        /// </summary>
        public void Update(Program program)
        {
            Program item = this.currentRepository.DataSource.FirstOrDefault(x => x.Id == program.Id);

            if (item == null)
            {
                return;
            }

            item.CloneFrom(program);
            this.currentRepository.CommitChanges();
        }

        public void Insert(Program program)
        {
            lock (repositoryLock)
            {
                if (this.currentProgramRepositoryType == ProgramRepositoryType.PhoneStreaming)
                {
                    // Only 1 program for each side
                    IList<Program> existingPrograms = this.currentRepository.DataSource
                        .Where(p => p.Side == program.Side).ToList();

                    // The matches were copied with ToList first because Delete removes them from
                    // the same DataSource being queried, and enumerating that collection while it
                    // changes would throw.
                    foreach (var p in existingPrograms)
                    {
                        // With commitChanges set to false, the program is removed from whichever
                        // of the active, live and demo stores hold it, without a commit.
                        this.Delete(p, commitChanges: false);
                    }

                    this.currentRepository.Insert(program);
                }
                else if (!RepositoryContainsProgram(this.currentRepository, program))
                {
                    // Outside streaming mode, a program is added and committed only if neither the
                    // same instance nor one with the same Id is already present; a duplicate is
                    // skipped without notice.
                    this.currentRepository.Insert(program);
                    this.currentRepository.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Takes the same lock as Insert so the two never interleave, and commits every store that
        /// held the program.
        /// </summary>
        public void Delete(Program program)
        {
            lock (repositoryLock)
            {
                this.Delete(program, commitChanges: true);
            }
        }

        public void SwitchToRepository(ProgramRepositoryType programRepositoryType)
        {
            lock (repositorySwitchLock)
            {
                // Asking for the type that is already active does nothing: there is no refill and
                // no RepositoryTypeChanged.
                if (this.currentProgramRepositoryType == programRepositoryType)
                {
                    return;
                }

                // An unsupported type throws below after this field is already updated and the old
                // subscription removed, which leaves DataSource empty.
                this.currentProgramRepositoryType = programRepositoryType;

                if (currentRepository?.DataSource != null)
                {
                    // Unsubscribing stops later changes in the previous store from reaching
                    // DataSource. On the first call currentRepository is still null, hence the
                    // null check.
                    this.currentRepository.DataSource.CollectionChanged -= this.HandleSourceChanged;
                }

                // DataSource is get-only, so it is cleared and refilled one item at a time; code
                // bound to it sees a Reset, then one Add for each program.
                this.DataSource?.Clear();

                if (this.currentProgramRepositoryType == ProgramRepositoryType.Live)
                {
                    this.currentRepository = this.programsRepository;
                }
                else if (this.currentProgramRepositoryType == ProgramRepositoryType.Demo)
                {
                    this.currentRepository = this.demoProgramsRepository;
                }
                else if (this.currentProgramRepositoryType == ProgramRepositoryType.PhoneStreaming)
                {
                    this.currentRepository = this.phoneStreamingProgramsRepository;
                }
                else
                {
                    throw new ArgumentOutOfRangeException($"The specified program repository type is not supported.");
                }

                if (DataSource != null)
                {
                    foreach (var item in this.currentRepository.DataSource)
                    {
                        this.DataSource.Add(item);
                    }
                }

                // From this point, only Add and Remove in the new store are forwarded (see
                // HandleSourceChanged).
                this.currentRepository.DataSource.CollectionChanged += this.HandleSourceChanged;

                // Raised while still holding the switch lock, so handlers finish before another
                // switch can begin.
                this.RepositoryTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Merges the active, live and demo stores, so the active store is visited twice when it is
        /// live or demo, and list.Contains drops repeats by Program's equality. Streaming programs
        /// are included only while streaming is active. For example, with demo active holding 2
        /// programs and live holding 3, the result has 5 entries.
        /// </summary>
        public IList<Program> GetAllPrograms()
        {
            var list = new List<Program>();
            var repositories = new IRepository<Program>[] { this.currentRepository, this.programsRepository, this.demoProgramsRepository };
            foreach (var repository in repositories)
            {
                if (repository != null)
                {
                    foreach (var item in repository.GetAll())
                    {
                        if (!list.Contains(item))
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds one tab-separated line for each program in the active store; an alignment such as
        /// -15 left-aligns the value and pads it to that width so the columns line up.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            foreach (Program program in this.Programs)
            {
                result +=
                    $"Program: {program.Name,-15}\t " +
                    $"Side: {program.Side}\t " +
                    $"Type: {program.ProgramType,-15}\t " +
                    $"Bass: {program.BassLevel}\t " +
                    $"Treble: {program.TrebleLevel}\t " +
                    $"LinkTag :{program.LinkTag,-16}\t " +
                    $"DisplayName: {program.DisplayName,-15}\t " +
                    $"Icon: {program.IconPathNormal}\t " +
                    $"ID: {program.Id}\t " +
                    $"IsDemo: {program.IsDemo} \n";
            }

            return result;
        }

        /// <summary>
        /// Rewrites icon path fragments in the live and streaming stores (demo is left out) and
        /// commits a store only if something in it changed. The steps run in order, each on the
        /// result of the last. Example: "x_boat_blk" becomes "x_boat_selected", then
        /// "x_ship_selected" from the pattern table, then "x_ship_default" in the final pass.
        /// </summary>
        public void ModifyProgramIconNamesIfNeeded()
        {
            var patterns1 = new List<(string, string)>
                {
                    ("_group_large_","_large_group_"),
                    ("_group_small_","_small_group_"),
                    ("_boat_","_ship_"),
                    ("_computer_","_board_"),
                    ("_school_","_books_")
                };

            var repositories = new IRepository<Program>[] { this.programsRepository, this.phoneStreamingProgramsRepository };
            foreach (var repository in repositories)
            {
                var commitChanges = false;
                foreach (var program in repository.DataSource)
                {
                    // A null IconPathNormal throws NullReferenceException here.
                    if (program.IconPathNormal.Contains("udpiconview"))
                    {
                        program.IconPathNormal = program.IconPathNormal.Replace("udpiconview", "udp_icon");
                        commitChanges = true;
                    }

                    // Only one of the "_wht" and "_blk" rewrites applies to a given path, with
                    // "_wht" checked first.
                    if (program.IconPathNormal.Contains("_wht"))
                    {
                        program.IconPathNormal = program.IconPathNormal.Replace("_wht", "_default");
                        commitChanges = true;
                    }
                    else if (program.IconPathNormal.Contains("_blk"))
                    {
                        program.IconPathNormal = program.IconPathNormal.Replace("_blk", "_selected");
                        commitChanges = true;
                    }
                }

                foreach (var pattern in patterns1)
                {
                    foreach (var itemToModify in repository.DataSource.Where(
                                            p => p.IconPathNormal.Contains(pattern.Item1)).ToList())
                    {
                        itemToModify.IconPathNormal = itemToModify.IconPathNormal.Replace(pattern.Item1, pattern.Item2);
                        commitChanges = true;
                    }
                }

                // Runs last, so paths that became "_selected" above also end as "_default";
                // Replace swaps every occurrence, so no path in these stores keeps "_selected".
                foreach (var program in repository.DataSource)
                {
                    if (program.IconPathNormal.Contains("_selected"))
                    {
                        program.IconPathNormal = program.IconPathNormal.Replace("_selected", "_default");
                        commitChanges = true;
                    }
                }

                // Commits each store separately, so one store's changes are saved even when the
                // other store has none.
                if (commitChanges)
                {
                    repository.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Mirrors only Add and Remove. Replace, Move and Reset in the active store are not passed
        /// on, so clearing that store leaves DataSource as it was. New items are appended at the
        /// end whatever their index in the source.
        /// </summary>
        private void HandleSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null && e.NewItems.Count > 0)
                {
                    foreach (var item in e.NewItems)
                    {
                        this.DataSource.Add((Program)item);
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    foreach (var item in e.OldItems)
                    {
                        this.DataSource.Remove((Program)item);
                    }
                }
            }
        }

        /// <summary>
        /// Streaming programs are reached only through currentRepository, so they are removed only
        /// while streaming is active. With commitChanges set to false, the caller decides when to
        /// save.
        /// </summary>
        private void Delete(Program program, bool commitChanges)
        {
            var repositories = new IRepository<Program>[] { this.currentRepository, this.programsRepository, this.demoProgramsRepository };
            foreach (var repository in repositories)
            {
                if (repository != null)
                {
                    if (repository.Contains(program))
                    {
                        repository.Delete(program);
                        if (commitChanges)
                        {
                            repository.CommitChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A program counts as present if the same instance is stored or any stored program has the
        /// same Id, so a copy with a known Id is not added twice.
        /// </summary>
        private static bool RepositoryContainsProgram(IRepository<Program> repository, Program program)
        {
            return repository.Contains(program) || repository.DataSource.Any(p => p.Id == program.Id);
        }
    }
}
