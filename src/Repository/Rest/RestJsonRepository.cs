/*
 * Implements the bale lookup over REST through an HttpHelper built from the given token. The class
 * is abstract, so callers use a concrete subclass such as JsonRepository.
 */
using Belbeza.Repository.Interface;
using Belbeza.Models;
using Newtonsoft.Json;

namespace Belbeza.Repository.Rest;
public abstract class RestJsonRepository : IJsonRepository
{
    private readonly HttpHelper _http;
    #region ctor
    public RestJsonRepository(string authToken)
    {
        _http = new HttpHelper(authToken);
    }
    #endregion
    #region Methods

    public async Task<List<EBaleData>> GetEquipmentList(string eBaleID, string hardwardID)
    {
        var param = new Dictionary<string, string>();
        param.Add("eBaleID", eBaleID);
        param.Add("hardwardID", hardwardID);
        string jsonResults = await _http.InvokeApiGetCall("api/belbeza/GetEGData", param);
        EBaleDataResponse results = JsonConvert.DeserializeObject<EBaleDataResponse>(jsonResults);
        // An empty body or the text null gives an empty list, but a reply that has no list field
        // still returns null.
        if (results == null)
            return new List<EBaleData>();
        return results.list;
    }
    #endregion
}
