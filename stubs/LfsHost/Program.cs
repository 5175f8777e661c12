// Stands in for the LFS host: reads typed commands, one a line, sends the packet that each names
// and prints each packet that the InSim program sends. Ends when its input ends.
using System;

namespace LfsHost
{
    class Program
    {
        static void Main(string[] args)
        {
            LfsHost host = new LfsHost(args.Length > 0 ? Convert.ToInt32(args[0]) : 29999);
            Console.WriteLine("LFS host stand-in listening on 127.0.0.1:" + host.Port);
            new System.Threading.Thread(() =>
            {
                foreach (string line in host.Received.GetConsumingEnumerable())
                {
                    Console.WriteLine(line);
                }
                Console.WriteLine("InSim client gone");
            }) { IsBackground = true }.Start();

            string command;
            while ((command = Console.ReadLine()) != null)
            {
                string[] w = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Run(host, w);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException
                    || e is System.Collections.Generic.KeyNotFoundException)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
            host.Close();
        }

        static void Run(LfsHost host, string[] w)
        {
            switch (w.Length > 0 ? w[0] : "")
            {
                case "ncn": host.NewConnection(B(w[1]), w[2], w[3], w.Length > 4 && w[4] == "admin"); break;
                case "cnl": host.ConnectionLeave(B(w[1])); break;
                case "cpr": host.Rename(B(w[1]), w[2]); break;
                case "say": host.Chat(B(w[1]), String.Join(" ", w, 2, w.Length - 2)); break;
                case "btc": host.Click(B(w[1]), B(w[2])); break;
                case "npl": host.Join(B(w[1]), B(w[2])); break;
                case "plp": host.Pits(B(w[1])); break;
                case "pll": host.Spectate(B(w[1])); break;
                case "pla": host.Pitlane(B(w[1]), B(w[2])); break;
                case "spx": host.Split(B(w[1]), B(w[2])); break;
                case "lap": host.Lap(B(w[1])); break;
                case "flg": host.Flag(B(w[1]), w[2] == "on", B(w[3])); break;
                case "reo": host.Reorder(); break;
                case "": break;
                default: Console.WriteLine("? ncn cnl cpr say btc npl plp pll pla spx lap flg reo"); break;
            }
        }

        static byte B(string word)
        {
            return Convert.ToByte(word);
        }
    }
}
