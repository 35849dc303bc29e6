/*
 * Exercises login, server lookups and HTTP error handling through the running app's pages,
 * preferences and the repository gateway. Login is driven through the page's entries and
 * Button_Clicked, and the result is read from Phone.Page and the stored preferences. The scan test
 * shows that an unknown code is marked invalid and then leaves the list of codes still waiting for
 * a lookup, so it is not fetched again. The error test changes the server URL and token in
 * preferences and restores them in a finally block before its last call.
 */
using Belbeza.Models;
using Belbeza.Repositories;
using Belbeza.Repository.Sql;
using Belbeza.Utils;
using Belbeza.Views;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belbeza.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Reaches the home page through LoginHome, then logs out and waits for the login page, so
        /// every caller starts from a fresh LoginPage.
        /// </summary>
        private static LoginPage loggedOut()
        {
            Phone.Call(Phone.LoginHome(), "btnLogout_Tapped");
            Phone.Until(() => Phone.Page is LoginPage);
            return (LoginPage)Phone.Page;
        }

        private static void typeLogin(LoginPage page, string id, string password, bool remember = true)
        {
            // All three fields are set in one Phone.Run call, so the page never sees only some of
            // them changed.
            Phone.Run(() =>
            {
                Phone.Get<Entry>(page, "txtLoginId").Text = id;
                Phone.Get<Entry>(page, "txtPassword").Text = password;
                Phone.Get<CheckBox>(page, "chkRememberMe").IsChecked = remember;
            });
        }

        [Fact]
        public void LoginChecksInputAndCredentialsAndRemembersThem()
        {
            LoginPage page = loggedOut();
            // an empty id or password is refused before anything is kept or sent
            foreach ((string id, string password) in new[] { ("", "clerk123"), ("clerk", "") })
            {
                typeLogin(page, id, password);
                Phone.Call(page, "Button_Clicked");
                Assert.Same(page, Phone.Page);
                // The id "clerk" is never saved, so the refused attempt stored nothing.
                Assert.NotEqual("clerk", Phone.Run(() => Preferences.Default.Get("UserName", "")));
            }

            typeLogin(page, "admin", "wrong");
            Phone.Call(page, "Button_Clicked");
            // The wrong password is checked only after the activity indicator stops, so the page
            // is compared once the server has replied.
            Phone.Until(() => !Phone.Get<ActivityIndicator>(page, "defaultActivityIndicator").IsRunning);
            Assert.Same(page, Phone.Page);

            // Both values of "remember me" are tried, each followed by a logout, so the second
            // login runs from a fresh login page.
            foreach (bool remember in new[] { false, true })
            {
                typeLogin(page, "admin", "admin123", remember);
                Phone.Call(page, "Button_Clicked");
                Phone.Until(() => Phone.Page is HomePage);
                Assert.Equal("Hi admin", Phone.Run(() => Phone.Get<Label>(Phone.Page, "lblTitle").Text));
                // Under either choice, nothing is kept under the "pwd" key.
                Assert.False(Preferences.Default.ContainsKey("pwd"));
                Phone.Call(Phone.Page, "btnLogout_Tapped");
                Phone.Until(() => Phone.Page is LoginPage);
                page = (LoginPage)Phone.Page;
                // Calling the Loaded handler by hand refills the fields: the id always comes back,
                // and the password only when "remember me" was ticked, so false gives "" and true
                // gives "admin123".
                Phone.Call(page, "ContentPage_Loaded");
                string expected = remember ? "admin123" : "";
                Phone.Until(() => Phone.Get<Entry>(page, "txtLoginId").Text == "admin" && Phone.Get<Entry>(page, "txtPassword").Text == expected);
            }
        }

        [Fact]
        public void ScannedCodesAreLookedUpOnTheServerOnce()
        {
            ScanTagPage page = Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            // The list is cleared first so the title count below covers only these two scans.
            Phone.Run(() => ScanTagPage.viewModel.clear());
            Phone.Rfid("E2000001000101", -40);
            Phone.Rfid("E2000002999999", -40);

            Phone.Until(() => ScanTagPage.viewModel.TagDataList.Any(t => t.ScanCode == "E2000001000101" && t.Status == ScanTagData.Status_Valid));
            ScanTagData known = Phone.Run(() => ScanTagPage.viewModel.TagDataList.First(t => t.ScanCode == "E2000001000101"));
            Assert.Equal("B1001-01", known.bd_no);
            Assert.Equal("Merino wool 19 micron", known.bh_descp);
            // Of the two scanned codes only the known one has a server match, which gives "2 tags
            // 1 verified".
            Phone.Until(() => Phone.Get<Label>(page, "labTitle").Text.StartsWith("2 tags 1 verified"));

            // Left and opened again while a fetch round waits: the first page's loop ends.
            Phone.ReopenMidRound<ScanTagPage>("btnSearchTag_Tapped", ScanTagPage.viewModel);

            Phone.Until(() => ScanTagDataDb.findTagDataByScanCode("E2000002999999").Status == ScanTagData.Status_Invalid);
            // Once marked invalid, the unknown code is no longer in the list waiting for a lookup,
            // so it is asked for only once.
            Assert.DoesNotContain("E2000002999999", Phone.Run(() => ScanTagDataDb.getNotFetchedTagCodeList()));
        }

        [Fact]
        public async Task RepositoryGatewayReadsUsersAndBalesOverHttp()
        {
            Phone.LoginHome();
            string token = Preferences.Default.Get("authToken", "");
            // The gateway is built with the token from the login, which is its only credential
            // here.
            BelbezaRepositoryGateway gateway = new BelbezaRepositoryGateway(new DbContextOptionsBuilder<BelbezaContext>(), token);

            List<Login> users = await gateway.Login.GetUserList();
            Assert.Equal(new[] { "admin", "clerk" }, users.Select(u => u.userName));
            // The user list comes back with every password null.
            Assert.All(users, u => Assert.Null(u.password));

            // Codes are sent as one comma-joined string; the unknown code adds no row, so one bale
            // comes back.
            List<EBaleData> bales = await gateway.Json.GetEquipmentList("E2000001000101,UNKNOWN", HttpApiClient.hardwareId);
            Assert.Equal("B1001-01", Assert.Single(bales).bd_no);
        }

        [Fact]
        public async Task RefusedOrUnreachableServerGivesMessages()
        {
            Phone.LoginHome();
            string url = Preferences.Default.Get("serverUrl", "");
            string token = Preferences.Default.Get("authToken", "");
            try
            {
                Assert.Equal("Invalid login id or password", await HttpApiClient.userLogin("admin", "wrong"));

                // A token the server never issued makes the read calls return a message string
                // rather than JSON.
                Preferences.Default.Set("authToken", "not-issued");
                Assert.Contains("log in", Assert.IsType<string>(HttpApiClient.getBaleDataByInternalReferenceNumber("IRN1001")));
                Assert.IsType<string>(await HttpApiClient.getBaleDataByTagIdList(new List<string> { "E2000001000101" }));

                // Port 1 on the loopback address gives a server that cannot be reached.
                Preferences.Default.Set("serverUrl", "http://127.0.0.1:1/");
                Assert.StartsWith("Cannot reach the server", await HttpApiClient.userLogin("admin", "admin123"));
                Assert.StartsWith("Cannot reach the server", Assert.IsType<string>(HttpApiClient.clearTagsInCoreLineServer()));
            }
            finally
            {
                Preferences.Default.Set("serverUrl", url);
                Preferences.Default.Set("authToken", token);
                Preferences.Default.Set("userName", "admin");
            }
            // With the settings restored, the same kind of call returns a JArray again.
            Assert.IsType<JArray>(HttpApiClient.getBaleDataByPurchaseAccount("PA01"));
        }
    }
}
