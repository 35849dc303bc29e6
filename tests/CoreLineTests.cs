// The core line page (CoreTagPage) as the Home page opens it, with the server stand-in and its coring line.
using Belbeza.Models;
using Belbeza.Repositories;
using Belbeza.Utils;
using Belbeza.ViewModels;
using Belbeza.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belbeza.Tests
{
    public class CoreLineTests
    {
        /// <summary>
        /// Holds the seven settings the filter page edits, in the order Current reads them, so a
        /// whole set can be compared with one Assert.Equal and varied with a with expression.
        /// </summary>
        private record Settings(bool AutoQueue, bool ConfirmQueue, bool ConfirmDelete, string TagId, string Prefix, int Min, int PageSize);

        /// <summary>
        /// No auto queue, no confirmations, no tag id pattern, an empty prefix (the picker's first
        /// entry) and 2 for both sliders; the first test's reopened list of two cored rows and its
        /// pull of two more are built on these values.
        /// </summary>
        private static readonly Settings Plain = new Settings(false, false, false, "", "", 2, 2);

        /// <summary>
        /// Reads the view model's list on the main thread and copies it, so an assertion sees one
        /// fixed membership and order even if the page updates meanwhile.
        /// </summary>
        private static List<CoreTagData> Rows() => Phone.Run(() => CoreTagPage.viewModel.TagDataList.ToList());

        /// <summary>
        /// First throws when no row has the code, so a row that is not listed fails the test at the
        /// lookup.
        /// </summary>
        private static CoreTagData Row(string code) => Rows().First(t => t.ScanCode == code);

        /// <summary>
        /// The page's handlers are given a new label whose BindingContext is the row; it is built
        /// on the main thread because it is a UI element.
        /// </summary>
        private static Element Sender(CoreTagData row) => Phone.Run(() => new Label { BindingContext = row });

        /// <summary>
        /// Reads CoreTagFilterPage's static fields, the values Save writes through the filter
        /// page's controls; the second test uses it to see what a reopened page loaded.
        /// </summary>
        private static Settings Current() => new Settings(CoreTagFilterPage.autoQueueMode, CoreTagFilterPage.confirmQueueTag,
            CoreTagFilterPage.confirmDeleteTag, CoreTagFilterPage.tagIdPattern, CoreTagFilterPage.prefixCode,
            CoreTagFilterPage.minimumCoreTags, CoreTagFilterPage.coreTagPageSize);

        private static CoreTagFilterPage OpenFilter(CoreTagPage page)
        {
            Phone.Call(page, "btnSearchFilter_Clicked");
            // The filter page may not be on top yet when Call returns, so later steps wait for it
            // here.
            Phone.Until(() => Phone.Page is CoreTagFilterPage);
            return (CoreTagFilterPage)Phone.Page;
        }

        /// <summary>Sets the filter page's fields and saves, as a user does.</summary>
        private static void Save(CoreTagPage page, Settings s)
        {
            CoreTagFilterPage filter = OpenFilter(page);
            Phone.Run(() =>
            {
                Phone.Get<Switch>(filter, "chkAutoQueue").IsToggled = s.AutoQueue;
                Phone.Get<Switch>(filter, "chkConfirmQueue").IsToggled = s.ConfirmQueue;
                Phone.Get<Switch>(filter, "chkConfirmDelete").IsToggled = s.ConfirmDelete;
                Phone.Get<Entry>(filter, "txtSearchTagId").Text = s.TagId;
                // The picker's first entry is all prefixes, so a prefix's index in rfidPrefixList
                // is shifted by one: for an empty prefix FindIndex gives -1 and the picker gets 0;
                // for the first prefix in the list it gets 1.
                Phone.Get<Picker>(filter, "cbxPrefixList").SelectedIndex = RfidTagPrefix.rfidPrefixList.FindIndex(p => p.Code == s.Prefix) + 1;
                Phone.Get<SliderTextView>(filter, "sldMinCoreTags").Value = s.Min;
                Phone.Get<SliderTextView>(filter, "sldCoreTagPageSize").Value = s.PageSize;
            });
            Phone.Call(filter, "btnSave_Clicked");
            // Waiting for the core page keeps the next step from acting on the filter page.
            Phone.Until(() => Phone.Page == page);
        }

        private static void ClearAllTags(CoreTagPage page)
        {
            Phone.Call(OpenFilter(page), "btnClearTags_Clicked");
            // Clearing leaves the filter page on top, so Back returns to the core page.
            Phone.Back();
        }

        /// <summary>
        /// Leaves for Home and taps the core tile again, so the list is loaded afresh from the
        /// database and the kept settings; callers must use the returned page, not the one they
        /// held.
        /// </summary>
        private static CoreTagPage Reopen()
        {
            Phone.Back();
            Phone.Call(Phone.Page, "btnCoreCapture_Tapped");
            Phone.Until(() => Phone.Page is CoreTagPage);
            return (CoreTagPage)Phone.Page;
        }

        /// <summary>The user pulls the list down: the platform sets IsRefreshing, which raises Refreshing.</summary>
        private static void Pull(CoreTagPage page)
        {
            Phone.Run(() => Phone.Get<RefreshView>(page, "refTagData").IsRefreshing = true);
        }

        [Fact]
        public void ScansAreQueuedSentAndCoredInQueueOrderAndTheListCanBeEdited()
        {
            CoreTagPage page = Phone.Open<CoreTagPage>("btnCoreCapture_Tapped");
            // The user's settings are read before any change and written back in finally, so the
            // next test starts from the same preferences.
            Settings saved = Phone.Run(Current);
            try
            {
                Save(page, Plain);
                // Plain settings and an emptied list, database and line make the row order and
                // counts below predictable.
                ClearAllTags(page);
                Phone.Rfid("E2000001000101", -40);
                // Sent in lower case; the next assertion expects it listed upper-cased.
                Phone.Barcode("e2000001000102");
                Phone.Rfid("E2000001C0RE03", -50);
                Phone.Rfid("E2000002000201", -60);
                Assert.Equal(new[] { "E2000001000101", "E2000001000102", "E2000001C0RE03", "E2000002000201" }, Rows().Select(t => t.ScanCode));
                // QueueOrder follows scan order, starting at 1.
                Assert.Equal(new[] { 1, 2, 3, 4 }, Rows().Select(t => t.QueueOrder));
                Assert.All(Rows(), t => Assert.Equal(CoreTagData.CoreStatus_Scanned, t.CoreStatus));
                // Bale numbers and validity arrive after the rows are listed, so the test waits
                // for them instead of asserting at once.
                Phone.Until(() => Row("E2000001000101").bd_no == "B1001-01" && Row("E2000001C0RE03").Status == CoreTagData.Status_Invalid);

                // Tapping a row shows its icons; tapping another moves them.
                CoreTagData a = Row("E2000001000101"), b = Row("E2000001000102"), c = Row("E2000001C0RE03"), d = Row("E2000002000201");
                Phone.Call(page, "ItemTapGestureRecognizer_Tapped", Sender(a));
                Assert.True(a.IsSelected && a.DeleteIconWidth > 0 && a.ViewIconWidth > 0);
                Phone.Call(page, "ItemTapGestureRecognizer_Tapped", Sender(b));
                // Selecting b clears a's selection and hides a's icons by setting their width to
                // 0.
                Assert.True(b.IsSelected && !a.IsSelected && a.DeleteIconWidth == 0);

                // Drag c: over a (above it) the mark shows from below, over d from above; dropped on d it moves below d.
                CoreTagDataListViewDir dir = Phone.Get<CoreTagDataListViewDir>(page, "dir");
                Phone.Call(page, "ItemDragGestureRecognizer_DragStarting", Sender(c));
                Assert.True(c.IsBeingDragged);
                // The second argument is a vertical position: 10 is near the top, where a sits
                // above the dragged row c, and 300 is further down, where d sits below it.
                Phone.Run(() => dir.dragDropDragOver(a, 10));
                Assert.True(a.IsBeingDraggedOverFromBelow && !a.IsBeingDraggedOverFromAbove);
                Phone.Call(page, "ItemDropGestureRecognizer_DragLeave", Sender(a));
                Assert.False(a.IsBeingDraggedOverFromBelow);
                Phone.Run(() => dir.dragDropDragOver(d, 300));
                Assert.True(d.IsBeingDraggedOverFromAbove);
                // Before the drop the order is a, b, c, d; dropping c on d gives a, b, d, c.
                Phone.Call(page, "ItemDropGestureRecognizer_Drop", Sender(d));
                Phone.Call(page, "ItemDragGestureRecognizer_DropCompleted", Sender(c));
                Assert.False(c.IsBeingDragged || d.IsBeingDraggedOverFromAbove);

                // Deleted (no confirmation): the list and the stored queue order close the gap.
                Phone.Call(page, "btnDeleteImageButton_Clicked", Sender(b));
                // The row is deleted twice; the assertions below expect only b gone and no other
                // row removed.
                Phone.Call(page, "btnDeleteImageButton_Clicked", Sender(b));
                // a, b, d, c without b.
                string[] order = { "E2000001000101", "E2000002000201", "E2000001C0RE03" };
                Assert.Equal(order, Rows().Select(t => t.ScanCode));
                // The database's not-cored list must match the page row for row in code and queue
                // order, so the renumbering after drag and delete is stored and not only shown.
                Assert.Equal(Rows().Select(t => (t.ScanCode, t.QueueOrder)), Phone.Run(() => CoreTagDataDb.getNotCoredTagDataList()).Select(t => (t.ScanCode, t.QueueOrder)));
                Assert.Equal(new[] { 1, 2, 3 }, Rows().Select(t => t.QueueOrder));

                // Queue all, then the line takes them and cores one per status request, in queue order.
                Phone.Call(page, "btnQueueTagList_Clicked");
                // Queueing moves every row off Scanned at once, before the line has answered.
                Assert.All(Rows(), t => Assert.NotEqual(CoreTagData.CoreStatus_Scanned, t.CoreStatus));
                List<string> cored = new List<string>();
                bool sawSent = false;
                // Polled every 100 ms for up to 90 s; each pass adds codes the first time they are
                // seen cored and notes any row seen as Sent. The line cores the first uncored tag
                // it holds on each status request, so the order cored reflects the order the rows
                // were sent.
                Phone.Until(() =>
                {
                    foreach (CoreTagData t in CoreTagPage.viewModel.TagDataList)
                    {
                        sawSent |= t.CoreStatus == CoreTagData.CoreStatus_Sent;
                        if (t.CoreStatus == CoreTagData.CoreStatus_Cored && !cored.Contains(t.ScanCode))
                        {
                            cored.Add(t.ScanCode);
                        }
                    }
                    return cored.Count == 3;
                }, 90);
                Assert.True(sawSent);
                Assert.Equal(order, cored);
                List<CoreTagData> stored = Phone.Run(() => CoreTagDataDb.getTagDataListByCoreStatus(CoreTagData.CoreStatus_Cored, 10));
                // Stored cored rows come back newest first, the reverse of the queue order, with
                // strictly falling CoreTime.
                Assert.Equal(Enumerable.Reverse(order), stored.Select(t => t.ScanCode));
                Assert.True(stored[0].CoreTime > stored[1].CoreTime && stored[1].CoreTime > stored[2].CoreTime);
                // A SentTime of DateTime.MaxValue would mean the row was never marked sent.
                Assert.All(stored, t => Assert.NotEqual(DateTime.MaxValue, t.SentTime));
                Assert.Empty(Phone.Run(() => CoreTagDataDb.getNotCoredTagDataList()));

                // Reopened: the last two cored rows; a pull loads two more, scrolling down keeps them, scrolling up trims them.
                page = Reopen();
                // With Plain settings the reopened page shows only the last two cored rows.
                Assert.Equal(order.Skip(1), Rows().Select(t => t.ScanCode));
                Pull(page);
                // The pull asks for two more, but only one older cored row exists, so the list
                // grows to three.
                Assert.Equal(order, Rows().Select(t => t.ScanCode));
                // A downward scroll (positive VerticalDelta) keeps the extra row; an upward one at
                // the top trims the list back to two.
                Phone.Call(page, "lstTagData_Scrolled", null, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 1, LastVisibleItemIndex = 2, VerticalDelta = 20 });
                Assert.Equal(3, Rows().Count);
                Phone.Call(page, "lstTagData_Scrolled", null, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 0, LastVisibleItemIndex = 2, VerticalDelta = -20 });
                Assert.Equal(order.Skip(1), Rows().Select(t => t.ScanCode));

                // Cleared after a pull: a new scan stays listed when the list is scrolled up.
                Pull(page);
                ClearAllTags(page);
                Phone.Rfid("E2000001000101", -40);
                // After the clear, scrolling up at the top must not trim the one row scanned
                // since.
                Phone.Call(page, "lstTagData_Scrolled", null, new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = 0, LastVisibleItemIndex = 0, VerticalDelta = -20 });
                Assert.Single(Rows());
            }
            finally
            {
                // Restores the user's settings on the page then on top.
                Save((CoreTagPage)Phone.Page, saved);
            }
        }

        [Fact]
        public void SettingsAreKeptAndUsedAndClearAllEmptiesListDatabaseAndLine()
        {
            CoreTagPage page = Phone.Open<CoreTagPage>("btnCoreCapture_Tapped");
            Settings saved = Phone.Run(Current);
            try
            {
                Save(page, Plain);
                ClearAllTags(page);
                // Both confirmations on, pattern "*aa*", prefix E2000001, minimum 3 and page size
                // 4.
                Settings confirming = new Settings(false, true, true, "*aa*", "E2000001", 3, 4);
                Save(page, confirming);

                // Kept: the reopened page reads them back and the filter page shows them.
                page = Reopen();
                // The tag id pattern is kept upper-cased; every other field reads back unchanged.
                Assert.Equal(confirming with { TagId = "*AA*" }, Phone.Run(Current));
                CoreTagFilterPage filter = OpenFilter(page);
                Phone.Run(() =>
                {
                    Assert.True(Phone.Get<Switch>(filter, "chkConfirmQueue").IsToggled && Phone.Get<Switch>(filter, "chkConfirmDelete").IsToggled);
                    Assert.False(Phone.Get<Switch>(filter, "chkAutoQueue").IsToggled);
                    Assert.Equal("*AA*", Phone.Get<Entry>(filter, "txtSearchTagId").Text);
                    // E2000001 is the list's first prefix, so the picker shows index 1.
                    Assert.Equal(1, Phone.Get<Picker>(filter, "cbxPrefixList").SelectedIndex);
                    Assert.Equal(3, Phone.Get<SliderTextView>(filter, "sldMinCoreTags").Value);
                    Assert.Equal(4, Phone.Get<SliderTextView>(filter, "sldCoreTagPageSize").Value);
                });
                Phone.Back();

                // A kept prefix that is no longer offered saves as all prefixes.
                Preferences.Default.Set("rfidCoreFilterPrefixCode", "E2000009");
                page = Reopen();
                Phone.Call(OpenFilter(page), "btnSave_Clicked");
                Phone.Until(() => Phone.Page == page);
                Assert.Equal("", CoreTagFilterPage.prefixCode);
                // The confirming settings are saved again so the steps below run with the E2000001
                // prefix.
                Save(page, confirming);

                // Used: queue all and delete wait for a confirmation; the reopened list follows tag id and prefix.
                foreach (string code in new[] { "E2000001AAA1", "E2000002AAA2", "E2000001BBB3" })
                {
                    Phone.Rfid(code, -50);
                }
                Phone.Call(page, "btnQueueTagList_Clicked");
                Phone.Call(page, "btnDeleteImageButton_Clicked", Sender(Row("E2000001AAA1")));
                // Both queue all and delete wait for a confirmation the test never gives, so all
                // three rows stay Scanned and none is deleted.
                Assert.Equal(3, Rows().Count(t => t.CoreStatus == CoreTagData.CoreStatus_Scanned));
                page = Reopen();
                // Only E2000001AAA1 contains AA and has the E2000001 prefix; E2000002AAA2 has
                // another prefix and E2000001BBB3 has no AA.
                Assert.Equal(new[] { "E2000001AAA1" }, Rows().Select(t => t.ScanCode));

                // Auto queue: saving queues the scanned rows, a new scan is queued at once; a pull adds the page size.
                Save(page, confirming with { AutoQueue = true, ConfirmQueue = false, ConfirmDelete = false });
                // With auto queue on, saving the settings queues the row that was still Scanned.
                Assert.NotEqual(CoreTagData.CoreStatus_Scanned, Row("E2000001AAA1").CoreStatus);
                Phone.Rfid("E2000001AAA4", -50);
                Assert.NotEqual(CoreTagData.CoreStatus_Scanned, Row("E2000001AAA4").CoreStatus);
                Pull(page);
                // A pull with page size 4 raises the requested extra count by 4.
                Assert.Equal(4, CoreTagPage.viewModel.totalExtraCoreTagRequested);
                Phone.Until(() => CoreTagPage.viewModel.TagDataList.Count(t => t.CoreStatus == CoreTagData.CoreStatus_Cored) == 2, 60);

                // The rows the filter hides were queued too: they are sent and cored, and the reopened list shows none of them.
                Phone.Until(() => CoreTagDataDb.getNotCoredTagDataList(false).Count == 0);
                page = Reopen();
                Assert.Equal(new[] { "E2000001AAA1", "E2000001AAA4" }, Rows().Select(t => t.ScanCode));

                // Clear All Tags: list, database and coring line are empty.
                List<CoreTagData> cored = Phone.Run(() => CoreTagDataDb.getTagDataListByCoreStatus(CoreTagData.CoreStatus_Cored, 10));
                // Before the clear, the line's status answer for the stored cored rows holds two
                // entries.
                Assert.Equal(2, Assert.IsType<JArray>(HttpApiClient.retrieveTagStatusFromCoreLineServer(cored)).Count);
                ClearAllTags(page);
                Assert.Empty(Rows());
                // After the clear the same request finds none of the rows on the line, so the
                // answer is an empty array.
                Assert.Empty(Assert.IsType<JArray>(HttpApiClient.retrieveTagStatusFromCoreLineServer(cored)));
                // Saving Plain first leaves the database queries below with no tag id or prefix
                // filter.
                Save(page, Plain);
                Phone.Run(() =>
                {
                    Assert.Empty(CoreTagDataDb.getNotCoredTagDataList());
                    Assert.Empty(CoreTagDataDb.getTagDataListByCoreStatus(CoreTagData.CoreStatus_Cored, 10));
                });
            }
            finally
            {
                // Restores the user's settings on the page then on top.
                Save((CoreTagPage)Phone.Page, saved);
            }
        }
    }
}
