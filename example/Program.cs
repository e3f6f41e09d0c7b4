/*
 * The library's example program: converts a comma-separated file, whose cells may hold quoted or
 * backslash-escaped commas, into a tab-separated file with the same rows. Its options are parsed
 * into an attributed CommandLine class and it runs through CommonConsoleApplication, so a bad
 * argument or a missing file ends in "Error: ..." and exit code 1, and -? prints verbose help.
 */
using System.Collections.Generic;

namespace Microsoft.Speech.Tools.Example
{
    /// <summary>
    /// The command line of the example program.
    /// </summary>
    [CommandLine(Synopsis = "Converts a CSV file into a tab-separated file.", Description = "Reads each row of the input CSV file, where double quotes or a backslash keep a comma inside a cell, and writes it to the output file with tabs between the cells.")]
    public class Options : CommandLine
    {
        /// <summary>
        /// The CSV file to read, given without a switch.
        /// </summary>
        [UnnamedCommandLineOption(DisplayName = "input", HelpMessage = "The CSV file to read.", Required = true)]
        public string Input;

        /// <summary>
        /// The tab-separated file to write.
        /// </summary>
        [CommandLineOption(DisplayName = "out", HelpMessage = "The tab-separated file to write.", Required = true)]
        public string Output;
    }

    /// <summary>
    /// Entry point of the example program.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Parses the arguments and runs the conversion through the library's console runner.
        /// </summary>
        public static int Main(string[] args)
        {
            return CommonConsoleApplication<Options>.CommonMain(args, Run);
        }

        /// <summary>
        /// Copies every row of the input CSV file to the output tab file. The input is opened
        /// first, so a missing input file leaves no output behind.
        /// </summary>
        private static void Run(Options options)
        {
            using (IEnumerator<SpeechDataRow> rows = new CsvFile(options.Input, true).GetEnumerator())
            using (SpeechDataTableWriter writer = new TabFile(options.Output).GetWriter())
            {
                while (rows.MoveNext())
                {
                    writer.Write(rows.Current);
                }
            }
        }
    }
}
