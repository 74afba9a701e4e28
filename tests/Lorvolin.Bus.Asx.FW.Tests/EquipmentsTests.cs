using System.Drawing;
using Lorvolin.Bus.Asx.FW.Equipments;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    public class MultiAutoLogOnTests
    {
        [Fact]
        public void StoreReplacesFindsAndDeletes()
        {
            var store = MultiAutoLogOnInfoManager.Instance;
            store.Add("eq1", "main", "c1", "first");
            store.Add("eq1", "main", "c1", "second");
            store.Add("eq1", "sub", "c1", 3);
            Assert.Equal("second", store.GetValue("eq1", "main", "c1"));
            Assert.True(store.Search("eq1", "sub", "c1"));
            store.Delete("eq1", "sub", "c1");
            Assert.False(store.Search("eq1", "sub", "c1"));
            Assert.Null(store.GetValue("eq2", "main", "c1"));
            store.DeleteAll();
            Assert.False(store.Search("eq1", "main", "c1"));
        }
    }

    public class EnhancementInfoTests
    {
        [Fact]
        public void SettingsAreForcedIntoTheirRanges()
        {
            var info = new EnhancementInfo();
            info.ParamName = "0123456789abcdefXYZ";
            info.ParamSnow.Level = 0;
            info.ParamSnow.Mode = 5;
            info.ParamDtcc.Level = 300;
            info.ParamDtcc.Mode = 2;
            info.ParamFrmsyn.NoiseLevel = 37;
            info.ParamFrmsyn.Precision = 0;
            info.ParamMask.IsUse = -1;
            info.ParamMask.EndPosRatio = new Point(3, 4);
            Assert.Equal("0123456789abcdef", info.ParamName);
            Assert.Equal(1, info.ParamSnow.Level);
            Assert.Equal(1, info.ParamSnow.Mode);
            Assert.Equal(255, info.ParamDtcc.Level);
            Assert.Equal(2, info.ParamDtcc.Mode);
            Assert.Equal(36, info.ParamFrmsyn.NoiseLevel);
            Assert.Equal(1, info.ParamFrmsyn.Precision);
            Assert.Equal(0, info.ParamMask.IsUse);
            Assert.Equal(new Point(3, 4), info.ParamMask.EndPosRatio);
        }
    }
}
