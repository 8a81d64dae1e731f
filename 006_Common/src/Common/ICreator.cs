/*
 * Asynchronous factory: CreateInstance returns a Task that yields an instance of a reference type.
 */
using System.Threading.Tasks;

namespace Common
{
    public interface ICreator<T> where T : class
    {
        Task<T> CreateInstance();
    }
}
