// Stand-in for ManyConsole's ConsoleCommandDispatcher: finds the commands and runs the one named.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Options;

namespace ManyConsole
{
    public static class ConsoleCommandDispatcher
    {
        /// <summary>
        /// Every concrete ConsoleCommand of the type's assembly, made with its parameterless
        /// constructor.
        /// </summary>
        public static IEnumerable<ConsoleCommand> FindCommandsInSameAssemblyAs(Type type)
        {
            return type.Assembly.GetTypes()
                .Where(t => typeof(ConsoleCommand).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (ConsoleCommand)Activator.CreateInstance(t))
                .OrderBy(c => c.Command)
                .ToList();
        }

        /// <summary>
        /// Runs the command named by the first argument and returns its result; returns -1 without
        /// running anything when the command or its options are wrong.
        /// </summary>
        public static int DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] arguments, TextWriter output)
        {
            // Only the first argument names the command, so a leading "help", which ManyConsole
            // treats as a request for a command's help, is here an unknown command unless a
            // command bears that name.
            var command = arguments.Length > 0 ? commands.FirstOrDefault(c => string.Equals(c.Command, arguments[0], StringComparison.OrdinalIgnoreCase)) : null;
            if (command == null)
            {
                if (arguments.Length > 0)
                {
                    output.WriteLine("Unknown command: {0}", arguments[0]);
                }
                output.WriteLine("Available commands are:");
                output.WriteLine();
                foreach (var c in commands)
                {
                    output.WriteLine("    {0,-16}- {1}", c.Command, c.OneLineDescription);
                }
                return -1;
            }

            List<string> remaining;
            try
            {
                remaining = command.Options.Parse(arguments.Skip(1));
            }
            catch (OptionException e)
            {
                return Fail(command, output, e.Message);
            }

            var unknown = remaining.FirstOrDefault(a => a.StartsWith("-"));
            var missing = command.RequiredOptions.FirstOrDefault(o => !command.GivenOptions.Contains(o));
            if (unknown != null)
            {
                return Fail(command, output, "Unknown option: " + unknown);
            }
            if (missing != null)
            {
                return Fail(command, output, "Missing option: " + missing.Split('|')[0]);
            }
            if (remaining.Count > 0 && command.AdditionalArgumentsHelp == null)
            {
                return Fail(command, output, "Extra parameters specified: " + string.Join(", ", remaining));
            }

            if (!command.SkipsSummary)
            {
                output.WriteLine("Executing {0}:", command.Command);
            }
            return command.Run(remaining.ToArray());
        }

        private static int Fail(ConsoleCommand command, TextWriter output, string message)
        {
            output.WriteLine(message);
            output.WriteLine();
            output.WriteLine("'{0}' takes {1}", command.Command, command.AdditionalArgumentsHelp ?? "no arguments beside its options:");
            command.Options.WriteOptionDescriptions(output);
            return -1;
        }
    }
}
