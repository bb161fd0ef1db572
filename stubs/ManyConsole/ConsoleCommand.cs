// Stand-in for ManyConsole's ConsoleCommand: a named command with options parsed by Mono.Options.
using System;
using System.Collections.Generic;
using Mono.Options;

namespace ManyConsole
{
    public abstract class ConsoleCommand
    {
        public string Command { get; private set; }
        public string OneLineDescription { get; private set; }
        public OptionSet Options { get; private set; }

        internal readonly List<string> RequiredOptions = new List<string>();
        internal readonly HashSet<string> GivenOptions = new HashSet<string>();
        internal string AdditionalArgumentsHelp;
        internal bool SkipsSummary;

        protected ConsoleCommand()
        {
            Options = new OptionSet();
        }

        public void IsCommand(string command, string oneLineDescription = "")
        {
            Command = command;
            OneLineDescription = oneLineDescription;
        }

        public void HasOption(string prototype, string description, Action<string> action)
        {
            Options.Add(prototype, description, v => { GivenOptions.Add(prototype); action(v); });
        }

        public void HasOption<T>(string prototype, string description, Action<T> action)
        {
            Options.Add<T>(prototype, description, v => { GivenOptions.Add(prototype); action(v); });
        }

        public void HasRequiredOption(string prototype, string description, Action<string> action)
        {
            RequiredOptions.Add(prototype);
            HasOption(prototype, description, action);
        }

        /// <summary>
        /// Without this call, arguments left after the options are an error.
        /// </summary>
        public void AllowsAnyAdditionalArguments(string helpText = "")
        {
            // Any number of further arguments is then accepted; this stub has no form that fixes
            // their count, unlike ManyConsole's HasAdditionalArguments.
            AdditionalArgumentsHelp = helpText;
        }

        public void SkipsCommandSummaryBeforeRunning()
        {
            SkipsSummary = true;
        }

        public abstract int Run(string[] remainingArguments);
    }
}
