/*
 * Calls a REST server over HttpClient and adds the saved auth token to every URL built by GetUrl.
 * Login fetches user info. On success it stores the token, user name and record number in
 * Preferences and the password in SecureStorage. The constructor reads the saved token back, so
 * the token reaches clients created later. The protected Get and Post helpers build the URL, run
 * the request and return the raw body text without checking the status. Each call creates and
 * disposes its own HttpClient.
 */
using Belbeza.ViewModels.Helpers;
using System.Text;
using System.Net.Http.Json;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Diagnostics.Contracts;
using Belbeza.Models;
using Newtonsoft.Json;

namespace Belbeza.Repositories;
public class RestApiClient : BindableBase
{
    private string authToken = null;
    private bool isTestMode = true;

    public RestApiClient()
    {
        // An empty saved token leaves authToken null, and GetUrl then sends an empty AuthToken
        // value.
        if (Preferences.Default.Get("authToken", "") != "")
        {
            this.authToken = Preferences.Default.Get("authToken", "");
        }
    }

    public async Task<Login> Login(string username, string password)
    {
        // The user name and password are escaped and sent as query text; String.Format prints a
        // null argument as nothing, so a null one gives an empty value.
        string url = String.Format("{0}?username={1}&password={2}",
                    "/api/belbeza/GetUserInfo",
                    username == null ? null : Uri.EscapeDataString(username),
                    password == null ? null : Uri.EscapeDataString(password));
        Login result = null;

        using (HttpClient client = BaseClient())
        {
            HttpResponseMessage response = await client.GetAsync(url);
            string resultContent = await response.Content.ReadAsStringAsync();
            // A failure status or an empty body returns null instead of throwing, and in that case
            // nothing is saved.
            if (!response.IsSuccessStatusCode || String.IsNullOrEmpty(resultContent))
            {
                return null;
            }

            result = JsonConvert.DeserializeObject<Login>(resultContent);

            Preferences.Default.Set("authToken", result.authToken);
            Preferences.Default.Set("userName", username);
            await SecureStorage.Default.SetAsync("pwd", password);
            Preferences.Default.Set("loginRecNo", result.recNo);

        }
        return result;
    }

    /// <summary>
    /// Builds the token-bearing URL and returns the body whatever the status code is.
    /// </summary>
    protected async Task<string> InvokeApiGetCall(string endPoint, Dictionary<string, string> urlParameters)
    {
        string url = GetUrl(endPoint, urlParameters);
        return await InvokeApiGetCall(url);
    }

    protected async Task<string> InvokeApiPostCall(string endPoint, Dictionary<string, string> urlParameters, Object bodyObject)
    {
        string url = GetUrl(endPoint, urlParameters);
        return await InvokeApiPostCall(url, bodyObject);
    }

    private async Task<string> InvokeApiGetCall(string url)
    {
        using (var client = BaseClient())
        {
            var response = await client.GetAsync(url);
            var resultContent = await response.Content.ReadAsStringAsync();
            return resultContent;
        }
    }

    private async Task<string> InvokeApiPostCall(string url, Object bodyObject)
    {
        using (var client = BaseClient())
        {
            var response = await client.PostAsync(url, new JsonStringContent(bodyObject));

            var resultContent = await response.Content.ReadAsStringAsync();
            return resultContent;
        }
    }

    /// <summary>
    /// Example: endpoint api/x with token T and parameter id set to "a b" gives
    /// api/x?AuthToken=T&amp;id=a%20b. Keys are not escaped, and null values become empty.
    /// </summary>
    private string GetUrl(string endPoint, Dictionary<string, string> urlParameters)
    {
        StringBuilder url = new StringBuilder(endPoint);
        url.AppendFormat("?AuthToken={0}", Uri.EscapeDataString(authToken ?? ""));

        if (urlParameters == null)
            return url.ToString();

        foreach (var requestParameters in urlParameters)
        {
            url.AppendFormat("&{0}={1}", requestParameters.Key, Uri.EscapeDataString(requestParameters.Value ?? ""));
        }

        return url.ToString();
    }

    /// <summary>
    /// Only true is ever assigned to isTestMode, so the base address is the serverUrl preference or
    /// its built-in default. Relative endpoint paths resolve against this base.
    /// </summary>
    private HttpClient BaseClient()
    {
        HttpClient client = new HttpClient();
        if (isTestMode)
            client.BaseAddress = new Uri(Preferences.Default.Get("serverUrl", "http://192.168.31.132:45469/"));
        else
            client.BaseAddress = new Uri("https://go.example/");

        return client;
    }

    /// <summary>
    /// Serializes any object with Json.NET into a UTF-8 body labelled application/json.
    /// </summary>
    private class JsonStringContent : StringContent
    {
        public JsonStringContent(object obj) :
            base(JsonConvert.SerializeObject(obj), UnicodeEncoding.UTF8, "application/json")
        { }
    }


}
