/*
 * Concrete bale repository that passes the token to RestJsonRepository and adds nothing else.
 */
using Belbeza.Repository.Interface;
using Belbeza.Repository.Rest;

namespace Belbeza.Repository.SqlRest;
public class JsonRepository : RestJsonRepository, IJsonRepository
{
    #region ctor
    public JsonRepository(string authToken) : base(authToken) { }
    #endregion
}
