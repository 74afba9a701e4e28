/*
 * xUnit checks of CameraSettingManager. They cover per-model camera information, the fallback for
 * unknown models, master tables and misses, image patterns, and lookups that depend on the
 * recorder ID and version. Every test uses the one CameraSettingManager.Instance, so the expected
 * numbers are tied to the settings data that it loads.
 */
using System.Linq;
using Lorvolin.Bus.Asx.FW.Common;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    public class CameraSettingTests
    {
        /// <summary>
        /// The first test to touch this property triggers the singleton's loading.
        /// </summary>
        private static CameraSettingManager Cameras
        {
            get { return CameraSettingManager.Instance; }
        }

        [Fact]
        public void CameraInfoForSeveralModels()
        {
            // One GetCamInfo call is expected to fill category, resolution, rate, quality, the
            // recording flag and bitrate together.
            CameraSettingManager.CamInfo info = Cameras.GetCamInfo("WV-S1131", 2, 1920, 1080, 0);
            Assert.Equal("network", info.camconfig.category.name);
            Assert.Equal("1920x1080", info.resolution.defresolution.name);
            Assert.Equal(new[] { 1, 2, 3, 4 }, info.resolution.resolutionlist.Select(r => r.id));
            Assert.Equal(30, info.rate.defrate.value);
            Assert.Equal(2, info.quality.defquality.id);
            Assert.True(info.isecording);
            Assert.Equal(1, info.bitrate.id);
            // With different arguments, GetBitRate is expected to give id 2 instead of the 1 found
            // through GetCamInfo.
            Assert.Equal(2, Cameras.GetBitRate("WV-S1131", 2, 1920, 1080, 2, 4, 1).id);

            // A resolution-specific setting wins over the general one.
            Assert.Equal(5, Cameras.GetRateList("WV-S6131", 2, 640, 360).defrate.value);
            // 1280x720 gets 30 while 640x360 got 5, so only the smaller size has its own entry.
            Assert.Equal(30, Cameras.GetRateList("WV-S6131", 2, 1280, 720).defrate.value);
            // The same query shape gives bitrate 3 for this model against 1 for WV-S1131.
            Assert.Equal(3, Cameras.GetCamInfo("WV-S6131", 2, 1280, 720, 0).bitrate.id);

            Assert.False(Cameras.IsRecording("WV-S1131", 1, 640, 360));
            Assert.True(Cameras.CheckH265Function("WV-S1131"));
            Assert.False(Cameras.CheckH265Function("WV-S6131"));
            CameraSettingManager.CompListInfo comps = Cameras.GetCompList("WV-S1111");
            Assert.Equal(2, comps.defcomp);
            // Equal on arrays checks order, so the expected list is 2, 5, 1 exactly and not
            // sorted.
            Assert.Equal(new[] { 2, 5, 1 }, comps.complist);
            Assert.Equal(4, Cameras.GetMaxStreamCount("WV-S1131"));
            Assert.Equal(2, Cameras.GetMaxStreamCount("WV-S6131"));
            Assert.Equal(1, Cameras.GetCategory("WV-S8530"));
            Assert.True(Cameras.IsOtherCamera("XYZ-ONVIF"));
            Assert.False(Cameras.IsOtherCamera("WV-S1131"));
            // Adding or removing a model in the settings data changes this count of 5.
            Assert.Equal(5, Cameras.GetAllCameraModel().Count);
        }

        [Fact]
        public void UnknownModelFallsBackToTheEtcCategory()
        {
            // An unknown model is expected to get the fallback values: bitrate 4, default
            // compression 1, category 0 and one stream.
            CameraSettingManager.CamInfo info = Cameras.GetCamInfo("XX-UNKNOWN", 2, 640, 360, 0);
            Assert.Equal("その他", info.camconfig.category.name);
            Assert.Equal("640x360", info.resolution.defresolution.name);
            Assert.Equal(4, info.bitrate.id);
            Assert.Equal(1, Cameras.GetCompList("XX-UNKNOWN").defcomp);
            Assert.Equal(0, Cameras.GetCategory("XX-UNKNOWN"));
            Assert.Equal(1, Cameras.GetMaxStreamCount("XX-UNKNOWN"));
            // No etc setting for H.265 either: nothing to answer.
            Assert.Null(Cameras.GetCamInfo("XX-UNKNOWN", 5, 640, 360, 0));
        }

        [Fact]
        public void MasterTablesAndMissingEntries()
        {
            Assert.Equal("1280x720", Cameras.GetResolutionByID(3).name);
            Assert.Null(Cameras.GetResolutionByID(99));
            Assert.Equal(5, Cameras.GetAllResorution().resolution.Count);
            Assert.Equal(3, Cameras.GetAllQuality().quality.Count);
            Assert.Null(Cameras.GetQualityByID(9));
            // GetRateByVal searches by rate value, so value 15 gives id 3 and value 7 gives null.
            Assert.Equal(3, Cameras.GetRateByVal(15).id);
            Assert.Null(Cameras.GetRateByVal(7));
            Assert.Equal(4, Cameras.GetRecParamByWidthAndHeight(1920, 1080));
            // An unknown size gives 0 instead of null.
            Assert.Equal(0, Cameras.GetRecParamByWidthAndHeight(100, 100));
            // JPEG has no bitrate table: the camera information is incomplete.
            Assert.Null(Cameras.GetCamInfo("WV-S1131", 1, 640, 360, 0));
            // This call differs from the one at 894 in two arguments and is expected to give null.
            Assert.Null(Cameras.GetBitRate("WV-S1131", 2, 1920, 1080, 3, 4, 0));
        }

        [Fact]
        public void ImagePatterns()
        {
            int defResolution = 0;
            // The pattern number is the return value and the default resolution comes back through
            // the ref argument.
            Assert.Equal(2, Cameras.GetImagePattern("WV-S8530", 2, 2, ref defResolution));
            Assert.Equal(5, defResolution);
            Assert.Equal("ImageCapMode=4:3", Cameras.GetImagePatternCgiParam(2));
            // A pattern with no CGI parameter gives null.
            Assert.Null(Cameras.GetImagePatternCgiParam(3));
            Assert.Equal(new[] { 2, 5 }, Cameras.GetResolutionList("WV-S8530", 2, 0, 0, 2).resolutionlist.Select(r => r.id));
            // An unmatched pattern gives -1; defResolution is not checked after this call.
            Assert.Equal(-1, Cameras.GetImagePattern("WV-S8530", 2, 1, ref defResolution));
        }

        [Fact]
        public void RecorderDependentLookupsFollowTheRecorderVersion()
        {
            // These overloads take a recorder ID and a recorder version in addition to the usual
            // arguments.
            Assert.Equal(3, Cameras.GetRecParamResolutionId(1, 4, "1.00").recid);
            Assert.Equal(3, Cameras.GetRecParamByWidthAndHeight(2, 1280, 720, "2.10").resolutionid);
            Assert.Equal(1, Cameras.GetRecParamRecId(1, 1, "1.00").recid);
            // An unknown resolution id 5 and an unknown recorder 9 both give null.
            Assert.Null(Cameras.GetRecParamResolutionId(1, 5, "1.00"));
            Assert.Null(Cameras.GetRecParamRecId(9, 1, "1.00"));

            CameraSettingManager.CompListInfo comps = Cameras.GetRecorderCompressList(1, "WV-S1131", "1.50");
            Assert.Equal(new[] { 2, 1 }, comps.complist);
            // The same query gives different defaults for versions 1.50 and 2.00 and nothing for
            // 0.90, so the answer depends on the version passed.
            Assert.Equal("1280x720", Cameras.GetRecorderResolutionList(1, "WV-S1131", 2, "1.50").defresolution.name);
            Assert.Equal("1920x1080", Cameras.GetRecorderResolutionList(1, "WV-S1131", 2, "2.00").defresolution.name);
            Assert.Null(Cameras.GetRecorderResolutionList(1, "WV-S1131", 2, "0.90"));
            // WV-S8530 has no compression list for recorder 1 at version 1.00.
            Assert.Null(Cameras.GetRecorderCompressList(1, "WV-S8530", "1.00"));
            // The expected order is 5, 2, the reverse of the 2, 5 checked at 954, and the
            // assertion checks order.
            Assert.Equal(new[] { 5, 2 }, Cameras.GetRecorderResolutionList(1, "WV-S8530", 2, 2, "2.00").resolutionlist.Select(r => r.id));

            int defResolution = 0;
            Assert.Equal(2, Cameras.GetImagePattern(1, "WV-S8530", 2, 2, "2.00", ref defResolution));
            Assert.Equal(5, defResolution);
            // An unknown model gives -1, as at 955.
            Assert.Equal(-1, Cameras.GetImagePattern(1, "WV-S9999", 2, 2, "2.00", ref defResolution));
        }
    }
}
