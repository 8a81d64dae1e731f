/*
 * This is a generic store contract for inserting, deleting and querying entities through
 * IQueryable, watching them through DataSource and saving them with CommitChanges.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace SmartApp.Core.Services.Repository
{
    public interface IRepository<T>
    {
        void Insert(T entity);

        void Delete(T entity);

        IQueryable<T> GetAll();

        void CommitChanges();

        ObservableCollection<T> DataSource { get; }

        bool Contains(T entity);
    }
}
