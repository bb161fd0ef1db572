/*
 * Entry point that finds every ManyConsole command class in this assembly and dispatches the
 * command-line arguments to the matching one, returning its exit code. A CancelledException
 * becomes the Cancelled exit code. An AbortException prints its message and returns the code it
 * carries. Other exceptions are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using ManyConsole;
using PrineNix.SCMImporter.Exceptions;

namespace PrineNix.SCMImporter
{
    class Program
    {
        [System.Runtime.InteropServices.DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);
        
        static int Main(string[] args)
        {
            try
            {
                var commands = GetCommands();
                return ConsoleCommandDispatcher.DispatchCommand(commands, args, Console.Out);
            }
            catch (CancelledException)
            {
                return (int)ExitCode.Cancelled;
            }
            catch (AbortException ex)
            {
                Console.WriteLine(ex.Message);
                return (int)ex.ExitCode;
            }
        }

        static IEnumerable<ConsoleCommand> GetCommands()
        {
            return ConsoleCommandDispatcher.FindCommandsInSameAssemblyAs(typeof (Program));
        }
    }
}
