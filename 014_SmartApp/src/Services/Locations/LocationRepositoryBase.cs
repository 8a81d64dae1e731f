/*
 * Serves locations from one of two injected repositories, a live one and a demo one, and routes
 * every read and write to whichever is active. The active store starts as the demo repository and
 * changes only through the UseDemoRepository setter. Writes always finish with CommitChanges on
 * the active store. Insert and Delete serialize on one lock, while Update runs without it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SmartApp.Core.Services.Repository;

namespace SmartApp.Core.Services.Locations
{
    public abstract class LocationRepositoryBase : ILocationRepository
    {
        private IRepository<Location> internalRepository;
        private IRepository<Location> liveRepository;
        private IRepository<Location> demoRepository;
        private bool useDemoRepository;
        /// <summary>
        /// Static, so one lock is shared by every instance of every subclass, not just per object.
        /// </summary>
        private static readonly object repositoryLock = new object();

        protected LocationRepositoryBase(IRepository<Location> liveRepository, IRepository<Location> demoRepository)
        {
            this.liveRepository = liveRepository;
            this.demoRepository = demoRepository;
            // Setting false first means the assignment below differs from the current value, so
            // the setter does not return early and the demo store becomes active.
            this.useDemoRepository = false;

            //set demo repository as active/default repository for application.
            UseDemoRepository = true;
        }

        public bool UseDemoRepository
        {
            set
            {
                // Setting the value it already has changes nothing, so the active store is not
                // reassigned.
                if (useDemoRepository == value) return;

                useDemoRepository = value;

                if (value)
                {
                    this.internalRepository = this.demoRepository;
                }
                else
                {
                    this.internalRepository = this.liveRepository;
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read, so callers get a snapshot rather than the live
        /// collection.
        /// </summary>
        public IList<Location> Locations => this.internalRepository.GetAll().ToList();

        public ObservableCollection<Location> DataSource => this.internalRepository.DataSource;

        /// <summary>
        /// SingleOrDefault returns null when no location matches and throws if two locations share
        /// the id.
        /// </summary>
        public Location GetById(string id) => this.internalRepository.GetAll().SingleOrDefault(x => x.Id == id);
        public Location GetByProgramId(string id) => this.internalRepository.GetAll().SingleOrDefault(x => x.ProgramId == id);

        public void UpdateRepository()
        {
            this.internalRepository.CommitChanges();
        }

        public void Update(Location location)
        {
            // Matching is by Id, so location may be a separate object; it is copied into the
            // stored instance, and nothing happens if no stored location has that Id.
            var theLocation = this.internalRepository.DataSource.FirstOrDefault(x => x.Id == location.Id);
            if (theLocation == null) return;
            theLocation.CloneFrom(location);
            this.internalRepository.CommitChanges();
        }

        public void Insert(Location item)
        {
            lock (repositoryLock)
            {
                // Skips the insert when the same object is already stored or another location has
                // the same Id.
                if (!RepositoryContainsLocation(this.internalRepository, item))
                {
                    this.internalRepository.Insert(item);
                    this.internalRepository.CommitChanges();
                }
            }
        }

        public void Delete(Location item)
        {
            lock (repositoryLock)
            {
                this.internalRepository.Delete(item);
                this.internalRepository.CommitChanges();
            }
        }

        public override string ToString()
        {
            string result = string.Empty;
            foreach (var loc in this.Locations)
            {
                // The name is left-aligned and padded to 15 characters so the columns line up.
                result += $"Location: {loc.Name,-15}\t " +
                $"ID: {loc.Id}\t " +
                $"ProgramID: {loc.ProgramId}\t " +
                $"Latitude: {loc.Latitude}\t " +
                $"Longitude: {loc.Longitude}\n";
            }

            return result;
        }

        private static bool RepositoryContainsLocation(IRepository<Location> repository, Location location)
        {
            return repository.Contains(location) || repository.DataSource.Any(l => l.Id == location.Id);
        }
    }
}
