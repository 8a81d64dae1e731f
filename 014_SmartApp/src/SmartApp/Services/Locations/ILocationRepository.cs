/*
 * Store of Location entries: a list plus an observable data source, lookups by id or by program
 * id, insert, update and delete. A write-only switch selects the demo repository.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SmartApp.Core.Services.Locations
{
    public interface ILocationRepository
    {
        IList<Location> Locations { get; }

        Location GetById(string id);

        Location GetByProgramId(string id);

        void Update(Location program);

        void Insert(Location program);

        void Delete(Location program);

        ObservableCollection<Location> DataSource { get; }

        bool UseDemoRepository { set; }
    }
}
