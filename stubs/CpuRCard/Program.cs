// Starts the CPU-R card stand-in: CpuRCard.exe <configuration file>
using System;

namespace CpuRCard
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: CpuRCard.exe <configuration file>");
                return 2;
            }
            using (new CardServer(args[0]))
            {
                Console.WriteLine("CPU-R card stand-in listening on 127.0.0.1; Ctrl+C stops it.");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
