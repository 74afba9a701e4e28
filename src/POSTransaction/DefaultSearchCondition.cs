/*
 * Holds default POS search conditions. Each condition carries a display order, a title and an item
 * list that starts empty, and each item carries its own order, main and sub item numbers and a
 * string value.
 */
using System.Collections.Generic;

namespace Lorvolin.Bus.Asx.FW.POSTransaction
{
    /// <summary>
    /// POS検索条件の既定値(1件)
    /// </summary>
    public class DefaultSearchCondition
    {
        public DefaultSearchCondition(byte listOfOrder, string title)
        {
            // As a byte, a condition's order is limited to 0 to 255, while an item's order is an
            // int.
            ListOfOrder = listOfOrder;
            Title = title;
            // The list cannot be replaced from outside, but callers fill it through Items itself.
            Items = new List<DefaultSearchConditionItem>();
        }

        /// <summary>表示順</summary>
        public byte ListOfOrder { get; private set; }
        /// <summary>タイトル</summary>
        public string Title { get; private set; }
        /// <summary>検索条件項目</summary>
        public List<DefaultSearchConditionItem> Items { get; private set; }
    }

    /// <summary>
    /// POS検索条件の項目
    /// </summary>
    public class DefaultSearchConditionItem
    {
        public DefaultSearchConditionItem(int listOfOrder, int mainItem, int subItem, string value)
        {
            // Values are stored as given; nothing is range-checked.
            ListOfOrder = listOfOrder;
            MainItem = mainItem;
            SubItem = subItem;
            Value = value;
        }

        /// <summary>表示順</summary>
        public int ListOfOrder { get; private set; }
        /// <summary>メイン項目</summary>
        public int MainItem { get; private set; }
        /// <summary>サブ項目</summary>
        public int SubItem { get; private set; }
        /// <summary>値</summary>
        public string Value { get; private set; }
    }
}
