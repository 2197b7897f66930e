/*
 * Enumerations for acquisition mode, bandwidth limit, communication state, module model, probe
 * ratio, range, power calculation and wiring. Where OsciChannel and OsciDevice save one of these
 * as text, they write the member name rather than its number. Renaming a member therefore makes
 * previously saved names fail to parse, while changing its value leaves that data readable.
 */
namespace MelviRix.Osci
{
    /// <summary>
    /// 采集模式
    /// </summary>
    public enum AcquisitionModeType
    {
        /// <summary>
        /// OsciDevice stores this by name; an unknown name on reading leaves the current mode.
        /// </summary>
        FREERUN = 0,
        TRIGGER = 1,
    };

    /// <summary>
    /// 带宽限制
    /// </summary>
    public enum BWidthType
    {
        /// <summary>
        /// OsciChannel.BWidth holds these values as a plain int, so here the numbers, not the
        /// names, are what gets stored.
        /// </summary>
        FULL = 0,
        BW_25_Hz = 25000,
        BW_50_Hz = 50000,
        BW_100_Hz = 100000,
        BW_200_Hz = 200000,
        BW_400_Hz = 400000,
        BW_500_Hz = 500000,
        BW_800_Hz = 800000,
        BW_1000_Hz = 1000000,
        BW_1600_Hz = 1600000,
        BW_2000_Hz = 2000000,
        BW_3200_Hz = 3200000,
        BW_5000_Hz = 5000000,
        BW_6400_Hz = 6400000,
        BW_10000_Hz = 10000000,
        BW_12800_Hz = 12800000,
        BW_20_kHz = 20000000,
        BW_40_kHz = 40000000,
        BW_50_kHz = 50000000,
        BW_100_kHz = 100000000,
        BW_1_MHz = 1000000000,
    };

    /// <summary>
    /// 通信状态
    /// </summary>
    public enum CommStatus
    {
        None = 0,
        NotOpen = 1,
        Normal = 2,
        Error = 3,
        End = 4,
    };

    /// <summary>
    /// 模块型号
    /// </summary>
    public enum ElementModuleType
    {
        /// <summary>
        /// OsciChannel's default Module is the name of M720268; NOMODEL uses -1, which stays apart
        /// from the other members, numbered 0 to 10.
        /// </summary>
        NOMODEL = -1,
        M720268 = 0,
        M720254 = 1,
        M760901 = 2,
        M760902 = 3,
        M760903 = 4,
        M701260 = 5,
        M701250 = 6,
        M720211 = 7,
        M720212 = 8,
        M720256 = 9,
        M720250 = 10,
    };

    /// <summary>
    /// 探头倍率，负值为电流探头
    /// </summary>
    public enum ProbeType
    {
        /// <summary>
        /// The numbers matter here: ConvertProbeToParam tests the sign to tell the A members apart
        /// and writes the magnitude, and ConvertParamToProbe casts a parsed number straight back.
        /// </summary>
        PT_1 = 1,
        PT_10 = 10,
        PT_100 = 100,
        PT_1000 = 1000,
        PT_1A = -1,
        PT_10A = -10,
        PT_100A = -100,
    };

    /// <summary>
    /// 量程
    /// </summary>
    public enum RangeType
    {
        /// <summary>
        /// Members are not in value order: those from RT_667mV onward fall between earlier values
        /// (RT_66_7mv is 66), so code must not assume declaration order matches numeric order.
        /// </summary>
        Auto = 0,
        RT_5mV = 5,
        RT_10mV = 10,
        RT_20mV = 20,
        RT_50mV = 50,
        RT_100mV = 100,
        RT_200mV = 200,
        RT_500mV = 500,
        RT_1V = 1000,
        RT_1_5V = 1500,
        RT_2V = 2000,
        RT_3V = 3000,
        RT_5V = 5000,
        RT_6V = 6000,
        RT_10V = 10000,
        RT_15V = 15000,
        RT_20V = 20000,
        RT_30V = 30000,
        RT_50V = 50000,
        RT_60V = 60000,
        RT_100V = 100000,
        RT_150V = 150000,
        RT_200V = 200000,
        RT_300V = 300000,
        RT_500V = 500000,
        RT_600V = 600000,
        RT_1000V = 1000000,
        RT_2000V = 2000000,
        RT_667mV = 667,
        RT_333mV = 333,
        RT_167mv = 167,
        RT_66_7mv = 66,
        RT_33_3mV = 33,
        RT_16_7mV = 16,
        RT_6_67mV = 6,
        RT_250mV = 250,
        RT_25mV = 25,
    };

    /// <summary>
    /// 功率计算方式
    /// </summary>
    public enum SFunctionType
    {
        Urms_Irms = 0,
        Umn_Irms = 1,
        Umn_Imn = 2,
        Udc_Idc = 3,
    };

    /// <summary>
    /// 接线方式
    /// </summary>
    public enum WiringType
    {
        WT_1P2W = 0,
        WT_1P3W = 1,
        WT_3P3W = 2,
        WT_3V3A_3P4W = 3,
        WT_3P4W = 4,
    };
}
