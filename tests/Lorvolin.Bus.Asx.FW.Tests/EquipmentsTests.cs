/*
 * Tests that an equipment type built from an XML definition creates plug-in objects from assembly
 * and class names. It also checks that several device tables read through static Instance
 * properties, the auto-log-on store and the enhancement settings give back fixed values. Load
 * wraps each test's inner XML in the same equipment root, so every type-definition test shares one
 * catalog name and one root plug-in class. The table tests read shared instances, so the values
 * they pin hold for the whole test run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Lorvolin.Bus.Asx.FW.Equipments;
using Xunit;

namespace Lorvolin.Bus.Asx.FW.Tests
{
    /// <summary>The equipment plug-ins that the test type definition names.</summary>
    public class TestCamera : IEquipment
    {
    }

    /// <summary>
    /// Implements no interface; the test checks NewControl's result only by its runtime type.
    /// </summary>
    public class TestControl
    {
    }

    public class PtzCommand : ICommand
    {
        /// <summary>
        /// Keeps the equipment passed to the constructor, so the test can check that NewCommand
        /// hands its equipment argument through.
        /// </summary>
        public readonly IEquipment Equipment;

        public PtzCommand(IEquipment equipment)
        {
            Equipment = equipment;
        }
    }

    public class DiscoverCommand : ICommand
    {
    }

    public class EquipmentTypeTests
    {
        /// <summary>
        /// Leaves the class value open: appending a class name and a closing quote completes it, as
        /// in Plugin + "TestCamera\"".
        /// </summary>
        private const string Plugin = "assembly=\"Lorvolin.Bus.Asx.FW.Tests.dll\" class=\"Lorvolin.Bus.Asx.FW.Tests.";

        /// <summary>
        /// Pastes inner raw between the root tags, so it must be well-formed XML or LoadXml throws
        /// before EquipmentType is built.
        /// </summary>
        private static EquipmentType Load(string inner)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<equipment name=\"WV-S1131\" version=\"1.00\" " + Plugin + "TestCamera\">" + inner + "</equipment>");
            return new EquipmentType(doc.DocumentElement);
        }

        [Fact]
        public void TypeDefinitionCreatesPluginControlAndCommands()
        {
            // Controls are looked up by type, type-level commands in the type section and
            // equipment commands in the commands section. Because these are separate, "ptz" later
            // counts as an equipment command but not as a type command.
            EquipmentType type = Load("<controls><control type=\"live\" " + Plugin + "TestControl\" /></controls>"
                + "<type><command name=\"discover\" " + Plugin + "DiscoverCommand\" /></type>"
                + "<commands><command name=\"ptz\" " + Plugin + "PtzCommand\" /></commands>"
                + "<informations><information name=\"Type\" value=\"Camera\" /></informations>");
            Assert.Equal("WV-S1131", type.CatalogName);
            Assert.Equal(EquipmentType.INFO_VALUE_TYPE_CAM, type.GetInfo(EquipmentType.INFO_NAME_TYPE));
            string value;
            // A missing information name gives false through TryGetInfo but an ArgumentException
            // through GetInfo.
            Assert.False(type.TryGetInfo(EquipmentType.INFO_NAME_INDEPENDENCE_TYPE, out value));
            Assert.Throws<ArgumentException>(() => type.GetInfo("Missing"));

            IEquipment camera = type.NewEquipment();
            Assert.IsType<TestCamera>(camera);
            Assert.IsType<TestControl>(type.NewControl("live"));
            // NewCommand passes the equipment to the plug-in's one-argument constructor;
            // Assert.Same shows the same instance arrives.
            Assert.Same(camera, Assert.IsType<PtzCommand>(type.NewCommand("ptz", camera)).Equipment);
            Assert.IsType<DiscoverCommand>(type.NewTypeCommand("discover"));
            Assert.True(type.ContainsCommandName("ptz"));
            Assert.False(type.ContainsTypeCommandName("ptz"));
            // Unknown names throw ArgumentException for controls, equipment commands and type
            // commands alike.
            Assert.Throws<ArgumentException>(() => type.NewControl("playback"));
            Assert.Throws<ArgumentException>(() => type.NewCommand("zoom", camera));
            Assert.Throws<ArgumentException>(() => type.NewTypeCommand("ptz"));
        }

        [Fact]
        public void DuplicateNamesAreRefused()
        {
            // Duplicates are refused while the definition is read, even for commands that name no
            // plug-in class, so the constructor itself throws.
            Assert.Throws<ArgumentException>(() => Load("<commands><command name=\"ptz\" /><command name=\"ptz\" /></commands>"));
            Assert.Throws<ArgumentException>(() => Load("<informations><information name=\"Type\" value=\"a\" /><information name=\"Type\" value=\"b\" /></informations>"));
        }
    }

    public class DeviceTableTests
    {
        [Fact]
        public void FishEyeCameras()
        {
            FishEyeCameraManager fishEye = FishEyeCameraManager.Instance;
            // Pins the built-in fish-eye table: three entries, the third with Type 3. The model
            // checks below go by catalog name, and an unknown name gives false rather than an
            // error.
            Assert.Equal(3, fishEye.FishEyeInfoList.Count);
            Assert.Equal(3, fishEye.FishEyeInfoList[2].Type);
            Assert.True(fishEye.IsMicLinkableCamera("WV-S4550L"));
            Assert.False(fishEye.IsMicLinkableCamera("WV-SF438"));
            Assert.False(fishEye.IsMicLinkableCamera("WV-S1131"));
            Assert.True(fishEye.Is5mFisheyeCamera("WV-S4150"));
            Assert.False(fishEye.Is5mFisheyeCamera("WV-X4171"));
            Assert.True(fishEye.Is9mXSeriesFisheyeCamera("WV-X4571L"));
            // Named settings are read with their own conversion; an unknown name throws
            // ArgumentException.
            Assert.Equal(1.5f, fishEye.GetAsFloat("DewarpDefaultZoom"));
            Assert.Equal(4, fishEye.GetAsInt("DewarpMaxPanel"));
            Assert.Throws<ArgumentException>(() => fishEye.GetAsInt("Missing"));
        }

        [Fact]
        public void ExternalDevicesDecoderExceptionsAndPcMor()
        {
            ExDeviceInfoManager devices = ExDeviceInfoManager.Instance;
            Assert.Equal("WV-CU950", devices.GetAsExDeviceInfo(2).CatalogName);
            Assert.Equal(ExDeviceInfoManager.ExDeviceLevel.Two, devices.GetAsExDeviceInfo(2).Level);
            // An index outside the table still returns an object, with a null CatalogName, while
            // an unknown catalog name below gives -1.
            Assert.Null(devices.GetAsExDeviceInfo(9).CatalogName);
            Assert.Equal(5, devices.GetAsExDeviceType("WV-CU980"));
            Assert.Equal(-1, devices.GetAsExDeviceType("WV-NONE"));

            Assert.True(H265DecoderTypeManager.Instance.ContainsNotSuppportedH265HardwareDecode("WV-SFV481"));
            Assert.False(H265DecoderTypeManager.Instance.ContainsNotSuppportedH265HardwareDecode("WV-S1131"));

            Assert.Equal(8, PcMorInfoManager.Instance.GetValueToInt("MaxPairPc"));
            Assert.Equal("PairPcSearch", PcMorInfoManager.Instance.GetValueToString("ServiceName"));
            // Unlike the other tables, a missing key here throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => PcMorInfoManager.Instance.GetValueToString("Missing"));
        }

        [Fact]
        public void ProductListsAndScreenLayouts()
        {
            // Load fills the list before the collection is read; the assert fixes both the
            // contents and their order.
            ProductType.Instance.Load();
            Assert.Equal(new[] { "WV-S1131", "WV-S6131", "WV-SFV481", "WV-X4171" }, ProductType.Instance.ProductTypeCollection());
            RS485Camera.Instance.Load();
            Assert.Contains("WV-CW590", RS485Camera.Instance.RS485CameraCollection());
            Assert.Equal("1,2,3,4", ScreenLayoutManager.Instance.GetAsStringList("Screen4"));
            // An unknown layout name gives null, not an exception.
            Assert.Null(ScreenLayoutManager.Instance.GetAsStringList("Screen5"));
        }
    }

    public class MultiAutoLogOnTests
    {
        [Fact]
        public void StoreReplacesFindsAndDeletes()
        {
            var store = MultiAutoLogOnInfoManager.Instance;
            // Entries are keyed by all three strings together. A second Add with the same keys
            // replaces the value, and the value need not be a string.
            store.Add("eq1", "main", "c1", "first");
            store.Add("eq1", "main", "c1", "second");
            store.Add("eq1", "sub", "c1", 3);
            Assert.Equal("second", store.GetValue("eq1", "main", "c1"));
            Assert.True(store.Search("eq1", "sub", "c1"));
            store.Delete("eq1", "sub", "c1");
            Assert.False(store.Search("eq1", "sub", "c1"));
            Assert.Null(store.GetValue("eq2", "main", "c1"));
            // The store is shared, so clearing it at the end keeps these entries from reaching
            // other tests.
            store.DeleteAll();
            Assert.False(store.Search("eq1", "main", "c1"));
        }
    }

    public class EnhancementInfoTests
    {
        [Fact]
        public void SettingsAreForcedIntoTheirRanges()
        {
            // Each setter forces its value into range instead of throwing, as the asserts show. A
            // 19-character name keeps its first 16 characters, snow level 0 rises to 1 and mode 5
            // comes back as 1. DTCC level 300 drops to 255 while mode 2 stands, noise level 37
            // becomes 36, precision 0 becomes 1 and IsUse -1 becomes 0. The end ratio point passes
            // through unchanged.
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
