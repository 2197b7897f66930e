/*
 * Loads a JSON settings file named by the first argument into a demo device, clones it, and prints
 * the sample rates, each channel's settings, trigger readiness and whether the clone compares
 * equal to the device.
 */
using System;
using System.IO;

using Newtonsoft.Json.Linq;

namespace MelviRix.Osci.Example
{
    public static class Program
    {
        /// <summary>
        /// 从 Json 初始化文件读取设备采集配置并打印
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            // With no path given, only the usage line is printed and nothing is read.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- <settings.json>");
                return;
            }

            OsciDevice device = OsciDevice.CreateDemoDevice();
            device.Parse(JToken.Parse(File.ReadAllText(args[0])));
            // The clone is taken after parsing, so the final comparison checks that a copy of the
            // parsed settings matches the device.
            OsciDevice copy = OsciDevice.Clone(device);

            Console.WriteLine("SampleRate: {0}", device.SampleRate);
            Console.WriteLine("ChannelsSampleRate: {0}", device.GetChannelsSampleRate());
            foreach (OsciChannel ch in device.Channels)
            {
                Console.WriteLine("CH{0} {1} {2} {3} {4} {5}", ch.ChNo, ch.ChLabel, ch.Coupling,
                    OsciDevice.ConvertProbeToParam(ch.Probe), ch.Range, ch.Unit);
            }
            Console.WriteLine("TriggerSettingReady: {0}", device.CheckTriggerSettingReady());
            Console.WriteLine("CopyEqual: {0}", copy.CompareTo(device));
        }
    }
}
