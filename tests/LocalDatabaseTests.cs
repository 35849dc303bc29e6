/*
 * Checks what the app keeps in its local database. On the bale scan page a code scanned
 * repeatedly, in any case and from barcode, RFID or typed entry, is listed and stored once and is
 * still there after the page is reopened. Saving the scan filter rebuilds the list, and Clear
 * empties both list and database. A row opens its details from the scan page and from the core
 * page, and the Settings page's reset empties every tag table.
 */
using Belbeza.Models;
using Belbeza.Utils;
using Belbeza.Views;
using Xunit;

namespace Belbeza.Tests
{
    /// <summary>
    /// The tests do not empty the database first, so their assertions look only at the codes each
    /// test scans.
    /// </summary>
    public class LocalDatabaseTests
    {
        private static List<ScanTagData> Listed() => Phone.Run(() => ScanTagPage.viewModel.TagDataList.ToList());

        private static void TypeId(ScanTagPage page, string id)
        {
            Phone.Run(() => Phone.Get<Entry>(page, "txtManualRFID").Text = id);
            // Presses the check button for what was typed; "db4002" is listed as E2000001DB4002,
            // and an empty entry adds no row.
            Phone.Call(page, "bntCheckData_Clicked");
        }

        private static void SaveScanFilter(ScanTagPage page, string pattern, int prefixIndex)
        {
            Phone.Call(page, "btnSearchFilter_Clicked");
            Phone.Until(() => Phone.Page is ScanTagFilterPage);
            ScanTagFilterPage filter = (ScanTagFilterPage)Phone.Page;
            Phone.Run(() =>
            {
                Phone.Get<Entry>(filter, "txtSearchTagId").Text = pattern;
                // Index 0 is all prefixes; index 1 is the first prefix in the list.
                Phone.Get<Picker>(filter, "cbxPrefixList").SelectedIndex = prefixIndex;
            });
            Phone.Call(filter, "btnSave_Clicked");
            Phone.Until(() => Phone.Page == page);
        }

        [Fact]
        public void BaleScanListsEachCodeOnceAndKeepsTheRows()
        {
            ScanTagPage page = Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            Phone.Barcode("db4bar1");
            // Scanned twice, first at -60 and then at -40; the row keeps -40, the later reading.
            Phone.Rfid("E2000001DB4001", -60);
            TypeId(page, "db4002");
            Phone.Rfid("E2000001DB4001", -40);
            // The same barcode upper-cased, so it must not add a second row.
            Phone.Barcode("DB4BAR1");
            TypeId(page, "");

            string[] codes = { "DB4BAR1", "E2000001DB4001", "E2000001DB4002" };
            Assert.All(codes, code => Assert.Single(Listed(), t => t.ScanCode == code));
            Assert.Equal(-40, Listed().First(t => t.ScanCode == "E2000001DB4001").RfidTagRssi);
            // Exactly three DB4 rows, so the empty entry added none.
            Assert.Equal(3, Listed().Count(t => t.ScanCode.Contains("DB4")));

            Phone.Back();
            Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            Assert.All(codes, code => Assert.Single(Listed(), t => t.ScanCode == code));
            // An empty pattern and an empty prefix read back every stored row, and each code must
            // be stored once.
            List<string> stored = Phone.Run(() => ScanTagDataDb.searchScanTagDataByFilter("", "").Select(t => t.ScanCode).ToList());
            Assert.All(codes, code => Assert.Single(stored, code));
        }

