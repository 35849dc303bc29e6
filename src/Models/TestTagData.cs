/*
 * Holds one bale record read from an RFID tag, backed by a SQLite row and a JSON payload of bale
 * details. It can be built from a JObject, or from a stored row after initData re-parses JsonData.
 * Either path fills the read-only bale fields and splits the tag code into a known prefix and an
 * ID. pairScanCode writes a scanned code back into the JSON and persists the Paired status. Every
 * status or display change raises PropertyChanged on the UI main thread.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json.Linq;
using SQLite;
using Belbeza.Utils;

namespace Belbeza.Models
{
    /// <summary>
    /// RFID 標簽數據
    /// </summary>
    public class TestTagData: NeedInitData, INotifyPropertyChanged
    {
        /// <summary>
        /// Status codes in workflow order; setStatusTextColor treats any value outside 0 to 3 as
        /// Cored.
        /// </summary>
        public const int TestStatus_NotPaired = 0;
        public const int TestStatus_Paired = 1;
        public const int TestStatus_Queued = 2;
        public const int TestStatus_Sent = 3;
        public const int TestStatus_Cored = 4;
        /// <summary>
        /// Only Id, Prefix, TagId, JsonData and Status are stored as columns; each [Ignore] member
        /// is rebuilt from JsonData or set at run time.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Indexed]
        public string Prefix { get; set; }
        [Indexed]
        public string TagId { get; set; }
        /// <summary>
        /// 標簽物品信息內容，JSON格式
        /// </summary>
        public string JsonData { get; set; }

        private int status;
        public int Status {
            get
            {
                return status;
            }
            // There is no equality check, so every assignment recomputes the labels and raises
            // change events, even for the same value.
            set {
                status = value;
                setStatusTextColor();
            }
        }

        [Ignore]
        public string StatusText { get ; private set; }
        [Ignore]
        public string StatusRfidLabel { get ; private set; }
        [Ignore]
        public Microsoft.Maui.Graphics.Color StatusColor { get; private set; }

        private double rfidTagRssiValue;
        private int rfidTagDistanceValue;
        [Ignore]
        public double RfidTagRssi
        {
            get
            {
                return rfidTagRssiValue;
            }
            set
            {
                // Distance is derived only here, so rfidTagDistance changes only when a different
                // RSSI is assigned.
                if (rfidTagRssiValue != value)
                {
                    rfidTagRssiValue = value;
                    rfidTagDistanceValue = rssiToDistance(rfidTagRssiValue);
                    OnPropertyChanged(nameof(RfidTagRssi));
                    OnPropertyChanged(nameof(rfidTagDistance));
                }
            }
        }
        [Ignore]
        public int rfidTagDistance
        {
            get {
                return  rfidTagDistanceValue;
            }
        }
        /// <summary>
        /// The following values are filled only by readBaleDataFromJson, apart from bd_ebid, which
        /// pairScanCode also sets.
        /// </summary>
        [Ignore]
        public string bd_ebid { get; private set; }  // 捆包RFID數字編碼
        [Ignore]
        public string bd_no { get; private set; }  // 捆包標簽單位內部編碼
        [Ignore]
        public decimal bd_rgrkg { get; private set; }  // 實際重量 KG
        [Ignore]
        public decimal bd_rtare { get; private set; }  // 邊條數量
        [Ignore]
        public string bh_brandp { get; private set; }  // 品牌
        [Ignore]
        public string bh_descp { get; private set; }   // 品名描述
        [Ignore]
        public string bh_stowloc { get; private set; }  // 儲位
        [Ignore]
        public string lh_refno { get; private set; }  // 入庫單號
        [Ignore]
        public decimal lh_rnetkg { get; private set; }  // 入庫單淨重 KG
        [Ignore]
        public decimal lh_rtare { get; private set; } // 入庫單邊條重 KG
        [Ignore]
        public string lh_porg { get; private set; }   // 原產地
        [Ignore]
        public string lh_pcode { get; private set; }  // 物料編號
        [Ignore]
        public string lh_deldate { get; private set; }  // 交貨日
        [Ignore]
        public string lh_code { get; private set; }  // 編碼
        [Ignore]
        public string lh_sale { get; private set; }  // 需求部門
        [Ignore]
        public string lh_season { get; private set; }  // 季節
        [Ignore]
        public string prefixName { get; private set; }
        [Ignore]
        public string baleTypeAndId { get; private set; }
        [Ignore]
        public string saleSeasonCode { get; private set; }
        private bool isSelected;
        [Ignore]
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            // Raises a change event even when the value is unchanged.
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// A parameterless constructor leaves JsonObj as an empty object; a loaded row needs
        /// initData before pairScanCode, or the rewritten JsonData keeps only bd_ebid.
        /// </summary>
        public TestTagData()
        {
            TagId = "";
            Prefix = "";
            JsonObj = new JObject();
            JsonData = JsonObj.ToString();
            this.Status = TestStatus_NotPaired;
        }
        /// <summary>
        /// Id stays 0 here. Status becomes Paired only when Tools.isEmpty reports bd_ebid as
        /// non-empty.
        /// </summary>
        public TestTagData(JObject data)
        {
            readBaleDataFromJson(data);
            if (Tools.isEmpty(bd_ebid))
            {
                this.Status = TestStatus_NotPaired;
            }
            else
            {
                this.Status = TestStatus_Paired;
            }
        }

        /// <summary>
        /// Any parse or field-read exception is swallowed. Fields read before the failure keep
        /// their new values, and the rest keep their old ones.
        /// </summary>
        public void initData() 
        {
            try
            {
                JObject obj = JObject.Parse(JsonData);
                readBaleDataFromJson(obj);
                setStatusTextColor();
            }
            catch (Exception) 
            {
            }
        }

        /// <summary>
        /// Identity is by database Id alone, so two objects that were never stored both have Id 0
        /// and match each other.
        /// </summary>
        public bool isSameTag(TestTagData tag) 
        {
            if (tag == null) { return false; }
            return Id == tag.Id;
        }

        /// <summary>
        /// RFID codes are compared with the full bd_ebid, other codes with the prefix-stripped
        /// TagId; a null scanCode throws NullReferenceException.
        /// </summary>
        public bool matchScanCode(string scanCode, bool isRfidCode) 
        {
            if (isRfidCode) 
            {
                return scanCode.Equals(bd_ebid);
            }
            else 
            {
                return scanCode.Equals(TagId);
            }
        }

        /// <summary>
        /// Returns this, so the caller keeps the same instance with its updated fields.
        /// </summary>
        public TestTagData pairScanCode(string scanCode, bool isRfidCode) 
        {
            if (isRfidCode)
            {
                bd_ebid = scanCode;
            }
            else
            {
                // A non-RFID scan is turned into a full RFID code by putting the default prefix
                // code in front of it.
                bd_ebid = RfidTagPrefix.defaultRfidTagPrefix.Code + scanCode;
            }
            // The code is written into the held JObject, so any other keys loaded earlier are kept
            // in the new JsonData.
            JsonObj["bd_ebid"] = bd_ebid;
            JsonData = JsonObj.ToString();
            setPrefixType(bd_ebid);
            this.Status = TestStatus_Paired;
            // Persists by Id, so for an object built from a JObject the call uses Id 0.
            TestTagDataDb.updateStatusJsonDataById(this.Id, TestStatus_Paired, this.JsonData);
            OnPropertyChanged(nameof(bd_ebid));
            return this;
        }

        private JObject JsonObj;

        private void readBaleDataFromJson(JObject data)
        {
            JsonObj = data;
            bd_ebid = (string)data["bd_ebid"];
            // This raw value is replaced straight away by setPrefixType at the end of the method.
            TagId = (string)data["bd_ebid"];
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
            lh_code = (string)data["lh_code"];
            lh_sale = (string)data["lh_sale"];
            lh_season = (string)data["lh_season"];
            JsonData = data.ToString();
            setPrefixType(bd_ebid);
            // C# concatenation turns null parts into empty strings, so missing keys give text such
            // as " /  / ".
            saleSeasonCode = lh_sale + " / " + lh_season + " / " + lh_code;
            OnPropertyChanged(nameof(saleSeasonCode));
        }

        /// <summary>
        /// If no prefix is found, the whole code becomes TagId. Otherwise the first Code.Length
        /// characters are dropped. For example, a prefix "AB" named Bale and scan "AB123" give
        /// TagId "123" and baleTypeAndId "Bale 123".
        /// </summary>
        private void setPrefixType(string scanCode) 
        {

            RfidTagPrefix tagPrefix = RfidTagPrefix.findPrefixByScanCode(scanCode);
            if (tagPrefix != null)
            {
                Prefix =  tagPrefix.Code;
                prefixName = tagPrefix.Name;
                TagId = scanCode.Substring(tagPrefix.Code.Length);
                baleTypeAndId = tagPrefix.Name + " " + TagId;
            }
            else 
            {
                Prefix = "";
                prefixName = "";
                TagId = scanCode;
                baleTypeAndId = scanCode;
            }
            OnPropertyChanged(nameof(baleTypeAndId));

        }

        /// <summary>
        /// Refreshes only the display strings and colour. Status is re-announced here so that
        /// bindings also pick it up.
        /// </summary>
        private void setStatusTextColor()
        {
            if (status == TestStatus_NotPaired)
            {
                StatusText = "Not Paird";
                StatusColor = Colors.White;
                StatusRfidLabel = "RFID - Not Paird";
            }
            else if (TestStatus_Paired == status)
            {
                StatusText = "Paired";
                StatusColor = Colors.LightGray;
                StatusRfidLabel = "RFID - Paird";
            }
            else if (TestStatus_Queued == status)
            {
                StatusText = "Queued";
                StatusColor = Colors.Yellow;
                StatusRfidLabel = "RFID - Queued";
            }
            else if (TestStatus_Sent == status)
            {
                StatusText = "Sent";
                StatusColor = Colors.SandyBrown;
                StatusRfidLabel = "RFID - Sent";
            }
            else {
                StatusText = "Cored";
                StatusColor = Colors.LightGreen;
                StatusRfidLabel = "RFID - Cored";
            }
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(StatusRfidLabel));
            OnPropertyChanged(nameof(StatusColor));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Off the main thread, the event is queued rather than raised, so handlers run after this
        /// call has returned.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
            }
        }

        /// <summary>
        /// Truncates toward zero, clamps to -77 through -20, then applies integer arithmetic,
        /// giving 10 to 200. A stronger signal gives a larger value. For example, -60.7 becomes
        /// -60, then 20*20/6 = 66.
        /// </summary>
        private static int rssiToDistance(double rssi)
        {
            int rssiInt = (int)rssi;

            if (rssiInt < -77)
            {
                rssiInt = -77;
            }
            if (rssiInt > -20)
            {
                rssiInt = -20;
            }
            // For example, -77 gives 3*20/6 = 10, -50 gives 30*20/6 = 100, and -20 gives 60*20/6 =
            // 200.
            return (rssiInt + 80) * 20 / 6;
        }
    }
}
