/*
 * Implements the user-list fetch over REST through an HttpHelper built from the given token;
 * subclasses such as LoginRepository supply the concrete type.
 */
using Belbeza.Repository.Interface;
using Belbeza.Models;
using Newtonsoft.Json;

namespace Belbeza.Repository.Rest;
public abstract class RestLoginRepository : ILoginRepository
{
    private readonly HttpHelper _http;
    #region ctor
    public RestLoginRepository(string authToken)
    {
        _http = new HttpHelper(authToken);
    }
    #endregion

    #region Methods
    public async Task<List<Login>> GetUserList()
    {
        string jsonResults = await _http.InvokeApiGetCall("api/Login/GetLoginGridListAJS/", null);
        LoginGridListEnvelope results = JsonConvert.DeserializeObject<LoginGridListEnvelope>(jsonResults);
        // Unlike the bale lookup, an empty reply here gives null rather than an empty list.
        if (results == null)
            return null;
        return results.results;
    }
    #endregion
}
