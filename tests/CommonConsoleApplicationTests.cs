/*
 * Tests of CommonConsoleApplication.CommonMain: the callback's exit code, errors from parsing and
 * from the callback, and a help request.
 */
using System;
using System.IO;
using Xunit;

namespace Microsoft.Speech.Tools.Tests
{
    /// <summary>
    /// A single required positional int that the callback copies into the exit code.
    /// </summary>
    public class RunOptions : CommandLine
    {
        [UnnamedCommandLineOption(HelpMessage = "The exit code to return.", Required = true)]
        public int code;
    }

    public class CommonConsoleApplicationTests
    {
        [Fact]
        public void CommonMainRunsTheCallbackAndReportsErrors()
        {
            // The console writers are swapped for StringWriters so the output can be checked. The
            // finally block restores them and resets Environment.ExitCode, which the first
            // callback changes.
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            var output = new StringWriter();
            var error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                RunOptions seen = null;
                // CommonMain returns the value the callback stored in Environment.ExitCode, 3
                // here, and writes nothing to the error stream.
                Assert.Equal(3, CommonConsoleApplication<RunOptions>.CommonMain(new[] { "3" }, o => { seen = o; Environment.ExitCode = o.code; }));
                Assert.Equal(3, seen.code);
                Assert.Equal(string.Empty, error.ToString());

                var failure = new InvalidOperationException("callback failed");
                // A throwing callback gives exit code 1, leaves that same exception in the static
                // CommandLine.LastException, and writes "Error: " followed by the exception's type
                // and message.
                Assert.Equal(1, CommonConsoleApplication<RunOptions>.CommonMain(new[] { "0" }, o => { throw failure; }));
                Assert.Same(failure, CommandLine.LastException);
                Assert.StartsWith("Error: System.InvalidOperationException: callback failed", error.ToString());

                // The buffer is cleared so that the next StartsWith sees only the new message.
                error.GetStringBuilder().Clear();
                // A parse failure ends in exit code 1 before the callback can run.
                Assert.Equal(1, CommonConsoleApplication<RunOptions>.CommonMain(new string[0], o => Assert.Fail("callback ran")));
                Assert.IsType<ToolsException>(CommandLine.LastException);
                Assert.StartsWith("Error: Microsoft.Speech.Tools.ToolsException: Required parameter was not specified: -code", error.ToString());

                // "-?" returns 0 without running the callback and prints the verbose help,
                // PARAMETERS section included, to standard output.
                Assert.Equal(0, CommonConsoleApplication<RunOptions>.CommonMain(new[] { "-?" }, o => Assert.Fail("callback ran")));
                Assert.Contains("PARAMETERS", output.ToString());
                Assert.Contains("    (Required) The exit code to return.", output.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Environment.ExitCode = 0;
            }
        }
    }
}
