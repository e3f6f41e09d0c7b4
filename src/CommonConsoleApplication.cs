/*
 * Runs a console program in two guarded stages. First it creates TCommandLine through its
 * parameterless constructor, wraps it in a CommandLineParser and parses the arguments. Then it
 * passes the filled object to the callback. A help request prints the verbose help and returns 0
 * without running the callback. An exception in either stage is stored in
 * CommandLine.LastException, written to standard error with an "Error: " prefix, and turns into
 * exit code 1.
 */
using System;
using System.Reflection;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Template class for implementing console applications using .NET command line parsing
    /// </summary>
    /// <typeparam name="TCommandLine">The command line parameters accepted by the application</typeparam>
    public class CommonConsoleApplication<TCommandLine> where TCommandLine : CommandLine
    {
        /// <summary>
        /// Universal main entry point for console applications
        /// </summary>
        /// <param name="args">The arguments passed to the application</param>
        /// <param name="callback">The application entry point callback delegate</param>
        /// <returns>
        /// Status code indicating if the command succeeded or not. Zero means success
        /// and non-zero means failure.
        /// </returns>
        public static int CommonMain(string[] args, CommonMainDelegate callback)
        {
            TCommandLine programArgs;

            try
            {
                // NonPublic is included so that a protected or private parameterless constructor is
                // also found.
                ConstructorInfo ctorInfo = typeof(TCommandLine).GetConstructor(
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                    null,
                    CallingConventions.Any,
                    new Type[0],
                    null);
                programArgs = (TCommandLine)ctorInfo.Invoke(null);
                // The TCommandLine instance is the configured object: the parser sets values on its
                // attributed members, and that same instance is what reaches the callback.
                CommandLine parser = new CommandLineParser(programArgs);

                parser.Parse(args);

                // If they asked for help, display it and exit.
                if (parser.Help)
                {
                    Console.WriteLine(parser.GetVerboseHelp());
                    return 0;
                }
            }
            catch (Exception e)
            {
                CommandLineParser.LastException = e;
                Console.Error.WriteLine("Error: " + e.ToString());
                return 1;
            }

            try
            {
                // Reset before the callback, so any exit code the callback sets itself is what
                // this method returns; a null callback simply yields 0.
                Environment.ExitCode = 0;
                if (callback != null)
                {
                    callback(programArgs);
                }
            }
            catch (Exception e)
            {
                CommandLineParser.LastException = e;
                Console.Error.WriteLine("Error: " + e.ToString());
                Environment.ExitCode = 1;
            }

            return Environment.ExitCode;
        }

        /// <summary>
        /// Delegate used to call into the application entry point with the command line parameters
        /// </summary>
        /// <param name="configObject">The command line parameters</param>
        public delegate void CommonMainDelegate(TCommandLine configObject);
    }
}
