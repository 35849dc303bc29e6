/*
 * Holds an API base URL and two unfilled text settings, and declares the gateway contract that
 * exposes the login and JSON repositories.
 */
namespace Belbeza.Repository
{
    public static class Constants
    {
        public const String ApiUrl = "http://customers-orders-api-prod.azurewebsites.net/api/";

        public const string AccountClientId = "<TODO: Insert Azure client Id>";

        public const string SqlAzureConnectionString = "<TODO: Insert connection string>";
    }

    public interface IBelbezaRepositoryGateway
    {
        Interface.ILoginRepository Login { get; }
        Interface.IJsonRepository Json { get; }
    }
}
