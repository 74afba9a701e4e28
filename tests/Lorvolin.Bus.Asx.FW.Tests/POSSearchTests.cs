/*
 * Checks the search-condition managers of the POS transaction layer: the default condition sets
 * for each language and the lineup read from an XML file beside the assembly. The lineup test
 * overwrites that shipped file and restores its text in a finally block, so later reads see the
 * original content again.
 */
using System.IO;
using Lorvolin.Bus.Asx.FW.POSTransaction;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    public class POSSearchTests
    {
        [Fact]
        public void DefaultConditionsPerLanguageWithEnglishFallback()
        {
            // The manager is a singleton. "ru" and "ja" get their own titles, while "pt" gets the
            // English "Refund", so a language without its own set falls back to English.
            var manager = DefaultSearchConditionManager.Instance;
            var japanese = manager.GetDefaultInfo("ja");
            Assert.Equal(2, japanese.Count);
            Assert.Equal("返品", japanese[1].Title);
            Assert.Equal(2, japanese[1].Items[1].MainItem);
            Assert.Equal("10000", japanese[0].Items[0].Value);
            Assert.Equal("Возврат", manager.GetDefaultInfo("ru")[1].Title);
            Assert.Equal("Refund", manager.GetDefaultInfo("pt")[1].Title);
            var chinese = manager.GetDefaultInfo("zh-CN");
            Assert.Equal("退货", chinese[1].Title);
            // Assert.Same requires the very list object returned for "zh-CN", the last language
            // requested, and not an equal copy.
            Assert.Same(chinese, manager.DefaultSearchConditionList);
        }

        [Fact]
        public void LineupSkipsDisabledOutOfRangeAndRepeatedOrders()
        {
            Assert.Equal(new[] { 1, 2, 3 }, SearchConditionLineupManager.Instance.GetLineupInfo("en").Values);
            string file = Path.Combine(Path.Combine(SearchConditionLineupManager.GetAssemblyPath(), "aplxml"), "POS_SearchConditionLineup.xml");
            string shipped = File.ReadAllText(file);
            try
            {
                // Keys are orders and values are MainItem numbers. Item 2 takes order 1. Items 1
                // and 4 both claim order 2, and only the first one (item 1) is kept. Item 3 is
                // disabled, and item 5's order of 1025 is out of range. Item 6 takes order 4. This
                // gives keys 1, 2, 4 and values 2, 1, 6.
                File.WriteAllText(file, "<SearchConditionLineup><SearchCondition MainItem=\"1\" ListOfOrder=\"2\" Enable=\"1\" />"
                    + "<SearchCondition MainItem=\"2\" ListOfOrder=\"1\" Enable=\"1\" /><SearchCondition MainItem=\"3\" ListOfOrder=\"3\" Enable=\"0\" />"
                    + "<SearchCondition MainItem=\"4\" ListOfOrder=\"2\" Enable=\"1\" /><SearchCondition MainItem=\"5\" ListOfOrder=\"1025\" Enable=\"1\" />"
                    + "<SearchCondition MainItem=\"6\" ListOfOrder=\"4\" Enable=\"1\" /></SearchConditionLineup>");
                // This result differs from the first call, so the lineup is read again from the
                // file on each call.
                var lineup = SearchConditionLineupManager.Instance.GetLineupInfo("en");
                Assert.Equal(new[] { 1, 2, 4 }, lineup.Keys);
                Assert.Equal(new[] { 2, 1, 6 }, lineup.Values);
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    }
}
