// Stand-in for the drive: the console program around Drive.
// Usage: VfdStandIn.exe [--port N] addr=value ...   (addr in hex, value in decimal)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;

namespace VfdStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = 502;
            var registers = new Dictionary<int, int>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                    continue;
                }
                string[] pair = args[i].Split('=');
                registers[int.Parse(pair[0], NumberStyles.HexNumber)] = int.Parse(pair[1]) & 0xFFFF;
            }
            new Drive(IPAddress.Loopback, port, registers).Start();
            Console.WriteLine($"VFD stand-in on 127.0.0.1:{port}, {registers.Count} registers");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
