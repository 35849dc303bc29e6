/*
 * Holds one bale's server record and its scan signal. The two subclasses add storage keys and UI
 * state, and raise change notifications so bound views update. BaleData keeps the record both as
 * parsed properties and as the JsonData text: readBaleDataFromJson fills both, and initData
 * rebuilds the properties from JsonData. Setting ScanCode splits the full code into Prefix and
 * TagId through setPrefixType, and the static filter helpers compare those two parts with a user
 * pattern. CoreTagData adds a stage whose setter derives text, icon, colour, display time and drag
 * permissions, so each stage's timestamp must be set before the stage itself. Every notification
 * goes through OnPropertyChanged, which raises it on the main thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Belbeza.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Belbeza.Models
{
    /// <summary>
    /// Base bale data.
    /// </summary>
    public class BaleData : INotifyPropertyChanged
    {
        #region Bale status -- This corresponds to list_status_icon
        /// <summary>
        /// Bale status is Not Checked
        /// </summary>
        public const int Status_NotFetched = 0;

        /// <summary>
        /// Bale status is Checked and entries is valid when getting json
        /// </summary>
        public const int Status_Valid = 1;

        /// <summary>
        /// Bale status is Checked and entries is invalid when getting json
        /// </summary>
        public const int Status_Invalid = 2;
        #endregion

        #region DB fields
        /// <summary>
        /// Stored column holding the prefix code that setPrefixType split off the scan code; empty
        /// when no prefix matched.
        /// </summary>
        [Indexed]
        public string Prefix { get; set; }

        /// <summary>
        /// Stored column holding the scan code without its prefix, or the whole scan code when no
        /// prefix matched; matchFilter tests it against the tag id pattern.
        /// </summary>
        [Indexed]
        public string TagId { get; set; }

        /// <summary>
        /// Stored column holding the whole record as JSON text. It is the only stored copy of the
        /// bale fields, which are all [Ignore] and are rebuilt from it by initData.
        /// </summary>
        public string JsonData { get; set; }

        /// <summary>
        /// Backing field for Status; the public Status setter also derives StatusText and
        /// StatusColor from it.
        /// </summary>
        int status;
        #endregion

        #region Bale data
        /// <summary>
        /// Last RSSI in dBm; it starts at 0 and the constructor sets it to -100.
        /// </summary>
        private double rfidTagRssiValue;
        /// <summary>
        /// Cached result of rssiToDistance, recomputed only when RfidTagRssi changes.
        /// </summary>
        private int rfidTagDistanceValue;
        #endregion

        #region Accessors

        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                // Any value other than the three constants falls into the default branch and shows
                // as an invalid tag, the same as Status_Invalid.
                status = value;
                switch (status)
                {
                    case Status_NotFetched:
                        StatusText = "Unknown Tag";
                        StatusColor = Colors.DimGrey;
                        break;
                    case Status_Valid:
                        StatusText = "Valid Tag";
                        StatusColor = Colors.Black;
                        break;
                    default:
                        StatusText = "Invalid Tag";
                        StatusColor = Colors.DimGrey;
                        break;
                }
                // All three names are raised because StatusText and StatusColor have private
                // setters that never notify on their own.
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        /// <summary>
        /// Returns a text to know the status of the bale
        /// </summary>
        [Ignore]
        public string StatusText { get; private set; }

        /// <summary>
        /// Returns the color by status
        /// </summary>
        [Ignore]
        public Color StatusColor { get; private set; }

        /// <summary>
        /// RFID tag detected RSSI (in dBm)
        /// </summary>
        [Ignore]
        public double RfidTagRssi
        {
            get
            {
                return rfidTagRssiValue;
            }
            set
            {
                // Equal readings are ignored, so repeated scans with the same RSSI raise no events
                // and skip the conversion.
                if (rfidTagRssiValue != value)
                {
                    rfidTagRssiValue = value;
                    // The distance is refreshed before either notification, so a handler reading
                    // rfidTagDistance sees the new value.
                    rfidTagDistanceValue = rssiToDistance(rfidTagRssiValue);
                    OnPropertyChanged(nameof(RfidTagRssi));
                    // rfidTagDistance has no setter, so this is the only notification views get
                    // for it.
                    OnPropertyChanged(nameof(rfidTagDistance));
                }
            }
        }

        /// <summary>
        /// Return the distance (in dumb unit) of the scan compare to min and max possible RSSI value
        /// </summary>
        [Ignore]
        public int rfidTagDistance
        {
            get
            {
                return rfidTagDistanceValue;
            }
        }

        /// <summary>
        /// Electronic bale identifier (bd_ebid)
        /// </summary>
        [Ignore]
        public string bd_ebid { get; private set; }

        /// <summary>
        /// Internal bale number (bd_no)
        /// </summary>
        [Ignore]
        public string bd_no { get; private set; }

        /// <summary>
        /// Gross bale weight in kg rounded to 3 d.p. (bd_rgrkg)
        /// </summary>
        [Ignore]
        public decimal bd_rgrkg { get; private set; }

        /// <summary>
        /// Bale packaging weight in kg rounded to 3 d.p. (bd_rtare)
        /// </summary>
        [Ignore]
        public decimal bd_rtare { get; private set; }

        /// <summary>
        /// Brand abbreviation (bh_brandp)
        /// </summary>
        [Ignore]
        public string bh_brandp { get; private set; }

        /// <summary>
        /// Brand description (bh_descp)
        /// </summary>
        [Ignore]
        public string bh_descp { get; private set; }

        /// <summary>
        /// Location of this bale in the warehouse (bh_stowloc)
        /// </summary>
        [Ignore]
        public string bh_stowloc { get; private set; }

        /// <summary>
        /// Reference number (lh_refno)
        /// </summary>
        [Ignore]
        public string lh_refno { get; private set; }

        /// <summary>
        /// Something about the total weight of all bales in the same invoice (lh_rnetkg)
        /// </summary>
        [Ignore]
        public decimal lh_rnetkg { get; private set; }

        /// <summary>
        /// Something about the total packaging weight of all bales in the same invoice (lh_rtare)
        /// </summary>
        [Ignore]
        public decimal lh_rtare { get; private set; }

        /// <summary>
        /// Something about the origin of the invoice (lh_porg)
        /// </summary>
        [Ignore]
        public string lh_porg { get; private set; }

        /// <summary>
        /// Purchase invoice reference for this bale (lh_pcode)
        /// </summary>
        [Ignore]
        public string lh_pcode { get; private set; }

        /// <summary>
        /// Something to do with the estimated delivery date (lh_deldate)
        /// </summary>
        [Ignore]
        public string lh_deldate { get; private set; }

        /// <summary>
        /// Prefix name set by setPrefixType; empty when no prefix matched.
        /// </summary>
        [Ignore]
        public string prefixName {
            get; private set;
        }

        /// <summary>
        /// Display label set by setPrefixType: the prefix name, a space and TagId, or the bare scan
        /// code when no prefix matched.
        /// </summary>
        [Ignore]
        public string baleTypeAndId {
            get; private set;
        }

        bool isSelected;

        [Ignore]
        public bool IsSelected { get { return isSelected; } set { isSelected = value; OnPropertyChanged("IsSelected"); } }

        #endregion

        /// <summary>
        /// Each field gets a placeholder, so a bale shows N/A and zero weights until a server
        /// record is read.
        /// </summary>
        public BaleData()
        {
            // Because the backing field starts at 0, this runs the setter's change branch; -100
            // clamps to -77, so rfidTagDistance starts at its minimum of 10.
            RfidTagRssi = -100d;
            bd_ebid = "";
            bd_no = "N/A";
            bd_rgrkg = 0;
            bd_rtare = 0;
            bh_brandp = "N/A";
            bh_descp = "N/A";
            bh_stowloc = "N/A";
            lh_refno = "N/A";
            lh_rnetkg = 0;
            lh_rtare = 0;
            lh_porg = "N/A";
            lh_pcode = "N/A";
            lh_deldate = "N/A";

            // The defaults are serialised into JsonData, so a new object always holds parseable
            // JSON with every key that readBaleDataFromJson reads.
            JObject jObject = new JObject
                {
                    { "bd_ebid", bd_ebid },
                    { "bd_no", bd_no },
                    { "bd_rgrkg", bd_rgrkg },
                    { "bd_rtare", bd_rtare },
                    { "bh_brandp", bh_brandp },
                    { "bh_descp", bh_descp },
                    { "bh_stowloc", bh_stowloc },
                    { "lh_refno", lh_refno },
                    { "lh_rnetkg", lh_rnetkg },
                    { "lh_rtare", lh_rtare },
                    { "lh_porg", lh_porg },
                    { "lh_pcode", lh_pcode },
                    { "lh_deldate", lh_deldate }
                };

            JsonData = jObject.ToString();
        }

        /// <summary>
        /// Get data from json object
        /// </summary>
        /// <param name="data">The json object containing the data</param>
        public void readBaleDataFromJson(JObject data)
        {
            // Fields are assigned one at a time. If a cast throws, for example on a value that
            // cannot convert to decimal, the fields before it keep their new values while the
            // later fields and JsonData keep their old ones.
            bd_ebid = (string)data["bd_ebid"];
            bd_no = (string)data["bd_no"];
            bd_rgrkg = (decimal)data["bd_rgrkg"];
            bd_rtare = (decimal)data["bd_rtare"];
            bh_brandp = (string)data["bh_brandp"];
            bh_descp = (string)data["bh_descp"];
            bh_stowloc = (string)data["bh_stowloc"];
            lh_refno = (string)data["lh_refno"];
            lh_rnetkg = (decimal)data["lh_rnetkg"];
            lh_rtare = (decimal)data["lh_rtare"];
            lh_porg = (string)data["lh_porg"];
            lh_pcode = (string)data["lh_pcode"];
            lh_deldate = (string)data["lh_deldate"];

            // JsonData is replaced only after every field was read, which keeps the stored text in
            // step with the properties.
            JsonData = data.ToString();
        }

        /// <summary>
        /// Set the prefix and sub-prefix from tag id.
        /// This also setup the prefix name and bale type and id to be displayed in UI
        /// </summary>
        /// <param name="scanCode">Unique full tag ID</param>
        protected void setPrefixType(string scanCode)
        {
            // Both Prefix and TagId are stored columns, and they are recomputed on every ScanCode
            // assignment.
            RfidTagPrefix prefix = RfidTagPrefix.findPrefixByScanCode(scanCode);
            // With no matching prefix, the whole scan code serves as the tag id and the label.
            // Prefix is then empty, so matchFilterPrefix rejects the bale under any non-empty
            // prefix filter.
            if (prefix == null)
            {
                Prefix = "";
                prefixName = "";
                TagId = scanCode;
                baleTypeAndId = scanCode;
                return;
            }
            Prefix = prefix.Code;
            prefixName = prefix.Name;
            // The first prefix.Code.Length characters are cut off. With code "AB" and scan code
            // "AB123", TagId becomes "123" and baleTypeAndId becomes the prefix name plus " 123".
            TagId = scanCode.Substring(prefix.Code.Length);
            baleTypeAndId = prefix.Name + " " + TagId;
        }

        /// <summary>
        /// Returns the ID of the tag that was found in HTTP response JSON data
        /// </summary>
        /// <param name="data">The JSON data as JObject</param>
        /// <returns>The ID of the tag</returns>
        public static string getTagIdFromJson(JObject data)
        {
            return (string) data["bd_ebid"];
        }

        /// <summary>
        /// Filter over prefix.
        /// If prefixPattern is null or empty returns true and the filter is ignored.
        /// Otherwise, returns the comparaison of the 2 strings.
        /// </summary>
        /// <param name="prefix">Prefix to filter</param>
        /// <param name="prefixPattern">Prefix to compare to</param>
        /// <returns>
        /// true if the filter should be ignored, or they are equal.
        /// false if the filter is set, and the 2 string are different.
        /// </returns>
        public static bool matchFilterPrefix(string prefix, string prefixPattern)
        {
            // An unset prefix filter accepts every bale, including those with an empty Prefix.
            if (Tools.isEmpty(prefixPattern))
                return true;

            // Exact, case-sensitive comparison. It is called on the pattern, so a null prefix just
            // gives false.
            return prefixPattern.Equals(prefix);
        }

        /// <summary>
        /// Filter over tag id.
        /// If tagIdPattern is null or empty returns true and the filter is ignored.
        /// If tagIdPattern is not empty, the character '*' can be used at the end and the beginning of the pattern string.
        /// If the pattern doesn't start with *, the bale tagId starts with the pattern string.
        /// If the pattern start with * and the pattern doesn't end with *, the bale tagId ends with the pattern string.
        /// If the pattern start with * and end with *, the bale tagId contains the pattern string.
        /// </summary>
        /// <param name="tagId">Bale tag id value to filter</param>
        /// <param name="tagIdPattern">Filter pattern to compare to</param>
        /// <returns>
        /// true if the filter should be ignored, or if the 2 strings match.
        /// false if the filter is set, and the 2 string don't match.
        /// </returns>
        public static bool matchFilterTagIdPattern(string tagId, string tagIdPattern)
        {
            // "*" and "**" would reduce to an empty search text, so they are treated like no
            // filter.
            if (Tools.isEmpty(tagIdPattern) || "*".Equals(tagIdPattern) || "**".Equals(tagIdPattern))
                return true;

            // Without a leading star, the whole pattern is matched literally against the start:
            // "12" accepts "1234" but not "3412".
            if (!tagIdPattern.StartsWith("*"))
                return tagId.StartsWith(tagIdPattern);

            // The leading star is dropped. For "*12*" this leaves "12*", which takes the contains
            // branch with "12".
            tagIdPattern = tagIdPattern.Substring(1);
            if (tagIdPattern.EndsWith("*"))
            {
                tagIdPattern = tagIdPattern.Substring(0, tagIdPattern.Length - 1);
                return tagId.Contains(tagIdPattern);
            }

            // Only a leading star was given: "*12" becomes "12" and accepts "3412" but not "1234".
            return tagId.EndsWith(tagIdPattern);
        }

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Handlers are called at once on the UI thread, so they see the change before the
            // setter returns.
            if (MainThread.IsMainThread)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return;
            }

            // From any other thread, the event is queued to the main thread and runs later; the
            // caller does not wait for it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }

        /// <summary>
        /// Converts an RSSI value to steps.
        /// The RSSI is clamped to [-77, -20] dBm and mapped linearly, -20 being the closest.
        /// </summary>
        /// <param name="rssi">RSSI (in dBm incident wave)</param>
        /// <returns>Conversion to steps (dumb unit)</returns>
        private static int rssiToDistance(double rssi)
        {
            // The cast truncates toward zero, so -50.7 dBm becomes -50.
            int value = (int) rssi;

            // Clamping bounds the result to 10 at -77 dBm or weaker, and to 200 at -20 dBm or
            // stronger.
            if (value < -77)
                value = -77;
            if (value > -20)
                value = -20;

            // Uses integer arithmetic: -50 dBm gives (30 * 20) / 6 = 100, and each dBm adds about
            // 3.33 units.
            return (value + 80) * 20 / 6;
        }
    }

    /// <summary>
    /// Bale in the processing list. It adds an auto-increment key, a queue position and a stage
    /// from scanned to cored, with a timestamp for each stage.
    /// </summary>
    public class CoreTagData : BaleData, NeedInitData
    {
        #region Core status (reprsent by color)
        /// <summary>
        /// Bale scanned, but not yet in core process
        /// </summary>
        public const int CoreStatus_Scanned = 0;

        /// <summary>
        /// Bale added to queueing list to start core process
        /// </summary>
        public const int CoreStatus_Queued = 1;

        /// <summary>
        /// Bale sent to node
        /// </summary>
        public const int CoreStatus_Sent = 2;

        /// <summary>
        /// Bale removed from BelbeZa, action done on printer end
        /// </summary>
        public const int CoreStatus_Cored = 3;
        #endregion

        public enum CoreStatusEnum
        {
            NotStartedYet = CoreStatus_Scanned,
            Queued = CoreStatus_Queued,
            Sent = CoreStatus_Sent,
            Validated = CoreStatus_Cored
        }

        #region DB fields
        /// <summary>
        /// Auto-increment key. ScanCode is only indexed in this class, so the same tag can appear
        /// in several rows.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Position in the queue; the scanning constructor sets it to 0 and nothing else in this
        /// class changes it.
        /// </summary>
        int queueOrder;

        public int QueueOrder
        {
            get
            {
                return queueOrder;
            }
            set
            {
                queueOrder = value;
                OnPropertyChanged(nameof(QueueOrder));
            }
        }

        private string scanCode;

        /// <summary>
        /// Setting the code re-derives Prefix, TagId and both display labels, but raises no
        /// notification for them.
        /// </summary>
        [Indexed]
        public string ScanCode
        {
            get
            {
                return scanCode;
            }
            set
            {
                scanCode = value;
                setPrefixType(scanCode);
            }
        }

        int coreStatus;

        /// <summary>
        /// Stored stage; its setter derives everything the list row shows for the stage.
        /// </summary>
        public int CoreStatus
        {
            get
            {
                return coreStatus;
            }
            set
            {
                coreStatus = value;
                
                // Cored and any unknown value share the default branch, which replaces the rubbish
                // icon with the arrow icon.
                switch (coreStatus)
                {
                    case CoreStatus_Scanned:
                        CoreStatusText = "scanned";
                        RightImage = "rubbish.png";
                        break;
                    case CoreStatus_Queued:
                        CoreStatusText = "queued";
                        RightImage = "rubbish.png";
                        break;
                    case CoreStatus_Sent:
                        CoreStatusText = "sent";
                        RightImage = "rubbish.png";
                        break;
                    default:
                        CoreStatusText = "lot cored";
                        RightImage = "arrow_down.png";
                        break;
                }
                // The display time is read from the stage's timestamp at this moment. Set
                // QueueTime, SentTime or CoreTime before moving to that stage; otherwise
                // DisplayTime shows that field's earlier value, such as DateTime.MaxValue.
                updateDisplayTime();
                OnPropertyChanged(nameof(CoreStatus));
                OnPropertyChanged(nameof(CoreStatusText));
                // The colour is refreshed after the stage changes and keeps the grey override
                // while a drag is in progress.
                updateCoreStatusColor();
                // Only a cored bale is locked: it can neither be dragged nor act as a drop target.
                CanDrag = !(CoreStatus_Cored == coreStatus);
                CanDrop = !(CoreStatus_Cored == coreStatus);
                OnPropertyChanged(nameof(CanDrag));
                OnPropertyChanged(nameof(CanDrop));
            }
        }
        #endregion

        #region Bale data
        [Ignore]
        public Color CoreStatusColor { get; private set; }

        #endregion

        [Ignore]
        public string CoreStatusText { get; private set; }

        [Ignore]
        public string RightImage { get; private set; }

        /// <summary>
        /// Time to be displayed
        /// </summary>
        [Ignore]
        public DateTime DisplayTime { get; private set; }

        DateTime scanTime;

        /// <summary>
        /// Bale scanned time
        /// </summary>
        public DateTime ScanTime
        {
            get
            {
                return scanTime;
            }
            set
            {
                scanTime = value;
            }
        }

        DateTime queueTime;

        /// <summary>
        /// Time the bale was queued
        /// </summary>
        public DateTime QueueTime
        {
            get
            {
                return queueTime;
            }
            set
            {
                queueTime = value;
            }
        }

        DateTime sentTime;

        /// <summary>
        /// Time the bale was sent to node
        /// </summary>
        public DateTime SentTime
        {
            get
            {
                return sentTime;
            }
            set
            {
                sentTime = value;
            }
        }

        DateTime coreTime;

        /// <summary>
        /// Time the bale was removed from BelbeZa
        /// </summary>
        public DateTime CoreTime
        {
            get
            {
                return coreTime;
            }
            set
            {
                coreTime = value;
            }
        }

        /// <summary>
        /// Set on the dragged copy. The setter recolours the row because updateCoreStatusColor
        /// checks this flag first.
        /// </summary>
        bool isBeingDragged;

        /// <summary>
        /// Set to true if bale is being dragged to the core list.
        /// As the dragging item is a copy, allow to show a different color for the dragged item
        /// </summary>
        [Ignore]
        public bool IsBeingDragged
        {
            get
            {
                return isBeingDragged;
            }
            set
            {
                isBeingDragged = value;
                OnPropertyChanged(nameof(IsBeingDragged));
                updateCoreStatusColor();
            }
        }

        bool isBeingDraggedOverFromAbove;

        /// <summary>
        /// Set to true while a dragged bale is over this bale from above
        /// </summary>
        [Ignore]
        public bool IsBeingDraggedOverFromAbove
        {
            get
            {
                return isBeingDraggedOverFromAbove;
            }
            set
            {
                // Only a real change raises an event, so repeated drag-over updates do not flood
                // the view.
                if (isBeingDraggedOverFromAbove != value)
                {
                    isBeingDraggedOverFromAbove = value;
                    OnPropertyChanged(nameof(IsBeingDraggedOverFromAbove));
                }
            }
        }

        bool isBeingDraggedOverFromBelow;

        /// <summary>
        /// Set to true while a dragged bale is over this bale from below
        /// </summary>
        [Ignore]
        public bool IsBeingDraggedOverFromBelow
        {
            get
            {
                return isBeingDraggedOverFromBelow;
            }
            set
            {
                if (isBeingDraggedOverFromBelow != value)
                {
                    isBeingDraggedOverFromBelow = value;
                    OnPropertyChanged(nameof(IsBeingDraggedOverFromBelow));
                }
            }
        }

        /// <summary>
        /// Both flags are set by the CoreStatus setter, and the parameterless constructor sets both
        /// to true.
        /// </summary>
        [Ignore]
        public bool CanDrag { get; private set; }

        [Ignore]
        public bool CanDrop { get; private set; }

        [Ignore]
        public int ViewIconWidth { get; private set; }

        [Ignore]
        public int DeleteIconWidth { get; private set; }

        bool isSelected;

        /// <summary>
        /// Selection shows the view and delete icons 30 units wide, except on cored bales, which
        /// never show them.
        /// </summary>
        [Ignore]
        public bool IsSelected {
            get { return isSelected; }
            set {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // Widths are computed from CoreStatus when the selection changes; changing
                // CoreStatus later does not recompute them.
                if (CoreStatus_Cored == CoreStatus)
                {
                    ViewIconWidth = 0;
                    DeleteIconWidth = 0;
                }
                else
                {
                    ViewIconWidth = (isSelected ? 30 : 0);
                    DeleteIconWidth = (isSelected ? 30 : 0);
                }
                OnPropertyChanged(nameof(ViewIconWidth));
                OnPropertyChanged(nameof(DeleteIconWidth));
            }
        }

        /// <summary>
        /// The stage setter is not called here, so coreStatus is 0 but CoreStatusText, RightImage
        /// and CoreStatusColor stay unset until CoreStatus is assigned.
        /// </summary>
        public CoreTagData() : base()
        {
            CanDrag = true;
            CanDrop = true;
        }

        /// <summary>
        /// Builds a freshly scanned bale. ScanCode is set first so Prefix and TagId exist, then the
        /// RSSI fixes the distance.
        /// </summary>
        public CoreTagData(string scanCode, double rssi) : base()
        {
            ScanCode = scanCode;
            RfidTagRssi = rssi;
            Status = Status_NotFetched;

            // ScanTime is set before CoreStatus so that the Scanned stage takes it as DisplayTime.
            ScanTime = DateTime.Now;
            QueueOrder = 0;
            // DateTime.MaxValue marks a stage that has not been reached yet.
            QueueTime = DateTime.MaxValue;
            SentTime = DateTime.MaxValue;
            CoreTime = DateTime.MaxValue;
            CoreStatus = CoreStatus_Scanned;
            updateDisplayTime();
        }

        /// <summary>
        /// Rebuilds the values that are not stored: DisplayTime from the stage and its timestamps,
        /// then the bale fields from JsonData.
        /// </summary>
        public void initData()
        {
            // Runs before parsing, so DisplayTime is right even when JsonData cannot be parsed.
            updateDisplayTime();
            try
            {
                JObject data = JObject.Parse(JsonData);

                // Parse and cast failures are swallowed. The bale keeps its defaults, or the
                // fields read before the failure.
                readBaleDataFromJson(data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The prefix is checked first with an exact match; the tag id pattern is tested only when
        /// that passes.
        /// </summary>
        public bool matchFilter(string tagIdPattern, string prefix)
        {
            return matchFilterPrefix(Prefix, prefix)
                && matchFilterTagIdPattern(TagId, tagIdPattern);
        }

        /// <summary>
        /// Reads only the stage and its timestamps and raises only the DisplayTime notification, so
        /// initData can call it at any time.
        /// </summary>
        private void updateDisplayTime()
        {
            if (coreStatus == CoreStatus_Scanned)
            {
                DisplayTime = ScanTime;
            }
            else if (CoreStatus_Queued == coreStatus)
            {
                DisplayTime = QueueTime;
            }
            else if (CoreStatus_Sent == coreStatus)
            {
                DisplayTime = SentTime;
            }
            else
            {
                DisplayTime = CoreTime;
            }
            OnPropertyChanged(nameof(DisplayTime));
        }

        /// <summary>
        /// Stage colours are white when scanned, light yellow when queued, yellow when sent, and
        /// light green when cored or unknown.
        /// </summary>
        private void updateCoreStatusColor()
        {
            // The dragged copy is grey at any stage, which sets it apart from the original row.
            if (IsBeingDragged)
            {
                CoreStatusColor = Colors.LightGray;
            }
            else
            {
                if (coreStatus == CoreStatus_Scanned)
                {
                    CoreStatusColor = Colors.White;
                }
                else if (CoreStatus_Queued == coreStatus)
                {
                    CoreStatusColor = Colors.LightYellow;
                }
                else if (CoreStatus_Sent == coreStatus)
                {
                    CoreStatusColor = Colors.Yellow;
                }
                else
                {
                    CoreStatusColor = Colors.LightGreen;
                }
            }
            OnPropertyChanged(nameof(CoreStatusColor));
        }
    }

    /// <summary>
    /// Bale seen by a scan and keyed by its full scan code, which gives one row per tag.
    /// </summary>
    public class ScanTagData : BaleData, NeedInitData
    {
        public enum TagStatusEnum
        {
            NotFetched = Status_NotFetched,
            Exist = Status_Valid,
            NotExist = Status_Invalid
        }

        private string scanCode;

        /// <summary>
        /// The full scan code, prefix included, is the primary key. Assigning it also derives
        /// Prefix and TagId.
        /// </summary>
        [PrimaryKey]
        public string ScanCode
        {
            get
            {
                return scanCode;
            }
            set
            {
                scanCode = value;
                setPrefixType(scanCode);
            }
        }

        public ScanTagData() : base()
        {
        }

        /// <summary>
        /// Status starts as not fetched until the server record is read.
        /// </summary>
        public ScanTagData(string scanCode, double rssi) : base()
        {
            ScanCode = scanCode;
            RfidTagRssi = rssi;
            Status = Status_NotFetched;
        }

        /// <summary>
        /// Only the bale fields need rebuilding here, since this class has no stage or display
        /// time.
        /// </summary>
        public void initData()
        {
            try
            {
                JObject data = JObject.Parse(JsonData);

                readBaleDataFromJson(data);
            }
            catch (Exception)
            {
            }
        }

        public bool matchFilter(string tagIdPattern, string prefix)
        {
            return matchFilterPrefix(Prefix, prefix)
                && matchFilterTagIdPattern(TagId, tagIdPattern);
        }

        /// <summary>
        /// Compares full scan codes, prefix included. A null argument gives false, and this bale's
        /// ScanCode must be set.
        /// </summary>
        public bool isSameTag(ScanTagData tag)
        {
            if (tag == null)
            {
                return false;
            }
            // Case-sensitive ordinal comparison of the two full codes.
            return ScanCode.Equals(tag.ScanCode);
        }
    }
}
