/*
 * xUnit tests for OsciDevice covering demo construction, cloning, parsing from bytes and from
 * JSON, comparison, settings copy, probe name conversion, trigger readiness, the derived channel
 * rate and range clamping. ChangedDevice moves several device settings, one channel and the
 * not-allowed list away from the demo values. The clone and update tests use it so a round trip
 * has to carry device fields, the channel list and NotAllowedChannels together. The JSON tests
 * build rows that match, miss or malform against the demo device's four channels.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelviRix.Osci.Tests
{
    public class OsciDeviceTests
    {
        /// <summary>
        /// Changes acquisition mode, sample rate, record time, pre-trigger, logic type, the second
        /// channel's range, and adds one not-allowed channel.
        /// </summary>
        private static OsciDevice ChangedDevice()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();
            dev.AcquisitionMode = AcquisitionModeType.FREERUN;
            dev.SampleRate = 200000;
            dev.RecordTime = 5000;
            dev.PreTrigger = 20;
            dev.LogicType = MultiLogicType.AND;
            dev.Channels[1].Range = RangeType.RT_10V;
            dev.NotAllowedChannels.Add(new OsciChannel { ChNo = 5, ChLabel = "CH5" });
            return dev;
        }

        [Fact]
        public void CreateDemoDevice_HasFourNumberedChannels()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();

            // ConvertAll yields a list, which Assert.Equal compares element by element against the
            // array.
            Assert.Equal(new[] { 1, 2, 3, 4 }, dev.Channels.ConvertAll(c => c.ChNo));
            Assert.Equal(new[] { "CH1", "CH2", "CH3", "CH4" }, dev.Channels.ConvertAll(c => c.ChLabel));
        }

        [Fact]
        public void Clone_KeepsSettingsAndChannels()
        {
            OsciDevice dev = ChangedDevice();

            OsciDevice copy = OsciDevice.Clone(dev);

            Assert.True(copy.CompareTo(dev));
            Assert.Equal(AcquisitionModeType.FREERUN, copy.AcquisitionMode);
            Assert.Equal(200000, copy.SampleRate);
            Assert.Equal(5000, copy.RecordTime);
            Assert.Equal(20, copy.PreTrigger);
            Assert.Equal(MultiLogicType.AND, copy.LogicType);
            Assert.Equal(4, copy.Channels.Count);
            Assert.Equal(RangeType.RT_10V, copy.Channels[1].Range);
            Assert.Equal("CH5", Assert.Single(copy.NotAllowedChannels).ChLabel);

            // 恢复到已有设备时不重复通道
            Assert.True(copy.Parse(dev.GetBytes()));
            Assert.Equal(4, copy.Channels.Count);
            Assert.Single(copy.NotAllowedChannels);
        }

        [Fact]
        public void Parse_Bytes_RejectsNonZeroLead()
        {
            byte[] data = OsciDevice.CreateDemoDevice().GetBytes();
            // The serialized form is expected to start with a zero byte; any other lead value must
            // make Parse return false.
            data[0] = 1;

            Assert.False(new OsciDevice().Parse(data));
        }

        [Fact]
        public void Parse_Json_AppliesEntriesToNamedChannels()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();
            // Each row holds "ChNo,SubChNo", label, coupling, probe, range, AB mode, A, B and
            // unit. Row "9,0" names no demo channel, "x" is not a number, and "3" has no
            // sub-channel part plus invalid enum names.
            JToken init = JToken.Parse(@"{ ""高速采集设备"": { ""采集频率"": 200000, ""采集组"": [ [
                [""2,0"", ""Volt"", ""AC"", ""PT_10"", ""RT_10V"", true, 2.0, 0.5, ""Amps/s""],
                [""9,0"", ""None"", ""AC"", ""PT_10"", ""RT_10V"", false, 1, 0, ""V""],
                [""x"", ""Bad"", ""AC"", ""PT_10"", ""RT_10V"", false, 1, 0, ""V""],
                [""3"", ""L3"", ""BAD"", ""BAD"", ""BAD"", false, 1, 0, ""V""] ] ] } }");

            Assert.True(dev.Parse(init));

            Assert.Equal(200000, dev.SampleRate);
            // Only the rows for channels 2 and 3 remain; the rows for 9 and "x" are dropped and
            // the list shrinks from four.
            Assert.Equal(2, dev.Channels.Count);
            OsciChannel ch = dev.Channels[0];
            Assert.Equal(2, ch.ChNo);
            Assert.Equal("Volt", ch.ChLabel);
            Assert.Equal(CouplingMode.AC, ch.Coupling);
            Assert.Equal(ProbeType.PT_10, ch.Probe);
            Assert.Equal(RangeType.RT_10V, ch.Range);
            Assert.True(ch.ABModeOn);
            Assert.Equal(2.0, ch.A);
            Assert.Equal(0.5, ch.B);
            // The unit "Amps/s" is cut to "Amps" by the Unit setter.
            Assert.Equal("Amps", ch.Unit);
            ch = dev.Channels[1];
            Assert.Equal(3, ch.ChNo);
            Assert.Equal("L3", ch.ChLabel);
            // Invalid coupling, probe and range text leaves DC, PT_1 and RT_5V on the channel.
            Assert.Equal(CouplingMode.DC, ch.Coupling);
            Assert.Equal(ProbeType.PT_1, ch.Probe);
            Assert.Equal(RangeType.RT_5V, ch.Range);
        }

        [Fact]
        public void Parse_Json_NoMatchKeepsChannelsAndMissingDeviceFails()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();

            // When no row matches an existing channel, all four demo channels are kept unchanged
            // and Parse still succeeds.
            Assert.True(dev.Parse(JToken.Parse(@"{ ""高速采集设备"": { ""采集组"": [ [ [""7,0"", ""L"", ""AC"", ""PT_10"", ""RT_1V"", false, 1, 0, ""V""] ] ] } }")));
            Assert.Equal(4, dev.Channels.Count);
            Assert.Equal(CouplingMode.DC, dev.Channels[0].Coupling);

            // Without the device object at the top level, Parse returns false.
            Assert.False(dev.Parse(JToken.Parse(@"{ ""其他"": {} }")));
        }

        [Fact]
        public void CompareTo_FalseOnChangedSettingOrChannel()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();
            OsciDevice other = OsciDevice.Clone(dev);
            Assert.True(dev.CompareTo(other));

            other.PreTrigger = 30;
            Assert.False(dev.CompareTo(other));

            // A fresh clone before each change keeps exactly one difference in play per assertion.
            other = OsciDevice.Clone(dev);
            other.RecordTime = 5000;
            Assert.False(dev.CompareTo(other));

            other = OsciDevice.Clone(dev);
            other.Channels[3].OrTrigger = OrTriggerType.FALL;
            Assert.False(dev.CompareTo(other));
        }

        [Fact]
        public void UpdateSetting_CopiesSettingsAndChannels()
        {
            OsciDevice src = ChangedDevice();
            src.Channels[2].ChLabel = "Phase";
            // The target starts from the default constructor, so UpdateSetting must bring in all
            // four channels; unlike the channel-level copy, the label "Phase" is taken over.
            OsciDevice dev = new OsciDevice();

            dev.UpdateSetting(src);

            Assert.True(dev.CompareTo(src));
            Assert.Equal(5000, dev.RecordTime);
            Assert.Equal(4, dev.Channels.Count);
            Assert.Equal("Phase", dev.Channels[2].ChLabel);
            Assert.Equal(3, dev.Channels[2].ChNo);
            Assert.Equal(RangeType.RT_10V, dev.Channels[1].Range);
        }

        [Theory]
        [InlineData(ProbeType.PT_10, "10")]
        [InlineData(ProbeType.PT_1A, "C1")]
        [InlineData(ProbeType.PT_10A, "C10")]
        [InlineData(ProbeType.PT_100A, "C100")]
        public void ConvertProbe_BothWays(ProbeType probe, string param)
        {
            Assert.Equal(param, OsciDevice.ConvertProbeToParam(probe));
            Assert.Equal(probe, OsciDevice.ConvertParamToProbe(param));
        }

        [Fact]
        public void CheckTriggerSettingReady_FollowsLogicType()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();
            // The demo device has no trigger set, so it is not ready.
            Assert.False(dev.CheckTriggerSettingReady());

            dev.Channels[2].OrTrigger = OrTriggerType.RISE;
            // Under the demo logic type, one channel's OrTrigger is enough.
            Assert.True(dev.CheckTriggerSettingReady());

            dev.LogicType = MultiLogicType.AND;
            // Under AND the OrTrigger on channel 3 no longer counts; setting an AndTrigger on
            // channel 4 makes it ready.
            Assert.False(dev.CheckTriggerSettingReady());
            dev.Channels[3].AndTrigger = AndTriggerType.HIGH;
            Assert.True(dev.CheckTriggerSettingReady());
        }

        [Fact]
        public void GetChannelsSampleRate_DividesByFirstRatio()
        {
            OsciDevice dev = OsciDevice.CreateDemoDevice();
            dev.Channels[0].SampleRateRatio = 4;
            dev.Channels[1].SampleRateRatio = 2;

            // Only the first channel's ratio applies: 100000 / 4 = 25000, and the second channel's
            // 2 is ignored. A default device expects 100000, the rate undivided.
            Assert.Equal(25000, dev.GetChannelsSampleRate());
            Assert.Equal(100000, new OsciDevice().GetChannelsSampleRate());
        }

        [Fact]
        public void SampleRateAndRecordTime_ArePinnedToRange()
        {
            OsciDevice dev = new OsciDevice { SampleRate = 999, RecordTime = 99 };
            // Sample rate is clamped to 1000..10000000 and record time to 100..10000000, so 999
            // becomes 1000 and 99 becomes 100.
            Assert.Equal(1000, dev.SampleRate);
            Assert.Equal(100, dev.RecordTime);

            dev.SampleRate = 10000001;
            dev.RecordTime = 10000001;
            // On the high side, 10000001 becomes 10000000 for both values.
            Assert.Equal(10000000, dev.SampleRate);
            Assert.Equal(10000000, dev.RecordTime);
        }
    }
}
