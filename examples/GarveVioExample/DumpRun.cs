using System;
using GarveVio.Proxy;

namespace GarveVioExample
{
    /// <summary>
    /// Prints what SupervisorMemoryProxy reads from a flash dump: the register image
    /// {serial}_ram.bin and the data files {serial}_{startArray}.bin beside it.
    /// </summary>
    public static class DumpRun
    {
        public static int Run(params string[] args)
        {
            var proxy = new SupervisorMemoryProxy(args[0]);
            if (!proxy.Connect())
            {
                Console.WriteLine($"No dump at {args[0]}");
                return 1;
            }

            // Reading the node records sets the proxy's serial number to the first record's, and the
            // data files are found by that number, so the node records come last.
            Console.WriteLine($"Serial number:   {proxy.SerialNumber}");
            Console.WriteLine($"Scan interval:   {proxy.ScanIntervalMinutes} min");
            Console.WriteLine($"Channel:         {proxy.GetChannelNumber()}");
            Console.Write($"Normal duty cycle: {proxy.RadioDutyCycleNormal}");
            Console.Write($"Deploy duty cycle: {proxy.RadioDutyCycleDeploy}");
            Console.WriteLine($"Deploy period:   {proxy.DeployPeriodMinutes} min");

            var first = proxy.FirstArrayNumberAvailable();
            var count = proxy.ArrayCountByNumber(first);
            Console.WriteLine($"First array:     {first}");
            Console.WriteLine($"Last array:      {proxy.ArrayNumber()}");
            Console.WriteLine($"ArrayCountByNumber({first}): {count}");

            var datas = proxy.GetPartialRawDatas(count, first);
            Console.WriteLine($"Partial raw datas: {datas.Count}");
            foreach (var data in datas)
            {
                Console.WriteLine($"  {data.Code:X2} index {data.Index} SN {data.SerialNumber} {data.SampleTime:u} " +
                                  BitConverter.ToString(data.RawData));
            }
            Console.WriteLine($"Packet counts: {DataCommon.ReportPacketTypeCounts(datas)}");
            Console.WriteLine("Network status:");
            foreach (var status in proxy.GetNetworkStatus())
            {
                Console.WriteLine($"  {status.SerialNumber}: signal {status.SignalStrength} %, battery {status.BatteryVoltage} mV, " +
                                  $"temperature {status.Temperature}, collected {status.CollectionTime}");
            }
            Console.WriteLine("Node infos:");
            foreach (var node in proxy.GetAllNodeInfos())
            {
                Console.WriteLine(node);
            }
            return 0;
        }
    }
}
