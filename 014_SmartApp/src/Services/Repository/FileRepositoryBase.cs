/*
 * Generic in-memory repository that keeps entities in an observable collection and moves them to
 * and from JSON. Here Load and Save are empty, so CommitChanges persists nothing unless a subclass
 * overrides Save. The collection exists only after SetRepositoryFromJson has run, so that call
 * must come before any insert, delete or query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Newtonsoft.Json;

namespace SmartApp.Core.Services.Repository
{
    public abstract class FileRepositoryBase<TEntity> : IRepository<TEntity>
        where TEntity : class
    {
        private ObservableCollection<TEntity> internalRepository;

        public FileRepositoryBase(string repositoryBasePath, string repositoryFileName)
        {
            this.RepositoryBasePath = repositoryBasePath;
            this.RepositoryFileName = repositoryFileName;
        }

        public string RepositoryBasePath { get; }
        public string RepositoryFileName { get; }

        public virtual void Load() { }
        /// <summary>
        /// Routes commits through the overridable Save.
        /// </summary>
        public void CommitChanges() => this.Save();
        public virtual void Save() { }

        public void Insert(TEntity entity)
        {
            this.internalRepository.Add(entity);
        }

        public void Delete(TEntity entity)
        {
            // Removing an entity that is not present leaves the collection unchanged.
            this.internalRepository.Remove(entity);
        }

        /// <summary>
        /// LINQ over the live collection, so queries see later inserts and deletes.
        /// </summary>
        public IQueryable<TEntity> GetAll() => this.internalRepository.AsQueryable();

        /// <summary>
        /// Uses the entity's Equals, which is reference equality unless TEntity overrides it.
        /// </summary>
        public bool Contains(TEntity entity) => this.internalRepository.Contains(entity);

        public ObservableCollection<TEntity> DataSource => this.internalRepository;

        protected string GetRepositoryAsJson() => JsonConvert.SerializeObject(this.internalRepository);

        protected void SetRepositoryFromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                // Null or empty JSON gives an empty collection instead of leaving it unset.
                this.internalRepository = new ObservableCollection<TEntity>();
            }
            else
            {
                List<TEntity> jsonObject = JsonConvert.DeserializeObject<List<TEntity>>(json);
                // Replaces the collection instance, so anything holding the previous DataSource no
                // longer sees changes.
                this.internalRepository = new ObservableCollection<TEntity>(jsonObject);
            }
        }
    }
}