        [Fact]
        public void BaleScanFilterRebuildsTheListAndClearEmptiesIt()
        {
            ScanTagPage page = Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            try
            {
                Phone.Rfid("E2000001DB5001", -50);
                Phone.Rfid("E2000001DB5102", -50);
                Phone.Rfid("E2000002DB5003", -50);

                // Pattern "db50" with the first prefix keeps only E2000001DB5001: E2000001DB5102
                // lacks DB50 and E2000002DB5003 has another prefix.
                SaveScanFilter(page, "db50", 1);
                Assert.Equal(new[] { "E2000001DB5001" }, Listed().Select(t => t.ScanCode));

                Phone.Call(page, "btnSearchFilter_Clicked");
                Phone.Until(() => Phone.Page is ScanTagFilterPage);
                Phone.Call(Phone.Page, "btnClearTags_Clicked");
                Assert.Empty(Listed());
                // Clearing empties the database too, not only the list.
                Assert.Empty(Phone.Run(() => ScanTagDataDb.searchScanTagDataByFilter("", "")));
                Phone.Back();
            }
            finally
            {
                // Saves an empty pattern and all prefixes so later tests list every row.
                SaveScanFilter(page, "", 0);
            }
        }

        private static void DetailsOf<T>(Action open) where T : Page
        {
            open();
            Phone.Until(() => Phone.Page is T);
            T details = (T)Phone.Page;
            // Whichever page opens them, the details must show the same bale number, description
            // and status for code E2000001000103.
            Assert.Equal(new[] { "B1001-03", "Merino wool 21 micron", "Valid Tag" },
                Phone.Run(() => new[] { "labBaleNo", "labDescription", "labStatus" }.Select(l => Phone.Get<Label>(details, l).Text)));
            Phone.Back();
        }

        [Fact]
        public void ARowOpensItsDetails()
        {
            ScanTagPage scan = Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            Phone.Rfid("E2000001000103", -50);
            // Details are opened only once the lookup has marked the row Valid, so the status
            // label can be checked.
            Phone.Until(() => ScanTagPage.viewModel.TagDataList.Any(t => t.ScanCode == "E2000001000103" && t.Status == ScanTagData.Status_Valid));
            ScanTagData row = Listed().First(t => t.ScanCode == "E2000001000103");
            DetailsOf<ScanTagDetailsPage>(() => Phone.Call(scan, "ItemSwipeViewFocusItem_Invoked", Phone.Run(() => new SwipeItem { BindingContext = row })));

            CoreTagPage core = Phone.Open<CoreTagPage>("btnCoreCapture_Tapped");
            Phone.Rfid("E2000001000103", -50);
            Phone.Until(() => CoreTagPage.viewModel.TagDataList.Any(t => t.ScanCode == "E2000001000103" && t.Status == CoreTagData.Status_Valid));
            CoreTagData coreRow = Phone.Run(() => CoreTagPage.viewModel.TagDataList.First(t => t.ScanCode == "E2000001000103"));
            // The core page opens the same details through the row's view button.
            DetailsOf<CoreTagDetailsPage>(() => Phone.Call(core, "btnViewImageButton_Clicked", Phone.Run(() => new Button { BindingContext = coreRow })));
        }

        [Fact]
        public void ResetLocalDataEmptiesTheDatabase()
        {
            Phone.Open<ScanTagPage>("btnSearchTag_Tapped");
            Phone.Barcode("DB10BAR");
            Phone.Run(() =>
            {
                // Fills the core and test tag tables directly, so the reset can be checked against
                // every table.
                CoreTagDataDb.addScannedTagData("E2000001DB1001", -50, false);
                TestTagDataDb.insertTagData(new TestTagData());
            });

            // The Settings tile opens from Home, so the reset runs after leaving the scan page.
            Phone.Call(Phone.Open<SettingsPage>("btnSettings_Tapped"), "btnResetDatabase_Clicked");
            Phone.Run(() =>
            {
                Assert.Empty(ScanTagDataDb.searchScanTagDataByFilter("", ""));
                Assert.Empty(CoreTagDataDb.getNotCoredTagDataList());
                Assert.Empty(CoreTagDataDb.getTagDataListByCoreStatus(CoreTagData.CoreStatus_Cored, 100));
                Assert.Empty(TestTagDataDb.getAllTagDataList());
            });
        }
    }
}
