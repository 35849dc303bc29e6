/*
 * Builds token-bearing URLs and runs GET or POST calls, returning the raw response body as text.
 * The token is fixed at construction and always comes first in the query string; further
 * parameters follow in dictionary order. Each request uses a new HttpClient that is disposed after
 * the body is read. Status codes are not checked, so error replies come back as ordinary text for
 * callers to parse.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace Belbeza.Repository.Rest
{
    internal class HttpHelper
    {
        /// <summary>
        /// isTestMode starts true and nothing here changes it, so the base address is the serverUrl
        /// preference or its built-in default.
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

        private string _authToken = null;
        private bool isTestMode = true;

        public HttpHelper(string authToken)
        {
            _authToken = authToken;
        }

        /// <summary>
        /// Example: endpoint api/belbeza/GetEGData with eBaleID=E1 becomes
        /// api/belbeza/GetEGData?AuthToken=...&amp;eBaleID=E1, which resolves against the base
        /// address.
        /// </summary>
        public async Task<string> InvokeApiGetCall(string endPoint, Dictionary<string, string> urlParameters)
        {
            string url = GetUrl(endPoint, urlParameters);
            return await InvokeApiGetCall(url);
        }

        public async Task<string> InvokeApiPostCall(string endPoint, Dictionary<string, string> urlParameters, Object bodyObject)
        {
            string url = GetUrl(endPoint, urlParameters);
            return await InvokeApiPostCall(url, bodyObject);
        }

        private async Task<string> InvokeApiGetCall(string url)
        {
            using (HttpClient client = BaseClient())
            {
                HttpResponseMessage response = await client.GetAsync(url);
                string resultContent = await response.Content.ReadAsStringAsync();
                return resultContent;
            }
        }

        private async Task<string> InvokeApiPostCall(string url, Object bodyObject)
        {
            using (HttpClient client = BaseClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, new JsonStringContent(bodyObject));

                string resultContent = await response.Content.ReadAsStringAsync();
                return resultContent;
            }
        }

        /// <summary>
        /// A null token or a null value is sent as an empty string; values are escaped, keys are
        /// not.
        /// </summary>
        private string GetUrl(string endPoint, Dictionary<string, string> urlParameters)
        {
            StringBuilder url = new StringBuilder(endPoint);
            url.AppendFormat("?AuthToken={0}", Uri.EscapeDataString(_authToken ?? ""));

            if (urlParameters == null)
                return url.ToString();

            foreach (var requestParameters in urlParameters)
            {
                url.AppendFormat("&{0}={1}", requestParameters.Key, Uri.EscapeDataString(requestParameters.Value ?? ""));
            }

            return url.ToString();
        }


        /// <summary>
        /// The body is the Json.NET text of the object, encoded as UTF-8 and labelled
        /// application/json.
        /// </summary>
        private class JsonStringContent : StringContent
        {
            public JsonStringContent(object obj) :
                base(JsonConvert.SerializeObject(obj), UnicodeEncoding.UTF8, "application/json")
            { }
        }

    }
}
