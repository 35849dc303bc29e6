/*
 * Declares fetching bale records by bale id and hardware id.
 */
using Belbeza.Models;

namespace Belbeza.Repository.Interface
{
    public interface IJsonRepository
    {
        Task<List<EBaleData>> GetEquipmentList(string eBaleID, string hardwardID);
    }
}
