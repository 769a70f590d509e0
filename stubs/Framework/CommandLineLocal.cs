// Stand-in for the maker's local command-line library (CommandLineLocal): the option attribute
// that the tools' options carry, and the parser that the ToolboxOne host fills them with.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLineLocal
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public char ShortName { get; }
        public string LongName { get; }
        public object DefaultValue { get; set; }
        public string HelpText { get; set; }
    }

    public static class Parser
    {
        // Sets every option to its default, then to the value given for it: "-x value" or "--long value",
        // a bool option is a flag, a value starting 0x is hex. False on --help, an unknown option or a bad value.
        public static bool ParseArguments(string[] args, object options)
        {
            var properties = Options(options);
            foreach (var (property, option) in properties)
            {
                if (option.DefaultValue != null)
                    property.SetValue(options, Convert.ChangeType(option.DefaultValue, property.PropertyType, CultureInfo.InvariantCulture));
            }

            for (int i = 0; i < args.Length; i++)
            {
                var (property, option) = properties.FirstOrDefault(p =>
                    args[i] == "--" + p.Option.LongName || (p.Option.ShortName != '\0' && args[i] == "-" + p.Option.ShortName));
                if (property == null)
                    return false;

                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(options, true);
                    continue;
                }

                if (++i == args.Length)
                    return false;
                try
                {
                    object value = args[i].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? Convert.ToUInt64(args[i].Substring(2), 16)
                        : args[i];
                    property.SetValue(options, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
                {
                    return false;
                }
            }
            return true;
        }

        // One line per option: letter, long name, help text and default.
        public static string Usage(object options)
        {
            var usage = new StringBuilder();
            foreach (var (_, option) in Options(options))
            {
                string letter = option.ShortName == '\0' ? "  " : "-" + option.ShortName;
                usage.AppendLine($"  {letter} --{option.LongName,-16} {option.HelpText} (default: {option.DefaultValue})");
            }
            return usage.ToString();
        }

        private static (PropertyInfo Property, OptionAttribute Option)[] Options(object options)
        {
            return options.GetType().GetProperties()
                .Select(p => (p, p.GetCustomAttribute<OptionAttribute>()))
                .Where(p => p.Item2 != null)
                .ToArray();
        }
    }
}
