/*
 * The app's calls to the Belbeza server and the coring line. Login goes through RestApiClient.Login
 * (BelbezaRepository), which keeps the token and user name in Preferences; every other call goes
 * through HttpHelper with that saved token. The server answers { status, message, list }: each call
 * gives the list as a JArray when status is "OK", else the text to show to the user. No call throws.
 */
using Belbeza.Models;
using Belbeza.Repository.Rest;
using Belbeza.Utils;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belbeza.Repositories
{
    public static class HttpApiClient
    {
        /// <summary>
        /// Device id sent with each request; set by App from the Android id.
        /// </summary>
        public static string hardwareId = "";

        /// <summary>
        /// Server databases the user can choose from, as "key - name".
        /// </summary>
        public static List<string> databaseList = new List<string> { "BZ01 - Belbeza", "BZ02 - Belbeza Test" };

        /// <summary>
        /// Key of the chosen database.
        /// </summary>
        public static string databaseId = Tools.getKeyOfText(databaseList[0]);

        // Dates stay strings (timestamps are parsed by the callers with their own format).
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static void restoreDefaultValues()
        {
            databaseId = Preferences.Default.Get("databaseId", Tools.getKeyOfText(databaseList[0]));
        }

        public static void saveDefaultValues()
        {
            Preferences.Default.Set("databaseId", databaseId);
        }

        /// <summary>
        /// Returns "" when logged in, else the message to show.
        /// </summary>
        public static async Task<string> userLogin(string id, string password)
        {
            try
            {
                Login login = await new BelbezaRepository().Login(id, password);
                if (login == null)
                {
                    return "No answer from the server";
                }
                if (!login.success)
                {
                    return Tools.isEmpty(login.Message) ? "Login refused" : login.Message;
                }
                return "";
            }
            catch (Exception ex)
            {
                return "Cannot reach the server: " + ex.Message;
            }
        }

        public static async Task<object> getBaleDataByTagIdList(List<string> tagIdList)
        {
            return await callServer(http => http.InvokeApiGetCall("api/belbeza/GetEGData", withIds("eBaleID", string.Join(",", tagIdList))));
        }

        public static object getBaleDataByInternalReferenceNumber(string irn)
        {
            return callServerAndWait(http => http.InvokeApiGetCall("api/belbeza/GetBaleDataByRefNo", withIds("lh_refno", irn)));
        }

        public static object getBaleDataByPurchaseAccount(string pacc)
        {
            return callServerAndWait(http => http.InvokeApiGetCall("api/belbeza/GetBaleDataByPurchaseAccount", withIds("lh_pcode", pacc)));
        }

        /// <summary>
        /// Gives the { sequence } of each tag the coring line accepted.
        /// </summary>
        public static object sendTagDataListToCoreLineServer(List<TestTagData> list)
        {
            return callCoreLine("api/coreline/SendTags", list.Select(t => (t.bd_ebid, t.Id)));
        }

        public static object sendTagDataListToCoreLineServer(List<CoreTagData> list)
        {
            return callCoreLine("api/coreline/SendTags", list.Select(t => (t.ScanCode, t.Id)));
        }

        /// <summary>
        /// Gives the { sequence, timestamp } of each of these tags the coring line has cored.
        /// </summary>
        public static object retrieveTagStatusFromCoreLineServer(List<TestTagData> list)
        {
            return callCoreLine("api/coreline/GetTagStatus", list.Select(t => (t.bd_ebid, t.Id)));
        }

        public static object retrieveTagStatusFromCoreLineServer(List<CoreTagData> list)
        {
            return callCoreLine("api/coreline/GetTagStatus", list.Select(t => (t.ScanCode, t.Id)));
        }

        public static object clearTagsInCoreLineServer()
        {
            return callCoreLine("api/coreline/Clear", Enumerable.Empty<(string, int)>());
        }

        private static object callCoreLine(string endPoint, IEnumerable<(string code, int sequence)> tags)
        {
            var body = tags.Select(t => new { t.code, t.sequence }).ToList();
            return callServerAndWait(http => http.InvokeApiPostCall(endPoint, withIds(null, null), body));
        }

        private static Dictionary<string, string> withIds(string key, string value)
        {
            var param = new Dictionary<string, string>();
            if (key != null)
            {
                param.Add(key, value);
            }
            param.Add("databaseId", databaseId);
            param.Add("hardwardID", hardwareId);
            return param;
        }

        /// <summary>
        /// For callers on worker threads; runs the call off any caller's context, so it cannot deadlock.
        /// </summary>
        private static object callServerAndWait(Func<HttpHelper, Task<string>> call)
        {
            return Task.Run(() => callServer(call)).GetAwaiter().GetResult();
        }

        private static async Task<object> callServer(Func<HttpHelper, Task<string>> call)
        {
            string reply;
            try
            {
                reply = await call(new HttpHelper(Preferences.Default.Get("authToken", "")));
            }
            catch (Exception ex)
            {
                return "Cannot reach the server: " + ex.Message;
            }
            try
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(reply, jsonSettings);
                if (json != null && "OK".Equals((string)json["status"]) && json["list"] is JArray list)
                {
                    return list;
                }
                string message = (string)json?["message"];
                return Tools.isEmpty(message) ? "Unexpected answer from the server" : message;
            }
            catch (Exception)
            {
                return "Unexpected answer from the server";
            }
        }
    }
}
