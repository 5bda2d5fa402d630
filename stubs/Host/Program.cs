// Stand-in for the host program that loads the plug-in: reads one command a line (from the file named on the
// command line, else standard input) and prints what it did.
using System;
using System.IO;

namespace Scope.Host
{
    public static class Program
    {
        /// <summary>Usage: Scope.Host [--device DevN] [commands file]</summary>
        public static int Main(string[] args)
        {
            var device = "Dev1";
            string file = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--device" && i + 1 < args.Length)
                {
                    device = args[++i];
                }
                else
                {
                    file = args[i];
                }
            }

            var host = new ScopeHost(Console.Out, device);
            using var input = file == null ? Console.In : File.OpenText(file);
            var failures = 0;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!host.Execute(line))
                {
                    failures++;
                }
            }

            return failures == 0 ? 0 : 1;
        }
    }
}
