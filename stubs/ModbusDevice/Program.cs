// Stand-in for a Modbus RTU slave device: see ModbusSlave.
using System;
using System.Threading;

namespace ModbusDevice
{
    /// <summary>
    /// Console start: ModbusDevice.exe PORT DATAFILE serves the data file on 127.0.0.1:PORT until
    /// the process is ended.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ModbusDevice.exe PORT DATAFILE");
                return 1;
            }
            var slave = new ModbusSlave(args[1]);
            slave.Start(int.Parse(args[0]));
            Console.WriteLine("Modbus RTU slave on 127.0.0.1:{0} serving {1}", slave.Port, args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
