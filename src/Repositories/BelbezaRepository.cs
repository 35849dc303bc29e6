/*
 * Declares a repository that adds nothing to RestApiClient beyond an empty constructor.
 */
namespace Belbeza.Repositories;
class BelbezaRepository : RestApiClient
{
    public BelbezaRepository()
    { 
         
    }
    
}
