/*
 * Describes a single calibration command: CalibChannelSet carries a channel index, the
 * CalibProperty to change and the new value as text, and IConTypes and IResistance list fixed
 * numeric choices.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviRix.Osci
{
    public enum CalibProperty
    {
        URange = 0,
        IRange,
        IExtRatio,
        IResistance,
        IProbeRatio,
        Synchronize,
        Pll,
        LineFilter,
        Wiring, 

    };      // 校正选项

    public enum IConTypes
    {
        DIRect = 0,
        SENSor = 1,
        PROBe = 2,
    };

    public enum IResistance
    {
        NONE = 0,
        OM1 = 10,
        OM1_5 = 15,
        OM5 = 50,
        OM10 = 100,
    };


    public class CalibChannelSet
    {
        public int ChIndex { get; set; }
        public CalibProperty CmdType { get; set; }
        /// <summary>
        /// The value is text for every property, so how it is read depends on CmdType.
        /// </summary>
        public string Value { get; set; }

        public CalibChannelSet() { }
    }
}
