/*
 * Opens a supervisor by a port name or host:port and prints its settings, the status of each node,
 * the node infos, the stored data and the error list. The data comes from GetPartialRawDatas, with
 * the count taken from ArrayCountByNumber(0) and the same starting array 0. The connection is
 * closed in a finally block. Any exception still reaches the caller, after the disconnect.
 */
using System;
using System.Linq;
using GarveVio.Proxy;

namespace GarveVioExample
{
    /// <summary>
    /// Reads a live supervisor through GarveVioSupervisorProxy, at a serial port name or at
    /// host:port over TCP, and prints its settings, its nodes, its stored data and its errors.
    /// </summary>
    public static class LiveRun
    {
        public static int Run(params string[] args)
        {
            var proxy = new GarveVioSupervisorProxy(args[0]);
            try
            {
                Console.WriteLine("Serial number: {0}, version {1}", proxy.SerialNumber, proxy.Version);
                Console.WriteLine("Mode: {0}", proxy.Mode);
                Console.Write("Normal duty cycle: {0}", proxy.RadioDutyCycleNormal);
                Console.Write("Deploy duty cycle: {0}", proxy.RadioDutyCycleDeploy);
                Console.WriteLine("Channel: {0}", proxy.GetChannelNumber());
                Console.WriteLine("Deploy period: {0} min", proxy.DeployPeriodMinutes);
                Console.WriteLine("Scan interval: {0} min", proxy.ScanIntervalMinutes);
                Console.WriteLine("Airplane mode: {0}", proxy.AirplaneMode);
                Console.WriteLine("Node time (UTC): {0:u}", proxy.GetNodeTimeUtc());

                Console.WriteLine("Network status:");
                // The callback gets the fraction of the network read so far, and P0 shows it as a
                // whole percentage: 0.25 prints as 25 %.
                foreach (var node in proxy.GetNetworkStatus(done => Console.WriteLine("  {0:P0} read", done)))
                    Console.WriteLine("  {0}{1}: battery {2}, signal {3} %, temperature {4}, collected {5:u}",
                        node.SerialNumber, node.IsNetworkSupervisor ? " (supervisor)" : "",
                        node.BatteryVoltage, node.SignalStrength, node.Temperature, node.CollectionTime);

                Console.WriteLine("Node infos:");
                foreach (var info in proxy.GetAllNodeInfos())
                    Console.Write(info);

                // This count, taken from array 0, becomes the number of arrays requested below.
                var count = proxy.ArrayCountByNumber(0);
                Console.WriteLine("Array numbers: first {0}, next {1}; {2} arrays from array 0",
                    proxy.FirstArrayNumberAvailable(), proxy.ArrayNumber(), count);

                var datas = proxy.GetPartialRawDatas(count, 0);
                Console.WriteLine("Partial raw datas: {0}", datas.Count);
                foreach (var data in datas)
                    Console.WriteLine("  {0:X2} #{1} {2} {3:u}", data.Code, data.Index, data.SerialNumber, data.SampleTime);
                // The data is grouped by serial number, so each node gets its own line of
                // packet-type counts.
                foreach (var node in datas.GroupBy(data => data.SerialNumber))
                    Console.WriteLine("  {0}", DataCommon.ReportPacketTypeCounts(node.ToList()));

                var errors = proxy.GetErrors();
                Console.WriteLine("Errors: {0}", errors.Count);
                foreach (var error in errors)
                    Console.WriteLine("  {0}", error);
                return 0;
            }
            finally
            {
                // This runs on success and on exception alike, so the supervisor connection is
                // never left open.
                proxy.Disconnect();
            }
        }
    }
}
