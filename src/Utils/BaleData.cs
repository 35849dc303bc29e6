/*
 * Turns bale records read from JSON into display objects, and also builds entries for tags that
 * failed, marked invalid and carrying their error text. Both constructors split the tag id into an
 * optional RFID prefix and the rest, which makes a readable type-and-id label.
 * loadBaleDataFromJsonArray maps each array element, and findBaleDataByTagId looks one up by exact
 * tag id.
 */
using Newtonsoft.Json.Linq;

namespace Belbeza.Utils
{
    public class BaleData
    {
        public string tagId { get; set; }
        public string bd_no { get; set; }
        public decimal bd_rgrkg { get; set; }
        public decimal bd_rtare { get; set; }
        public string bh_brandp { get; set; }
        public string bh_descp { get; set; }
        public string bh_stowloc { get; set; }
        public string lh_refno { get; set; }
        public decimal lh_rnetkg { get; set; }
        public decimal lh_rtare { get; set; }
        public string lh_porg { get; set; }
        public string lh_pcode { get; set; }
        public string lh_deldate { get; set; }

        public string baleId { get; set; }
        public string baleIdPrefix { get; set; }
        public string baleIdPrefixName { get; set; }
        public string baleTypeAndId { get; set; }

        public bool isValid { get; set; }
        public string error { get; set; }

        /// <summary>
        /// Reads bd_ebid as the tag id. The decimal casts throw if a weight field is missing or
        /// null, while a missing text field just becomes null.
        /// </summary>
        public BaleData(JObject data)
        {
            this.tagId = (string)data["bd_ebid"];
            this.bd_no = (string)data["bd_no"];
            this.bd_rgrkg = (decimal)data["bd_rgrkg"];
            this.bd_rtare = (decimal)data["bd_rtare"];
            this.bh_brandp = (string)data["bh_brandp"];
            this.bh_descp = (string)data["bh_descp"];
            this.bh_stowloc = (string)data["bh_stowloc"];
            this.lh_refno = (string)data["lh_refno"];
            this.lh_rnetkg = (decimal)data["lh_rnetkg"];
            this.lh_rtare = (decimal)data["lh_rtare"];
            this.lh_porg = (string)data["lh_porg"];
            this.lh_pcode = (string)data["lh_pcode"];
            this.lh_deldate = (string)data["lh_deldate"];

            // The defaults assume there is no prefix: both the id and the label are the whole tag.
            this.baleId = this.tagId;
            this.baleIdPrefix = "";
            this.baleIdPrefixName = "";
            this.baleTypeAndId = this.tagId;
            RfidTagPrefix prefix = RfidTagPrefix.findPrefixByScanCode(this.tagId);
            if (prefix != null)
            {
                this.baleIdPrefix = prefix.Code;
                this.baleIdPrefixName = prefix.Name;
                // Example: for a prefix with Code "AB" and Name "Wool", tag AB123 gives baleId 123
                // and label "Wool 123".
                this.baleId = this.baleId.Substring(prefix.Code.Length);
                this.baleTypeAndId = prefix.Name + " " + this.baleId;
            }
            
            this.isValid = true;
        }

        /// <summary>
        /// Builds an invalid entry for a tag that has no data: text fields read N/A and weights
        /// read zero, so every bound field has a value.
        /// </summary>
        public BaleData(string tagId, string errorMessage)
        {
            this.tagId = tagId;

            this.isValid = false;
            this.error = errorMessage;

            this.bd_no = "N/A";
            this.bd_rgrkg = 0;
            this.bd_rtare = 0;
            this.bh_brandp = "N/A";
            this.bh_descp = "N/A";
            this.bh_stowloc = "N/A";
            this.lh_refno = "N/A";
            this.lh_rnetkg = 0;
            this.lh_rtare = 0;
            this.lh_porg = "N/A";
            this.lh_pcode = "N/A";
            this.lh_deldate = "N/A";

            this.baleId = this.tagId;
            this.baleIdPrefix = "";
            this.baleIdPrefixName = "";
            this.baleTypeAndId = this.tagId;
            // Uses the same prefix split as the JSON constructor, so a failed tag still shows its
            // type label.
            RfidTagPrefix prefix = RfidTagPrefix.findPrefixByScanCode(this.tagId);
            if (prefix != null)
            {
                this.baleIdPrefix = prefix.Code;
                this.baleIdPrefixName = prefix.Name;
                this.baleId = this.baleId.Substring(prefix.Code.Length);
                this.baleTypeAndId = prefix.Name + " " + this.baleId;
            }

        }

        public static List<BaleData> loadBaleDataFromJsonArray(JArray dataList)
        {
            List<BaleData> newList = new List<BaleData>();

            // Tools.countArray sets the loop bound, and each element must be a JSON object or the
            // cast throws.
            for (int i = 0; i < Tools.countArray(dataList); i++)
            {
                JObject data = (JObject)dataList[i];
                newList.Add(new BaleData(data));
            }

            return newList;
        }

        /// <summary>
        /// Returns the first bale whose tag id equals tagId exactly, using ordinal and
        /// case-sensitive comparison, or null when no bale matches or the list is empty.
        /// </summary>
        public static BaleData findBaleDataByTagId(string tagId, List<BaleData> baleList)
        {
            foreach (BaleData bale in baleList)
            {
                if (bale.tagId.Equals(tagId))
                    return bale;
            }

            return null;
        }

    }
}
