/*
 * Holds the acquisition settings of one device (rate, record length, pre-trigger, trigger logic
 * and the lists of enabled and disabled channels) and moves them between three forms. GetBytes
 * writes a binary block that Parse(byte[]) reads, Parse(JToken) reads a JSON configuration, and
 * Clone and UpdateSetting make deep copies. The binary block embeds each channel through
 * OsciChannel.StoreData, so its layout also depends on that method. Static helpers convert probe
 * types to and from their text form, check whether any channel arms a trigger, and derive the
 * per-channel sample rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using MelviRix.Log;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviRix.Osci
{
    /// <summary>
    /// 通用设备参数
    /// </summary>
    public static class CommonDevParams
    {
        /// <summary>
        /// Default rate for new devices; Interval below equals 1 / 100000 = 1e-5.
        /// </summary>
        public const int SampleRate = 100000;
        // 波形数据接收
        public static int WT5000DataNum = 102400 * 100;
        public static double Interval = 1e-5;

        public static int IECHighFreqSampleRate = 20000;

        /// <summary>
        /// RecordTime850 is the default record length and lies inside the RecordTime clamp;
        /// RecordTime350 (50) would be raised to 100 if assigned to RecordTime.
        /// </summary>
        public static int RecordTime850 = 1000000;
        public static int RecordTime350 = 50;
    }
    public enum OsciDeviceType
    {
        None = 0,
        SL1000,
        DL350,
        DPO4054B,
        DL850,
        TestData,
        WT5000,
        DL950,
        WDFView,
        PICO2000,
    };

    /// <summary>
    /// Only the acquisition settings and the two channel lists are serialized. DevModel,
    /// FirmVersion, SerialNo, Wiring and Interval are not written by GetBytes, so a Clone leaves
    /// them at their defaults.
    /// </summary>
    public class OsciDevice
    {
        /// <summary>
        /// 采样频率
        /// </summary>
        public long SampleRate
        {
            get { return sampleRate; }
            set
            {
                // Values are clamped to 1,000..10,000,000; for example, 500 becomes 1000 and
                // 20,000,000 becomes 10,000,000. Both Parse methods assign through this setter, so
                // stored and configured rates are clamped too.
                if (value < 1000)
                    sampleRate = 1000;
                else if (value > 10000000)
                    sampleRate = 10000000;

                else
                    sampleRate = value;
            }
        }
        /// <summary>
        /// 记录长度
        /// </summary>
        public long RecordTime
        {
            get { return recordTime; }
            set
            {
                // Clamped to 100..10,000,000 the same way; for example, 50 becomes 100.
                if (value < 100)
                {
                    recordTime = 100;
                }
                else if (value > 10000000)
                {
                    recordTime = 10000000;
                }
                else
                {
                    recordTime = value;
                }
            }
        }
        /// <summary>
        /// 采集模式，当前仅支持 FREERUN、TRIGGER 两种模式
        /// </summary>
        public AcquisitionModeType AcquisitionMode { get; set; }
        /// <summary>
        /// 预触发长度
        /// </summary>
        public double PreTrigger { get; set; }
        /// <summary>
        /// 多通道触发类型
        /// </summary>
        public MultiLogicType LogicType { get; set; }
        /// <summary>
		/// 已允许的采集通道
		/// </summary>
		public List<OsciChannel> Channels { get; set; }
        /// <summary>
        /// 已禁止的通道
        /// </summary>
        public List<OsciChannel> NotAllowedChannels { get; set; }
        /// <summary>
		/// 型号
		/// </summary>
		public string DevModel { get; set; }

		/// <summary>
		/// 固件版本
		/// </summary>
		public string FirmVersion { get; set; }

		/// <summary>
		/// 机器序列号
		/// </summary>
		public string SerialNo { get; set; }

        /// <summary>
		/// 接线方式
		/// </summary>
		public string Wiring { get; set; }

        /// <summary>
        /// 采集间隔
        /// </summary>
        public int Interval { get; set; }

        private long sampleRate = CommonDevParams.SampleRate;
        private long recordTime = CommonDevParams.RecordTime850;

        /// <summary>
        /// Both channel lists start empty and non-null; GetBytes, Parse and the comparison methods
        /// use them without null checks.
        /// </summary>
        public OsciDevice()
        {

            AcquisitionMode = AcquisitionModeType.TRIGGER;
            SampleRate = CommonDevParams.SampleRate;
            RecordTime = CommonDevParams.RecordTime850;
            PreTrigger = 10.0;
            LogicType = MultiLogicType.OR;

            Channels = new List<OsciChannel>();

            NotAllowedChannels = new List<OsciChannel>();

            DevModel = "";
            FirmVersion = "";
            SerialNo = "";
            Wiring = "";
        }

        /// <summary>
        /// 将设备采集配置信息转换为二进制
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            // The layout is an Int32 header of 0, the acquisition mode name, SampleRate and
            // RecordTime as Int64, PreTrigger as double and the logic type name. After these come
            // a count followed by that many channel records for Channels, then the same for
            // NotAllowedChannels. Parse(byte[]) reads the fields in this order and rejects any
            // header other than 0.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0);                                    // 采集锁状态 
            writer.Write(AcquisitionMode.ToString());
            writer.Write(SampleRate);
            writer.Write(RecordTime);
            writer.Write(PreTrigger);
            writer.Write(LogicType.ToString());

            writer.Write(Channels.Count);
            for (int i = 0; i < Channels.Count; i++)
            {
                Channels[i].StoreData(writer);
            }
            writer.Write(NotAllowedChannels.Count);
            for (int i = 0; i < NotAllowedChannels.Count; i++)
            {
                NotAllowedChannels[i].StoreData(writer);
            }
            // ToArray still returns the written bytes after the stream is closed.
            stream.Close();
            return stream.ToArray();
        }
        /// <summary>
        /// 将二进制解析为设备采集配置信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Parse(byte[] data)
        {
            // Reads back what GetBytes wrote. Each list is cleared before its records are read,
            // and reading stops at the first channel whose RestoreData fails. The list then holds
            // only the channels read before it, and the result is false. A failure inside Channels
            // also skips every NotAllowedChannels record, leaving that list empty.
            bool ret = true;
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);
            if (reader.ReadInt32() == 0)
            {
                string emn = reader.ReadString();
                AcquisitionModeType acqmode = AcquisitionModeType.TRIGGER;
                // An unknown mode or logic name keeps the current value rather than failing the
                // parse.
                if (Enum.TryParse<AcquisitionModeType>(emn, out acqmode))
                    AcquisitionMode = acqmode;
                SampleRate = reader.ReadInt64();
                RecordTime = reader.ReadInt64();
                PreTrigger = reader.ReadDouble();
                emn = reader.ReadString();
                MultiLogicType lgtype = MultiLogicType.OR;
                if (Enum.TryParse<MultiLogicType>(emn, out lgtype))
                    LogicType = lgtype;
                Channels.Clear();
                int chcount = reader.ReadInt32();
                for (int i = 0; i < chcount && ret; i++)
                {
                    OsciChannel channel = new OsciChannel();
                    ret = channel.RestoreData(reader);
                    if (ret)
                        Channels.Add(channel);
                }

                NotAllowedChannels.Clear();
                chcount = reader.ReadInt32();
                for (int i = 0; i < chcount && ret; i++)
                {
                    OsciChannel channel = new OsciChannel();
                    ret = channel.RestoreData(reader);
                    if (ret)
                        NotAllowedChannels.Add(channel);
                }
            }
            else
            {
                // A non-zero header returns false with every setting unchanged.
                ret = false;
            }
            reader.Close();
            stream.Close();
            return ret;
        }

        /// <summary>
        /// 将Json数据读取到设备采集配置信息中
        /// </summary>
        /// <param name="initData"></param>
        /// <returns></returns>
        public bool Parse(JToken initData)
        {
            // Expects a device object under the top-level key, with an optional rate and an
            // optional array of groups, of which only the first is read. Each entry of that group
            // is an array: a "channel,sub-channel" string, then label, coupling name, probe name,
            // range name, AB flag, A, B and unit, in that fixed order. An entry takes effect only
            // when a channel with that number already exists in Channels. Returns true whenever
            // the device object exists, even if no entry matched.
            bool ret = false;

            JToken devDat = initData["高速采集设备"];

            if (null != devDat)
            {
                JToken readDat = devDat["采集频率"];
                if (readDat != null)
                    SampleRate = readDat.Value<long>();

                JArray groupDat = devDat["采集组"] as JArray;
                if (groupDat != null && groupDat.Count > 0)
                {
                    List<OsciChannel> channels = new List<OsciChannel>();
                    JArray subChDat = groupDat[0] as JArray;
                    for (int i = 0; null != subChDat && i < subChDat.Count; i++)
                    {
                        JArray chProp = subChDat[i] as JArray;
                        int pn = 0;

                        int chNo = 0, subChNo = 0;
                        // "3,1" gives channel 3, sub-channel 1. "3" leaves sub-channel 0, which
                        // matches the first channel 3 of any sub-channel. A channel number that
                        // does not parse leaves chNo at 0, and the entry is skipped.
                        string[] chdat = chProp[pn++].Value<string>().Split(',');
                        if (chdat.Length > 0)
                            int.TryParse(chdat[0], out chNo);
                        if (chdat.Length > 1)
                            int.TryParse(chdat[1], out subChNo);

                        if (chNo > 0)
                        {
                            OsciChannel src = Channels.Find((OsciChannel c) =>
                            {
                                return c.CompareTo(chNo, subChNo);
                            }
                            );
                            if (src != null)
                            {
                                // Cloning the existing channel keeps the settings the JSON does
                                // not list, such as triggers, offset and module; only the fields
                                // read below are overwritten.
                                OsciChannel ch = OsciChannel.Clone(src);
                                ch.ChLabel = chProp[pn++].Value<string>();
                                CouplingMode cm = CouplingMode.DC;
                                if (Enum.TryParse<CouplingMode>(chProp[pn++].Value<string>(), out cm))
                                    ch.Coupling = cm;
                                ProbeType pt = ProbeType.PT_1;
                                if (Enum.TryParse<ProbeType>(chProp[pn++].Value<string>(), out pt))
                                    ch.Probe = pt;
                                RangeType rt = RangeType.RT_2V;
                                if (Enum.TryParse<RangeType>(chProp[pn++].Value<string>(), out rt))
                                    ch.Range = rt;
                                ch.ABModeOn = chProp[pn++].Value<bool>();
                                ch.A = chProp[pn++].Value<double>();
                                ch.B = chProp[pn++].Value<double>();
                                ch.Unit = chProp[pn++].Value<string>();
                                channels.Add(ch);
                            }
                        }
                    }
                    // Channels is replaced only when at least one entry matched, so an empty or
                    // unmatched group keeps the current list. When it is replaced, existing
                    // channels that were not listed are dropped.
                    if (channels.Count > 0)
                        Channels = channels;
                }

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 比较设备采集配置信息是否相同
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool CompareTo(OsciDevice dev)
        {
            // Compares the five scalar settings. Then, for each of this device's channels up to
            // the shorter list's length, it looks up the channel with the same numbers in dev and
            // compares their settings. A channel with no counterpart in dev, extra channels in
            // either list and NotAllowedChannels do not affect the result.
            bool ret = (AcquisitionMode == dev.AcquisitionMode
                        && SampleRate == dev.SampleRate
                        && RecordTime == dev.RecordTime
                        && PreTrigger == dev.PreTrigger
                        && LogicType == dev.LogicType);
            for (int i = 0; ret && i < Channels.Count && i < dev.Channels.Count; i++)
            {
                OsciChannel ch = dev.Channels.Find((OsciChannel c) =>
                {
                    return c.CompareTo(Channels[i].ChNo, Channels[i].SubChNo);
                }
                );
                if (ch != null)
                    ret = Channels[i].CompareTo(ch);
            }


            return ret;
        }


        /// <summary>
        /// 设备采集配置信息更新
        /// </summary>
        /// <param name="dev"></param>
        public void UpdateSetting(OsciDevice dev)
        {
            // Copies the scalar settings and rebuilds Channels from new channel objects, so later
            // changes to dev's channels do not reach this device; NotAllowedChannels and the
            // identification strings keep their current values.
            AcquisitionMode = dev.AcquisitionMode;
            SampleRate = dev.SampleRate;
            RecordTime = dev.RecordTime;
            PreTrigger = dev.PreTrigger;
            LogicType = dev.LogicType;
            Channels.Clear();
            foreach (OsciChannel ch in dev.Channels)
            {
                OsciChannel ch2 = new OsciChannel();
                ch2.UpdateSetting(ch);
                // 保留标签和通道 
                ch2.ChLabel = ch.ChLabel;
                // ch2.UpdateSetting keeps ch2's own default number and label, so the source's
                // number, sub-number and label have to be assigned afterwards.
                ch2.ChNo = ch.ChNo;
                ch2.SubChNo = ch.SubChNo;

                Channels.Add(ch2);
            }
        }

        /// <summary>
        /// 克隆设备数据
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static OsciDevice Clone(OsciDevice device)
        {
            // Returns null for a null device. The copy goes through GetBytes and Parse(byte[]), so
            // it carries only what GetBytes writes, and the Parse result is not checked.
            OsciDevice clonedDevice = null;

            if (null != device)
            {
                byte[] devdat = device.GetBytes();
                if (null != devdat && devdat.Length > 0)
                {
                    clonedDevice = new OsciDevice();
                    clonedDevice.Parse(devdat);
                }
            }
            return clonedDevice;
        }

        /// <summary>
        /// 创建Demo设备
        /// </summary>
        /// <returns></returns>
        public static OsciDevice CreateDemoDevice()
        {
            // Builds four channels, CH1 to CH4, numbered 1 to 4, with OrTrigger OFF and AndTrigger
            // DONTcare, so CheckTriggerSettingReady returns false for this device until a trigger
            // is set.
            OsciDevice device = new OsciDevice();
            device.SampleRate = CommonDevParams.SampleRate;
            device.RecordTime = CommonDevParams.RecordTime850;
            device.PreTrigger = 15;
            device.LogicType = MultiLogicType.OR;
            for (int i = 0; i < 4; i++)
            {
                OsciChannel ch = new OsciChannel
                {
                    ChNo = (i + 1),
                    SubChNo = 0,
                    ChLabel = string.Format("CH{0}", i + 1),
                    Visible = true,
                    Coupling = CouplingMode.DC,
                    Probe = ProbeType.PT_1,
                    Range = RangeType.RT_5V,
                    Offset = 0,
                    Scale = 1,
                    OrTrigger = OrTriggerType.OFF,
                    AndTrigger = AndTriggerType.DONTcare,
                    TriggerLevel = 0.0,
                    TriggerWin = 0.0
                };
                device.Channels.Add(ch);
            }
            return device;
        }
        /// <summary>
        /// 将 ProbeType 转换为 String，与高速数采通信使用
        /// </summary>
        /// <param name="probe"></param>
        /// <returns></returns>
        public static string ConvertProbeToParam(ProbeType probe)
        {
            // Positive ratios become their number, so PT_100 gives "100". Non-positive ones get a
            // "C" prefix: PT_1A gives "C1" and PT_10A gives "C10". Any other non-positive value,
            // including PT_100A, gives "C100".
            string param = "";
            if (probe > 0)
                param = ((int)probe).ToString();
            else
            {
                if (probe == ProbeType.PT_1A)
                    param = "C1";
                else if (probe == ProbeType.PT_10A)
                    param = "C10";
                else
                    param = "C100";
            }

            return param;
        }

        /// <summary>
        /// 从字符串参数生成ProbeType
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static ProbeType ConvertParamToProbe(string param)
        {
            // Reverses ConvertProbeToParam: "C10" parses 10 and negates it to PT_10A, and "100"
            // gives PT_100. Text that does not parse yields 0, which is not a ProbeType member,
            // and the cast does not check whether a parsed value such as 7 is defined.
            int nprobe = 0;
            if (param.StartsWith("C"))
            {
                if (int.TryParse(param.Substring(1, param.Length - 1), out nprobe))
                    nprobe = -nprobe;
            }
            else
            {
                int.TryParse(param, out nprobe);
            }

            return (ProbeType)nprobe;
        }

        /// <summary>
        /// 检查采集条检查条件是否可行
        /// </summary>
        /// <returns></returns>
        public bool CheckTriggerSettingReady()
        {
            // Returns true as soon as one channel has an active trigger for the current LogicType.
            // Under OR that means OrTrigger is not OFF; under AND it means AndTrigger is not
            // DONTcare. An empty Channels list gives false.
            bool ret = false;

            for(int i = 0; i < Channels.Count && !ret; i++)
            {
                if (LogicType == MultiLogicType.OR)
                    ret = Channels[i].OrTrigger != OrTriggerType.OFF;
                else
                    ret = Channels[i].AndTrigger != AndTriggerType.DONTcare;
            }
            return ret;
        }

        /// <summary>
        /// 获取通道实际采样频率
        /// </summary>
        /// <returns></returns>
        public long GetChannelsSampleRate()
        {
            // Divides the device rate by the first channel's SampleRateRatio using integer
            // division, so 100000 / 3 gives 33333. Other channels' ratios are not consulted. With
            // no channels, the device rate is returned unchanged. A ratio of zero throws
            // DivideByZeroException.
            long sampleRate = SampleRate;
            if (Channels.Count > 0)
                sampleRate /= Channels.First().SampleRateRatio;
            return sampleRate;
        }
    }
}
