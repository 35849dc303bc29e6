/*
 * Concrete login repository that forwards the token to RestLoginRepository's REST calls.
 */
using Belbeza.Repository.Interface;
using Belbeza.Repository.Rest;
using Belbeza.Repository.Sql;

namespace Belbeza.Repository.SqlRest;

public class LoginRepository : RestLoginRepository, ILoginRepository
{
    public LoginRepository(BelbezaContext db, string authToken) : base(authToken) { }
}
