using System;
using System.IO;
using Lorvolin.Bus.Asx.FW.Common;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    [Collection("Constants")]
    public class SanyoDvrTests
    {
        [Fact]
        public void RecorderListSkipsBadRowsAndOpensItsAddress()
        {
            SanyoDvrManager manager = SanyoDvrManager.Instance;
            var names = manager.GetRecorderNameList();
            Assert.Equal(new[] { "本店レコーダー", "倉庫", "事務所" }, names.Values);
            Assert.True(manager.SearchId(2));
            Assert.False(manager.SearchId(3));

            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                manager.StartOperatingWindow(0);
                manager.StartOperatingWindow(1);
                manager.StartOperatingWindow(9);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("Internet Explorer: http://127.0.0.10" + Environment.NewLine + "Internet Explorer: http://127.0.0.1:8080" + Environment.NewLine, output.ToString());
        }
    }
}
