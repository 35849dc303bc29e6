/*
 * An Entity Framework context with no entity sets, configured only by the options passed in.
 */
using Microsoft.EntityFrameworkCore;

namespace Belbeza.Repository.Sql
{
    public class BelbezaContext : DbContext
    {                
        public BelbezaContext(DbContextOptions<BelbezaContext> options) : base(options)
        {
            //nothing to do
        }
    }
}
