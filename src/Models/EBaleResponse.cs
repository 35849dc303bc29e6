/*
 * Models a reply holding a status, a message and a list of bale records, each made of bale, header
 * and lot fields as strings or decimals. baleExistInList decides whether a record is present by
 * comparing bale ids only.
 */
using System.Collections.ObjectModel;

namespace Belbeza.Models
{
    public class EBaleDataResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public List<EBaleData> list { get; set; }

        /// <summary>
        /// Compares only bd_ebid with string.Equals and returns on the first match, so a record
        /// with the same id but other fields differing still counts as present. An empty list gives
        /// false, and a list entry with a null bd_ebid throws.
        /// </summary>
        public static bool baleExistInList(EBaleData bale, ObservableCollection<EBaleData> list)
        {
            foreach (EBaleData b in list)
            {
                if (b.bd_ebid.Equals(bale.bd_ebid))
                    return true;
            }

            return false;
        }

    }

    public class EBaleData
    {
        public string bd_ebid { get; set; }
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
    }

}
