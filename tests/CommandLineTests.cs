/*
 * Tests of command-line parsing into attributed classes: named, positional, switch and array
 * options, response files, sub-command optionality, short and verbose help.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Microsoft.Speech.Tools.Tests
{
    /// <summary>
    /// Each member is a different kind of option the parser fills: an int value, a bool switch
    /// shown as "v", a list of words, a required positional string and a positional list that takes
    /// what comes after it.
    /// </summary>
    public class ParseOptions : CommandLine
    {
        [CommandLineOption(HelpMessage = "Number of runs.")]
        public int count;

        /// <summary>
        /// The display name replaces the member name on the command line, and the test below passes
        /// it as "/V", so both "/" and an upper-case spelling reach this member.
        /// </summary>
        [CommandLineOption(DisplayName = "v", HelpMessage = "Verbose output.")]
        public bool verbose;

        [CommandLineOption(HelpMessage = "Words to use.")]
        public IList<string> words;

        [UnnamedCommandLineOption(HelpMessage = "The source file.", Required = true)]
        public string source;

        /// <summary>
        /// Positional arguments fill the unnamed members in order, so in "in.txt e1 e2" the first
        /// goes to source and the rest to this list.
        /// </summary>
        [UnnamedCommandLineOption(HelpMessage = "Extra files.")]
        public IList<string> extras;
    }

    /// <summary>
    /// Two positional lists in a row: Parse is expected to refuse this class even with an empty
    /// argument list, naming both members.
    /// </summary>
    public class TwoArrays : CommandLine
    {
        [UnnamedCommandLineOption]
        public IList<string> first;

        [UnnamedCommandLineOption]
        public IList<string> second;
    }

    public enum Mode
    {
        Build,
        Test,
    }

    /// <summary>
    /// The "mode" member picks the sub-command. Each SubCommandOption gives one value's help text,
    /// and verbose help lists Build before Test even though the Test attribute is written first.
    /// </summary>
    [SubCommand("mode")]
    [SubCommandOption(Mode.Test, "Runs the tests.")]
    [SubCommandOption(Mode.Build, "Builds the project.")]
    public class ModeOptions : CommandLine
    {
        [CommandLineOption(Required = true, HelpMessage = "What to do.")]
        public Mode mode;

        /// <summary>
        /// Required when mode is Build and optional when it is Test, so "-mode build" alone fails
        /// and "-mode test" alone passes.
        /// </summary>
        [CommandLineOption(HelpMessage = "Output folder.")]
        [SubCommandOptionality(RequiredBy = new object[] { Mode.Build }, OptionalBy = new object[] { Mode.Test })]
        public string output;

        /// <summary>
        /// Only Test lists this member, so giving it together with Build is an error.
        /// </summary>
        [CommandLineOption(HelpMessage = "Test filter.")]
        [SubCommandOptionality(OptionalBy = new object[] { Mode.Test })]
        public string filter;
    }

    public class CommandLineTests
    {
        [Fact]
        public void ParseFillsNamedPositionalSwitchAndArrayMembers()
        {
            var options = new ParseOptions();
            // Positionals come first, then named options. "-words" takes both of the following
            // values because nothing after them starts a new switch.
            options.Parse(new[] { "in.txt", "e1", "e2", "-count", "3", "/V", "-words", "a", "b" });

            Assert.Equal("in.txt", options.source);
            Assert.Equal(new[] { "e1", "e2" }, options.extras);
            Assert.Equal(3, options.count);
            Assert.True(options.verbose);
            Assert.Equal(new[] { "a", "b" }, options.words);
            Assert.False(options.Help);

            // Reusing the same instance shows that a conversion failure names both the bad text
            // and the member.
            var error = Assert.Throws<ToolsException>(() => options.Parse(new[] { "x", "-count", "many" }));
            Assert.StartsWith("The value 'many' for parameter 'count' is invalid.", error.Message);
        }

        [Theory]
        [InlineData("x -count -v", "Missing value for parameter: -count")]
        [InlineData("x -nope", "Unrecognized parameter: -nope")]
        [InlineData("-source x", "Unnamed options should not be specified explicitly: -source")]
        [InlineData("-count 1", "Required parameter was not specified: -source")]
        [InlineData("x @", "Filename expected after '@' symbol.")]
        public void ParseErrorsNameTheArgument(string commandLine, string message)
        {
            // Splitting on single spaces turns each case into an argument array, so none of these
            // cases can hold an argument that contains a space.
            var error = Assert.Throws<ToolsException>(() => new ParseOptions().Parse(commandLine.Split(' ')));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void ValuesThatLookLikeSwitches()
        {
            var options = new ParseOptions();

            // A negative number is a value, a doubled switch character is dropped once, and
            // non-string values lose their surrounding quotes.
            options.Parse(new[] { "--x", "-count", "-5" });
            // "--x" loses one dash and, no longer read as a switch, becomes the positional source.
            Assert.Equal("-x", options.source);
            Assert.Equal(-5, options.count);

            options.Parse(new[] { "\"y\"", "-count", "\"7\"" });
            Assert.Equal("\"y\"", options.source);
            Assert.Equal(7, options.count);

            // A new Parse starts from cleared values, and help skips the required check.
            options.Parse(new[] { "-HELP" });
            Assert.True(options.Help);
            // After the help-only parse, the list member reads back as empty rather than null, so
            // the reset gives list members an empty list.
            Assert.Null(options.source);
            Assert.Equal(0, options.count);
            Assert.Empty(options.words);
        }

        [Fact]
        public void PositionalArrayAfterPositionalArrayIsRefused()
        {
            // An empty argument list still fails, so the check looks at how the class is laid out
            // rather than at the arguments.
            var error = Assert.Throws<ToolsException>(() => new TwoArrays().Parse(new string[0]));
            Assert.Contains("Option name = second, array option = first", error.Message);
        }

        [Fact]
        public void ResponseFileIsReadIntoTheOptions()
        {
            // The file name contains a space, so the "@" argument below has to put the path in
            // quotes.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + " args.rsp");
            // The response file is XML with one element per option, named by its display name ("v"
            // rather than verbose), and a list option repeats its element for each item.
            File.WriteAllText(path, "<Args>\n  <count>4</count>\n  <v>true</v>\n  <words>a</words>\n  <words>b</words>\n</Args>");
            try
            {
                var options = new ParseOptions();
                // Values from the response file combine with the positional argument that follows
                // it.
                options.Parse(new[] { "@\"" + path + "\"", "src" });

                Assert.Equal(4, options.count);
                Assert.True(options.verbose);
                Assert.Equal(new[] { "a", "b" }, options.words);
                Assert.Equal("src", options.source);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("-mode build -output o", null)]
        [InlineData("-mode test", null)]
        [InlineData("-mode test -output o -filter f", null)]
        [InlineData("-mode build", "Required parameter was not specified: -output")]
        [InlineData("-mode build -output o -filter f", "Parameter -filter is invalid for -mode Build")]
        [InlineData("-output o", "Required parameter was not specified: -mode")]
        public void SubCommandDecidesRequiredOptionalAndUnusedOptions(string commandLine, string message)
        {
            var options = new ModeOptions();
            // A null message means the command line must parse without throwing.
            if (message == null)
            {
                options.Parse(commandLine.Split(' '));
            }
            else
            {
                Assert.Equal(message, Assert.Throws<ToolsException>(() => options.Parse(commandLine.Split(' '))).Message);
            }
        }

        [Fact]
        public void ShortHelpListsEveryOptionInAlignedColumns()
        {
            // Short help is a usage line followed by one line for each option.
            string[] lines = new ParseOptions().GetHelp().Split(Environment.NewLine);

            // In short help only the bool switch is bracketed, and the options keep their
            // declaration order.
            Assert.EndsWith(" /count <int> [/v] /words <string> <string> ... <source> <extras> ...", lines[0]);
            string[] left = { "/count <int>", "/v (true/false)", "/words <string> <string> ...", "<source>", "<extras> ..." };
            string[] right = { "Number of runs.", "Verbose output.", "Words to use.", "The source file.", "Extra files." };
            // Each line is indented four spaces and its left column is padded to 29 characters.
            // The longest entry, "/words <string> <string> ...", is 28 characters, so it gets one
            // space; "/count <int>" is 12 characters, so it gets 17.
            Assert.Equal(left.Select((entry, i) => "    " + entry.PadRight(29) + right[i]), lines.Skip(1));
        }

        [Fact]
        public void VerboseHelpPutsEachParameterOnItsOwnIndentedLines()
        {
            // Splitting on '\n' alone leaves any '\r' at the ends of the lines, so the next
            // assertion can check the line endings.
            string[] lines = new ParseOptions().GetVerboseHelp().Split('\n');

            // Every line must end in '\r' exactly when the platform newline is "\r\n", so verbose
            // help uses Environment.NewLine throughout.
            Assert.DoesNotContain(lines, line => line.EndsWith("\r", StringComparison.Ordinal) != (Environment.NewLine == "\r\n"));
            lines = lines.Select(line => line.TrimEnd('\r')).ToArray();
            Assert.Equal("NAME", lines[0]);
            Assert.Contains("SYNTAX", lines);
            Assert.Contains("PARAMETERS", lines);
            int parameters = Array.IndexOf(lines, "PARAMETERS");
            int syntaxStart = Array.IndexOf(lines, "SYNTAX") + 1;
            // The syntax line may wrap, so the non-empty trimmed lines between SYNTAX and
            // PARAMETERS are joined back into one string.
            string syntax = string.Join(" ", lines.Skip(syntaxStart).Take(parameters - syntaxStart).Select(line => line.Trim()).Where(line => line.Length > 0));
            // Unlike short help, verbose syntax uses dashes and brackets every optional option and
            // the optional positional list.
            Assert.EndsWith(" [-count <int>] [-v] [-words <string> <string> ...] <source> [<extras> ...]", syntax);

            // Each parameter gets a name line and then a (Required) or (Optional) line, both
            // indented four spaces. The bool switch is shown as <boolean> here but as (true/false)
            // in short help.
            Assert.Equal(
                new[] { "    -count <int>", "    (Optional) Number of runs.", "    -v <boolean>", "    (Optional) Verbose output.", "    -words <string> <string> ...", "    (Optional) Words to use.", "    <source>", "    (Required) The source file.", "    <extras> ...", "    (Optional) Extra files." },
                lines.Skip(parameters + 1).Where(line => line.Trim().Length > 0));
        }

        [Fact]
        public void VerboseHelpShowsEachSubCommandWithItsOwnOptions()
        {
            string help = new ModeOptions().GetVerboseHelp();

            // After a sub-command's description comes a line holding only four spaces, not a truly
            // empty line.
            Assert.Contains("    Builds the project." + Environment.NewLine + "    " + Environment.NewLine + "    ", help);
            string[] lines = help.Split(Environment.NewLine);
            // Single makes sure each sub-command's syntax appears on exactly one line.
            string build = lines.Single(line => line.Contains(" -mode Build ", StringComparison.Ordinal));
            string test = lines.Single(line => line.Contains(" -mode Test ", StringComparison.Ordinal));
            Assert.True(Array.IndexOf(lines, build) < Array.IndexOf(lines, test));
            // Under Build, output is unbracketed because it is required there, and filter is
            // absent because only Test allows it.
            Assert.EndsWith(" -mode Build -output <string>", build);
            Assert.EndsWith(" -mode Test [-output <string>] [-filter <string>]", test);
            // Options that depend on the sub-command are tagged per value, while mode itself gets
            // a plain (Required).
            Assert.Contains("    (Required for Build) (Optional for Test) Output folder.", lines);
            Assert.Contains("    (Optional for Test) Test filter.", lines);
            Assert.Contains("    (Required) What to do.", lines);
        }
    }
}
