/*
 * Holds the settings of one acquisition channel and copies them in a fixed binary layout.
 * StoreData writes every setting in one order, and RestoreData must read them back in exactly that
 * order, with enum values carried as their names. Clone and UpdateSetting both reuse that pair by
 * writing a channel into a memory stream and reading it back. A setting added to the class
 * therefore reaches copies only when it is added to both methods at the same position. The two
 * CompareTo overloads serve equality of settings and lookup by channel number.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using MelviRix.Log;

namespace MelviRix.Osci
{
    /// <summary>
    /// 耦合方式
    /// </summary>
    public enum CouplingMode
    {
        AC = 0,
        DC,
        GND,
    };
    /// <summary>
    /// 多通道触发类型
    /// </summary>
    public enum MultiLogicType
    {
        OR = 0,
        AND,
    }
    /// <summary>
    /// 通道触发类型
    /// </summary>
    public enum OrTriggerType
    {
        OFF = 0,
        FALL,
        RISE,
        WINIn,
        WINOut
    };
    /// <summary>
    /// 组触发类型
    /// </summary>
    public enum AndTriggerType
    {
        DONTcare = 0,
        HIGH,
        LOW,
        WLIn,
        WLOut,
    };
    public class OsciChannel : INotifyPropertyChanged
    {
        public int ChNo { get; set; }
        public int SubChNo { get; set; }
        public string ChLabel { get; set; }
        public bool Visible { get; set; }
        public CouplingMode Coupling { get; set; }
        public bool DOCancel { get; set; }
        public ProbeType Probe { get; set; }
        public RangeType Range { get; set; }
        public double Offset { get; set; }
        public double Scale { get; set; }
        public OrTriggerType OrTrigger { get; set; }
        public AndTriggerType AndTrigger { get; set; }
        public double TriggerLevel { get; set; }
        public double TriggerWin { get; set; }
        public bool ABModeOn { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        /// <summary>
        /// Longer text is cut to its first four characters, so "Volts" becomes "Volt"; RestoreData
        /// also assigns through this setter, so a restored or cloned unit is never longer than four
        /// characters.
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                // 最多保留4个字符
                if (value.Length <= 4)
                    unit = value;
                else
                    unit = value.Substring(0, 4);
            }
        }
        public string Module { get; set; }
        public string SerialNo { get; set; }      // 机体序列号
        public int BWidth { get; set; }              // 带宽限制开关与数值,对应BWidthType
        public int FreqCutoff { get; set; }          // 遮断频率
        public int SampleRateRatio { get; set; }
        public double Ratio { get; set; }               // 分流器量
        public int Resistance { get; set; }        // 分流器电阻
        public int ConType { get; set; }                  // 连线类型
        public int Synchronization { get; set; }    // 同期 1 - 导通  0 - 不导通 

        private string unit = "";

        /// <summary>
        /// Clone, UpdateSetting and the device parsers start from these values and then overwrite
        /// them, so an enum name that fails to parse during RestoreData leaves the value set here.
        /// </summary>
        public OsciChannel()
        {
            ChNo = 1;
            SubChNo = 0;
            ChLabel = "CH1";
            Visible = true;
            Coupling = CouplingMode.DC;
            Probe = ProbeType.PT_1;
            Range = RangeType.RT_5V;
            Offset = 0;
            Scale = 1;
            OrTrigger = OrTriggerType.OFF;
            AndTrigger = AndTriggerType.DONTcare;
            TriggerLevel = 0.0;
            TriggerWin = 0.0;
            ABModeOn = false;
            A = 1.0;
            B = 0;
            Module = ElementModuleType.M720268.ToString();
            BWidth = 0;
            FreqCutoff = 100;
            SampleRateRatio = 1;
            Unit = "V";
            SerialNo = "";
            Ratio = 1.0;
            Resistance = 0;
            ConType = 2;
            Synchronization = 1;
        }
        /// <summary>
        /// 以二进制方式将采集通道的配置信息存储到指定的目标
        /// </summary>
        /// <param name="writer"></param>
        public void StoreData(BinaryWriter writer)
        {
            // Strings use BinaryWriter's length-prefixed encoding and doubles take 8 bytes, so a
            // record has no fixed size and can only be read sequentially; reordering, adding or
            // removing a write changes the layout for RestoreData and for any data already stored.
            writer.Write(ChNo);
            writer.Write(SubChNo);
            writer.Write(ChLabel);
            writer.Write(Visible);
            writer.Write(Coupling.ToString());
            writer.Write(DOCancel);
            writer.Write(Probe.ToString());
            writer.Write(Range.ToString());
            writer.Write(Offset);
            writer.Write(Scale);
            writer.Write(OrTrigger.ToString());
            writer.Write(AndTrigger.ToString());
            writer.Write(TriggerLevel);
            writer.Write(TriggerWin);
            writer.Write(ABModeOn);
            writer.Write(A);
            writer.Write(B);
            writer.Write(Module);
            writer.Write(BWidth);
            writer.Write(FreqCutoff);
            writer.Write(SampleRateRatio);
            writer.Write(Unit);
            writer.Write(SerialNo);
            writer.Write(Ratio);
            writer.Write(Resistance);
            writer.Write(ConType);
            writer.Write(Synchronization);
        }

        /// <summary>
        /// 以二进制方式从源恢复采集通道的配置信息
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public bool RestoreData(BinaryReader reader)
        {
            // Reads the fields in the exact order StoreData wrote them. Any exception, such as
            // running past the end of the stream, is logged and makes the method return false.
            // Fields read before the failure stay overwritten, so the object may then hold a mix
            // of old and new settings.
            bool ret = false;
            try
            {
                ChNo = reader.ReadInt32();
                SubChNo = reader.ReadInt32();
                ChLabel = reader.ReadString();
                Visible = reader.ReadBoolean();
                string emn = reader.ReadString();
                // TryParse assigns the out variable even on failure, so this initial value is not
                // what survives a bad name; only the property's existing value is kept, because
                // the assignment is skipped.
                CouplingMode mode = CouplingMode.DC;
                if (Enum.TryParse<CouplingMode>(emn, out mode))
                    Coupling = mode;
                DOCancel = reader.ReadBoolean();
                emn = reader.ReadString();
                ProbeType pb = ProbeType.PT_10;
                if (Enum.TryParse<ProbeType>(emn, out pb))
                    Probe = pb;
                emn = reader.ReadString();
                RangeType rt = RangeType.RT_5V;
                if (Enum.TryParse<RangeType>(emn, out rt))
                    Range = rt;
                Offset = reader.ReadDouble();
                Scale = reader.ReadDouble();
                emn = reader.ReadString();
                OrTriggerType ortr = OrTriggerType.OFF;
                if (Enum.TryParse<OrTriggerType>(emn, out ortr))
                    OrTrigger = ortr;
                emn = reader.ReadString();
                AndTriggerType andtr = AndTriggerType.DONTcare;
                if (Enum.TryParse<AndTriggerType>(emn, out andtr))
                    AndTrigger = andtr;
                TriggerLevel = reader.ReadDouble();
                TriggerWin = reader.ReadDouble();
                ABModeOn = reader.ReadBoolean();
                A = reader.ReadDouble();
                B = reader.ReadDouble();
                Module = reader.ReadString();
                BWidth = reader.ReadInt32();
                FreqCutoff = reader.ReadInt32();
                SampleRateRatio = reader.ReadInt32();
                Unit = reader.ReadString();
                SerialNo = reader.ReadString();
                Ratio = reader.ReadDouble();
                Resistance = reader.ReadInt32();
                ConType = reader.ReadInt32();
                Synchronization = reader.ReadInt32();

                ret = true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 比较两个运算通道设置信息是否相同
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public bool CompareTo(OsciChannel ch)
        {
            // Compares channel numbers, visibility, coupling, probe, range and the trigger
            // settings only; Offset, Scale, DOCancel, label, module and the bandwidth and shunt
            // settings are ignored, and doubles are compared exactly.
            bool ret = false;

            ret = (ChNo == ch.ChNo
                && SubChNo == ch.SubChNo
                && Visible == ch.Visible
                && Coupling == ch.Coupling
                && Probe == ch.Probe
                && Range == ch.Range
                && OrTrigger == ch.OrTrigger
                && AndTrigger == ch.AndTrigger
                && TriggerLevel  == ch.TriggerLevel
                && TriggerWin == ch.TriggerWin
                && ABModeOn == ch.ABModeOn);
            
            // A, B and Unit count only when AB mode is on; the check above has already made both
            // channels' ABModeOn equal.
            if(ret && ABModeOn)
            {
                ret = (A == ch.A
                    && B == ch.B
                    && Unit == ch.Unit);
            }
            return ret;
        }

        /// <summary>
        /// A subChNo of zero or less matches any sub-channel: CompareTo(3) is true for channels 3/0
        /// and 3/2 alike, while CompareTo(3, 2) requires SubChNo 2. OsciDevice uses this to find a
        /// channel in a list.
        /// </summary>
        public bool CompareTo(int chNo, int subChNo = 0)
        {
            bool ret = (ChNo == chNo ) ;
            if( ret && subChNo > 0)
            {
                ret = SubChNo == subChNo;
            }
            return ret;
        }

        /// <summary>
        /// 通道配置信息克隆
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static OsciChannel Clone(OsciChannel ch)
        {
            // Makes an independent copy by serializing ch and reading it into a fresh channel.
            // Closing the writer flushes it, and MemoryStream.ToArray still returns the bytes
            // after Close. The RestoreData result is not checked. Event subscribers are not
            // carried over, because the event is not part of the stream.
            MemoryStream writeStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(writeStream);
            ch.StoreData(writer);
            writer.Close();
            writeStream.Close();
            MemoryStream readStream = new MemoryStream(writeStream.ToArray());
            OsciChannel newCh = new OsciChannel();
            BinaryReader reader = new BinaryReader(readStream);
            newCh.RestoreData(reader);
            reader.Close();
            readStream.Close();
            return newCh;
        }

        /// <summary>
        /// 运算通道更新配置信息
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public void UpdateSetting(OsciChannel ch)
        {

            MemoryStream writeStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(writeStream);
            ch.StoreData(writer);
            writer.Close();
            writeStream.Close();
            // Number, sub-number and label are saved before RestoreData overwrites them and are
            // put back afterwards, so the channel keeps its identity while taking every other
            // stored setting from ch.
            int tempNo = ChNo;
            int tempSubNo = SubChNo;
            string label = ChLabel;
            MemoryStream readStream = new MemoryStream(writeStream.ToArray());
            BinaryReader reader = new BinaryReader(readStream);
            RestoreData(reader);
            // 解析后还原序列，避免通道号被改变 
            reader.Close();
            readStream.Close();
            ChNo = tempNo;
            SubChNo = tempSubNo;
            ChLabel = label;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The auto-properties do not call this, so PropertyChanged is raised only when a caller
        /// invokes it explicitly with a property name.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


    }
}
