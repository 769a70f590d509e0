// Stand-in for the ToolboxOne host program, which loads the suite's tools: it plays the host's part for
// "ToolboxOne SLEET -t DsNoise [options]" and no more.
using System;
using System.Linq;
using CommandLineLocal;
using NLog;
using SLEET.DsNoiseTool;

namespace ToolboxOne
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            LogManager.Setup().LoadConfiguration(c => c.ForLogger().FilterMinLevel(LogLevel.Info).WriteToConsole("${message}"));
            if (args.Length < 3 || args[0] != "SLEET" || args[1] != "-t" || args[2] != "DsNoise")
            {
                Console.WriteLine("Usage: ToolboxOne SLEET -t DsNoise [options]");
                return 1;
            }

            DsNoiseToolExecutor tool = new DsNoiseToolExecutor();
            DsNoiseToolOption option = new DsNoiseToolOption();
            Console.WriteLine($"{tool.ToolDescription}, by {tool.Author()}");
            if (!Parser.ParseArguments(args.Skip(3).ToArray(), option))
            {
                Console.WriteLine(option.SpecificHelp);
                Console.Write(Parser.Usage(option));
                return 1;
            }
            return tool.Run(option);
        }
    }
}
