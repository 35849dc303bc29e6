/*
 * Drives the receive page through the Phone helper, searching by reference number or account,
 * pairing scanned RFID or barcode codes to bales and queuing them. The static view model is read
 * and changed only through Phone.Run, and the local helpers build on each other: rows takes a list
 * copy, row picks one bale from it and selected reads the current choice. Each fact opens the page
 * first, then waits with Phone.Until for the asynchronous search to fill six rows before it scans.
 */
using Belbeza.Models;
using Belbeza.Utils;
using Belbeza.Views;
using Xunit;

namespace Belbeza.Tests
{
    public class ReceiveTests
    {
        /// <summary>
        /// ToList takes a copy, so the assertions see one state of the list even if later updates
        /// change it.
        /// </summary>
        private static List<TestTagData> rows => Phone.Run(() => TestTagPage.viewModel.TagDataList.ToList());

        private static TestTagData selected => Phone.Run(() => TestTagPage.viewModel.SelectedTagData);

        /// <summary>
        /// Single throws unless exactly one loaded bale has that number, so a missing or repeated
        /// bale fails at once.
        /// </summary>
        private static TestTagData row(string baleNo) => rows.Single(t => t.bd_no == baleNo);

        /// <summary>
        /// The entry text is set inside Phone.Run and only then is the click handler called, so the
        /// handler reads the new text.
        /// </summary>
        private static void search(TestTagPage page, string entry, string button, string text)
        {
            Phone.Run(() => Phone.Get<Entry>(page, entry).Text = text);
            Phone.Call(page, button);
        }

        private static void swipe(TestTagPage page, TestTagData tag)
        {
            // A SwipeView is built only to carry the bale as its BindingContext, which the swipe
            // handler uses to choose the bale.
            SwipeView view = Phone.Run(() => new SwipeView { BindingContext = tag });
            Phone.Call(page, "ItemSwipeView_SwipeStarted", view);
        }

        [Fact]
        public void ReceiveFindsPairsAndQueuesBales()
        {
            TestTagPage page = Phone.Open<TestTagPage>("btnReceive_Tapped");
            bool offMainThread = false;
            // The handler ORs in the result, so one change raised off the main thread leaves the
            // flag true for the rest of the run.
            Phone.Run(() => TestTagPage.viewModel.TagDataList.CollectionChanged += (s, e) => offMainThread |= !MainThread.IsMainThread);

            search(page, "txtSearchByIrn", "btnSearchByIrn_Clicked", "IRN1001");
            // Both conditions are needed: the count shows the search has finished, and B1001-05
            // shows where the selection starts.
            Phone.Until(() => TestTagPage.viewModel.totalTags == 6 && TestTagPage.viewModel.SelectedTagData?.bd_no == "B1001-05");
            Assert.False(offMainThread);
            Assert.All(rows, t => Assert.Equal("IRN1001", t.lh_refno));
            Assert.True(row("B1001-05").IsSelected);
            Phone.Until(() => Phone.Get<Label>(page, "labTitle").Text.StartsWith("6 bales"));

            // The scan pairs the selected B1001-05 with the code and moves the selection to the
            // next bale, B1001-06.
            Phone.Rfid("E2000002000905", -40);
            Assert.Equal("E2000002000905", row("B1001-05").bd_ebid);
            Assert.Equal(TestTagData.TestStatus_Paired, row("B1001-05").Status);
            Assert.Equal("B1001-06", selected.bd_no);

            Phone.Barcode("000906");
            // A typed or scanned short code gets the default prefix, so "000906" is stored as that
            // prefix followed by "000906".
            Assert.Equal(RfidTagPrefix.defaultRfidTagPrefix.Code + "000906", row("B1001-06").bd_ebid);

            // Left and opened again while a fetch round waits: the first page's loop ends.
            page = Phone.ReopenMidRound<TestTagPage>("btnReceive_Tapped", TestTagPage.viewModel);

            // With confirmation off, the queue button acts without asking first.
            Phone.Run(() => Phone.Get<Switch>(page, "chkConfirmQueue").IsToggled = false);
            Phone.Call(page, "btnQueueTagList_Clicked");
            // Statuses are compared with >=, so a bale that has already moved past queued also
            // passes.
            Assert.All(rows, t => Assert.True(t.Status >= TestTagData.TestStatus_Queued));
            Phone.Until(() => TestTagPage.viewModel.TagDataList.All(t => t.Status == TestTagData.TestStatus_Cored), 120);
            // Reading the database as well checks that the cored status was saved, not only shown
            // in the list.
            Assert.All(TestTagDataDb.getAllTagDataList(), t => Assert.Equal(TestTagData.TestStatus_Cored, t.Status));

            search(page, "txtSearchByPacc", "btnSearchByPacc_Clicked", "PA02");
            Phone.Until(() => TestTagPage.viewModel.totalTags == 6 && TestTagPage.viewModel.TagDataList.Any(t => t.bd_no == "B1002-01"));
            Assert.All(rows, t => Assert.Equal("PA02", t.lh_pcode));
            // The selection made before the account search is kept across the new result.
            Assert.True(row("B1001-06").IsSelected);

            // A blank or empty search leaves the list as it was: six rows, and six rows in the
            // database.
            search(page, "txtSearchByIrn", "btnSearchByIrn_Clicked", " ");
            search(page, "txtSearchByPacc", "btnSearchByPacc_Clicked", "");
            Assert.Equal(6, rows.Count);
            Assert.Equal(6, TestTagDataDb.getAllTagDataList().Count);
        }

        [Fact]
        public void ScanPairingRules()
        {
            TestTagPage page = Phone.Open<TestTagPage>("btnReceive_Tapped");
            search(page, "txtSearchByIrn", "btnSearchByIrn_Clicked", "IRN1002");
            Phone.Until(() => TestTagPage.viewModel.totalTags == 6 && TestTagPage.viewModel.SelectedTagData?.bd_no == "B1002-04");

            // nothing selected: the scan selects the bale it matches
            Phone.Run(() => TestTagPage.viewModel.SelectedTagData = null);
            Phone.Rfid("E2000002000201", -50);
            Assert.Equal("B1002-01", selected.bd_no);
            // The RSSI passed with the scan, -50, is stored on the matched row.
            Assert.Equal(-50, row("B1002-01").RfidTagRssi);

            // unpaired bale selected, code of another bale: that bale is selected, nothing paired
            swipe(page, row("B1002-04"));
            Assert.True(row("B1002-04").IsSelected);
            Phone.Barcode("000203");
            Assert.Equal("B1002-03", selected.bd_no);
            Assert.False(row("B1002-04").IsSelected);
            Assert.Equal("", row("B1002-04").bd_ebid);

            // auto queue: pairing queues the bale at once
            Phone.Run(() => Phone.Get<Switch>(page, "chkAutoQueue").IsToggled = true);
            // The same unpaired bale is selected again, this time with auto queue on.
            swipe(page, row("B1002-04"));
            Phone.Rfid("E2000002000904", -45);
            Assert.Equal("E2000002000904", row("B1002-04").bd_ebid);
            Assert.True(row("B1002-04").Status >= TestTagData.TestStatus_Queued);
            Assert.Equal("B1002-05", selected.bd_no);
        }
    }
}
