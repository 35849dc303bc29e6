/*
 * Hands out repositories bound to one auth token and one set of database options.
 */
using Belbeza.Repository.Interface;
using Belbeza.Repository.SqlRest;
using Microsoft.EntityFrameworkCore;

namespace Belbeza.Repository.Sql
{
    public class BelbezaRepositoryGateway : IBelbezaRepositoryGateway
    {
        #region Fields 
        private readonly DbContextOptions<BelbezaContext> _dbOptions;
        private readonly string _authToken;
        #endregion

        #region Ctor
        public BelbezaRepositoryGateway(DbContextOptionsBuilder<BelbezaContext> dbOptionsBuilder, string authToken)
        {
            // A null builder leaves the options null.
            _dbOptions = dbOptionsBuilder?.Options;
            _authToken = authToken;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each read of Login or Json builds a fresh repository, and each read of Login also builds
        /// a new context, so no instance is shared between reads.
        /// </summary>
        public ILoginRepository Login => new LoginRepository(new BelbezaContext(_dbOptions), _authToken);
        public IJsonRepository Json => new JsonRepository(_authToken);

        #endregion
    }
}
