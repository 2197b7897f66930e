/*
 * xUnit tests for OsciChannel covering binary storing and restoring, cloning, both comparisons,
 * settings copy, the Unit length cap and change notification. The Store helper serializes a
 * channel to a byte array, and byte equality serves as the clone check. Truncated copies of the
 * same bytes drive the restore-failure case. That test reads log.txt in the base directory, the
 * file LogWriter appends to.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MelviRix.Osci.Tests
{
    public class OsciChannelTests
    {
        /// <summary>
        /// Serializes a channel through StoreData into a byte array.
        /// </summary>
        private static byte[] Store(OsciChannel ch)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            ch.StoreData(writer);
            // Closing the writer flushes it; MemoryStream.ToArray still returns the bytes after
            // the stream is closed.
            writer.Close();
            return stream.ToArray();
        }

        [Fact]
        public void RestoreData_CutShort_ReturnsFalseAndLogsError()
        {
            string log = Path.Combine(AppContext.BaseDirectory, "log.txt");
            // Existing lines are counted first because log.txt accumulates across runs, so only
            // the growth is checked.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            byte[] data = Store(new OsciChannel());

            // The reader sees the stored bytes minus the last two, so restoring runs out of data
            // partway through.
            BinaryReader reader = new BinaryReader(new MemoryStream(data, 0, data.Length - 2));
            Assert.False(new OsciChannel().RestoreData(reader));

            string[] lines = File.ReadAllLines(log);
            Assert.Equal(before + 1, lines.Length);
            Assert.Contains("Error", lines.Last());
            // A fresh read on the exhausted reader yields the framework's end-of-stream message,
            // which the test expects to appear in the logged line.
            Assert.Contains(Assert.Throws<EndOfStreamException>(() => reader.ReadInt32()).Message, lines.Last());
        }

        [Fact]
        public void Clone_KeepsStoredFields()
        {
            // Many stored fields get distinct values, so any field Clone drops shows up as a byte
            // difference.
            OsciChannel ch = new OsciChannel
            {
                ChNo = 3, SubChNo = 2, ChLabel = "U1", Visible = false, Coupling = CouplingMode.AC,
                DOCancel = true, Probe = ProbeType.PT_100A, Range = RangeType.RT_66_7mv, Offset = 0.5,
                Scale = 2.5, OrTrigger = OrTriggerType.WINOut, AndTrigger = AndTriggerType.WLIn,
                TriggerLevel = 1.25, TriggerWin = 0.75, ABModeOn = true, A = 3.5, B = -1.5,
                Module = ElementModuleType.M720250.ToString(), SerialNo = "S9", BWidth = (int)BWidthType.BW_1_MHz,
                FreqCutoff = 40, SampleRateRatio = 8, Unit = "kW", Ratio = 0.01, Resistance = 15,
                ConType = 1, Synchronization = 0,
            };

            OsciChannel copy = OsciChannel.Clone(ch);

            // Comparing serialized bytes covers exactly the fields StoreData writes.
            Assert.Equal(Store(ch), Store(copy));
        }

        [Fact]
        public void CompareTo_Channel_LooksAtABOnlyWhenABModeOn()
        {
            OsciChannel ch = new OsciChannel();
            OsciChannel other = OsciChannel.Clone(ch);
            other.A = 2;
            other.B = 1;
            other.Unit = "A";
            // While ABModeOn is off, differences in A, B and Unit are ignored.
            Assert.True(ch.CompareTo(other));

            ch.ABModeOn = other.ABModeOn = true;
            Assert.False(ch.CompareTo(other));
            other.A = ch.A;
            other.B = ch.B;
            // With AB mode on, A, B and Unit all count: matching A and B alone still leaves the
            // Unit difference.
            Assert.False(ch.CompareTo(other));
            other.Unit = ch.Unit;
            Assert.True(ch.CompareTo(other));

            // Range is compared regardless of AB mode.
            other.Range = RangeType.RT_1V;
            Assert.False(ch.CompareTo(other));
        }

        [Fact]
        public void CompareTo_Number_SubChannelZeroMatchesAny()
        {
            OsciChannel ch = new OsciChannel { ChNo = 2, SubChNo = 3 };

            // The one-argument form matches channel 2 even though its SubChNo is 3, while an
            // explicit sub-channel must match exactly.
            Assert.True(ch.CompareTo(2));
            Assert.True(ch.CompareTo(2, 3));
            Assert.False(ch.CompareTo(2, 1));
            Assert.False(ch.CompareTo(1));
        }

        [Fact]
        public void UpdateSetting_KeepsOwnNumbersAndLabel()
        {
            OsciChannel ch = new OsciChannel { ChNo = 2, SubChNo = 1, ChLabel = "Mine" };
            OsciChannel src = new OsciChannel { ChNo = 4, SubChNo = 3, ChLabel = "Src", Range = RangeType.RT_100V, Unit = "A" };

            // The expectation is that settings such as Range and Unit are copied while the target
            // keeps its own ChNo, SubChNo and ChLabel.
            ch.UpdateSetting(src);

            Assert.Equal(RangeType.RT_100V, ch.Range);
            Assert.Equal("A", ch.Unit);
            Assert.Equal(2, ch.ChNo);
            Assert.Equal(1, ch.SubChNo);
            Assert.Equal("Mine", ch.ChLabel);
        }

        [Fact]
        public void Unit_KeepsAtMostFourCharacters()
        {
            OsciChannel ch = new OsciChannel { Unit = "Volt" };
            Assert.Equal("Volt", ch.Unit);
            ch.Unit = "Amps/s";
            // The setter keeps the first four characters: "Amps/s" becomes "Amps".
            Assert.Equal("Amps", ch.Unit);
        }

        [Fact]
        public void OnPropertyChanged_RaisesWithName()
        {
            OsciChannel ch = new OsciChannel();
            string name = null;
            ch.PropertyChanged += (sender, e) => name = e.PropertyName;

            // OnPropertyChanged is callable directly and passes the given name through to
            // PropertyChanged.
            ch.OnPropertyChanged("Range");

            Assert.Equal("Range", name);
        }
    }
}
