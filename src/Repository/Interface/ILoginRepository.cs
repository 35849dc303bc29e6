/*
 * Declares fetching the list of user login records.
 */
using Belbeza.Models;

namespace Belbeza.Repository.Interface
{
    public interface ILoginRepository
    {
        Task<List<Login>> GetUserList();
    }
}
