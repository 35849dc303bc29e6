/*
 * Builds fixed option sets for the order-list filters, each as a label-to-value dictionary paired
 * with a list of the same labels. The constructor fills all seven pairs once, so an instance is
 * ready right after construction. Calling a public Bind method again adds the same keys a second
 * time, and Dictionary.Add throws on a duplicate key. BindArrayWithCombo hands a label list to a
 * Picker, and the matching dictionary maps each label to its value string.
 */
using System;
using System.Collections.Generic;
using CheckBox = Microsoft.Maui.Controls.CheckBox;
using Picker = Microsoft.Maui.Controls.Picker;

namespace Belbeza.Helper
{
    class OrderListFiltersHelper
    {
        /// <summary>
        /// Keys are the labels shown to the user, and values are the codes each label maps to.
        /// </summary>
        public Dictionary<String, String> retailWholseSaleArrayDict = new Dictionary<String, String>();
        public Dictionary<String, String> sortArrayDict = new Dictionary<String, String>();
        public Dictionary<String, String> pickingByDict = new Dictionary<String, String>();
        public Dictionary<String, String> batchSizeDict = new Dictionary<String, String>();
        public Dictionary<String, String> pickingStepsDict = new Dictionary<String, String>();
        public Dictionary<String, String> orderTypeDict = new Dictionary<String, String>();
        public Dictionary<String, String> roleDict = new Dictionary<String, String>();

        /// <summary>
        /// Each list holds its dictionary's labels in the order they were added, which gives a
        /// fixed display order that Dictionary enumeration does not promise.
        /// </summary>
        public List<String> retailWholseSaleArrayList = new List<String>();
        public List<String> sortArrayList = new List<String>();
        public List<String> pickingByList = new List<String>();
        public List<String> batchSizeList = new List<String>();
        public List<String> pickingStepsList = new List<String>();
        public List<String> orderTypeList = new List<String>();
        public List<String> roleList = new List<String>();

        /// <summary>
        /// Each Bind call touches only its own dictionary and list, so the order of these calls
        /// does not change the result.
        /// </summary>
        public OrderListFiltersHelper()
        {
            BindSortDict();
            BindRetailWholeSaleDict();
            BindPickingByDict();
            BindPickBatchSizeDict();
            BindPickingStepsDict();
            BindOrderTypeDict();
            BindRoleDict();
        }

        private void BindSortDict()
        {
            sortArrayDict.Add("Sort by Date Desc", "date-desc");
            sortArrayDict.Add("Sort by Date Asc", "date-asc");

            sortArrayList.Add("Sort by Date Desc");
            sortArrayList.Add("Sort by Date Asc");
        }

        private void BindRoleDict()
        {
            roleDict.Add("Pick", "0");
            roleDict.Add("Pack", "1");

            roleList.Add("Pick");
            roleList.Add("Pack");
        }

        public void BindRetailWholeSaleDict()
        {
            // Any Type maps to the comma-joined codes of the two other entries, 0 and 1.
            retailWholseSaleArrayDict.Add("Any Type", "0,1");
            retailWholseSaleArrayDict.Add("Retail", "0");
            retailWholseSaleArrayDict.Add("WholeSale", "1");


            retailWholseSaleArrayList.Add("Any Type");
            retailWholseSaleArrayList.Add("Retail");
            retailWholseSaleArrayList.Add("WholeSale");



        }

        public void BindPickingByDict()
        {
            pickingByDict.Add("To Pick", "0");
            pickingByDict.Add("In Picking", "1");
            // All maps to an empty string rather than to a code.
            pickingByDict.Add("All", "");

            pickingByList.Add("To Pick");
            pickingByList.Add("In Picking");
            pickingByList.Add("All");


        }

        public void BindOrderTypeDict()
        {
            orderTypeDict.Add("Non Edi Order", "0");
            orderTypeDict.Add("Edi Order", "1");

            orderTypeList.Add("Non Edi Order");
            orderTypeList.Add("Edi Order");


        }

        public void BindPickingStepsDict()
        {
            // The three-step label maps to 0 and the two-step label maps to 1.
            pickingStepsDict.Add("3 Steps (Location Barcode, Pick Tray Barcode & Item Barcode)", "0");
            pickingStepsDict.Add("2 Steps (Location Barcode & Pick Tray Barcode)", "1");

            pickingStepsList.Add("3 Steps (Location Barcode, Pick Tray Barcode & Item Barcode)");
            pickingStepsList.Add("2 Steps (Location Barcode & Pick Tray Barcode)");
        }

        public void BindPickBatchSizeDict()
        {
            // Batch sizes 1 to 10 map to identical text, so for this set the label and the value
            // are the same.
            batchSizeDict.Add("1", "1");
            batchSizeDict.Add("2", "2");
            batchSizeDict.Add("3", "3");
            batchSizeDict.Add("4", "4");
            batchSizeDict.Add("5", "5");
            batchSizeDict.Add("6", "6");
            batchSizeDict.Add("7", "7");
            batchSizeDict.Add("8", "8");
            batchSizeDict.Add("9", "9");
            batchSizeDict.Add("10", "10");

            batchSizeList.Add("1");
            batchSizeList.Add("2");
            batchSizeList.Add("3");
            batchSizeList.Add("4");
            batchSizeList.Add("5");
            batchSizeList.Add("6");
            batchSizeList.Add("7");
            batchSizeList.Add("8");
            batchSizeList.Add("9");
            batchSizeList.Add("10");
        }


        public void BindArrayWithCombo(List<String> keyValuePairs, Picker comboBox)
        {
            // The picker gets the list itself, so it shows the labels in list order; turning a
            // chosen label into its code goes through the matching dictionary.
            comboBox.ItemsSource = keyValuePairs;

            comboBox.SelectedItem = "Key";

        }
    }
}
