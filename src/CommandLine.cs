/*
 * Turns a command line into values on the object returned by ObjectBeingConfigured, and renders
 * short and verbose help from the same option metadata. InitializeFields builds the named and
 * positional OptionInfo arrays once; Parse, GetHelp and GetVerboseHelp each call it first, so
 * later steps can rely on those arrays. Parse walks the arguments left to right and keeps the
 * pending named option in a local variable. Switches select an option, '@' arguments hand a
 * response file to LoadFile, and other tokens become values for the pending option or the next
 * positional one. Once every argument is applied, required options and sub-command optionality
 * rules are checked unless help was requested. The help builders read CommandLineOptionAttribute
 * and the SubCommand attributes to decide the wording and whether each option is shown as
 * required, optional or omitted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// A base class used to process command line options identified with attributes
    /// </summary>
    public abstract class CommandLine : ConfigurableObject
    {
        /// <summary>
        /// The en dash (–) character
        /// </summary>
        private const string EnDash = "–";

        /// <summary>
        /// The em dash (—) character
        /// </summary>
        private const string EmDash = "—";

        /// <summary>
        /// The horizontal bar (―) character
        /// </summary>
        /// <remarks>
        /// This seems to be a special version of EmDash called QuotationDash, but it is the
        /// one that is treated as a switch character by Window's csc.exe.
        /// </remarks>
        private const string HorizontalBar = "―";

        /// <summary>
        /// Contains all characters recognized as switch characters. Switch characters
        /// are used to distinguish between values and command line options.
        /// </summary>
        /// <remarks>
        /// While one would expect a simple "/-" to be sufficient to
        /// support windows and unix style command lines, it is not that easy.  Because
        /// msbuild and devenv use en-dash and em-dash characters while some editing
        /// tools automatically convert dashes into en-dash or em-dash characters,
        /// it is necessary to process these dashes as switch-characters.  See the article
        /// below for a technical explanation why this happened.
        /// http://support.microsoft.com/?scid=kb%3Ben-us%3B818401&x=19&y=21
        /// </remarks>
        private const string SwitchCharacters = "/-" + EnDash + EmDash + HorizontalBar;

        /// <summary>
        /// Set to true if help was specified either on the command line or in the response file
        /// </summary>
        private bool help = false;

        /// <summary>
        /// Configuration settings that were specified with the -option syntax
        /// </summary>
        private OptionInfo[] namedOptions;

        /// <summary>
        /// Configuration settings for which -options are unnecessary
        /// </summary>
        private OptionInfo[] positionalOptions;

        /// <summary>
        /// Holds the last exception that was thrown that prevented the command
        /// from executing.  This is primarily used for debugging purposes since stderr
        /// and the exit code need to be used to communicate commands are intended to
        /// be scriptable.
        /// </summary>
        public static Exception LastException
        {
            // Because this is static, one slot is shared by every CommandLine instance, and each
            // failure recorded by CommonMain overwrites the previous one.
            get;
            set;
        }

        /// <summary>
        /// If true, help is requested
        /// </summary>
        public bool Help
        {
            // Reset to false at the start of every Parse and set only when a -? or -help switch is
            // seen, so it reflects the most recent Parse call.
            get { return this.help; }
        }

        /// <summary>
        /// Gets or sets the width of the buffer used to format help text
        /// </summary>
        internal static int BufferWidth
        {
            // Because this is static, a new value changes the wrap width of verbose help for every
            // instance; AppendSection subtracts the indent and one more column from it.
            get { return bufferWidth; }
            set { bufferWidth = value; }
        }

        /// <summary>
        /// Gets or sets the name of the executable
        /// </summary>
        internal string ExeName
        {
            // Defaults to the file name, without its directory, of the first element of
            // Environment.GetCommandLineArgs. It starts the short usage line and fills the NAME
            // and SYNTAX sections.
            get { return this.exeName; }
            set { this.exeName = value; }
        }

        /// <summary>
        /// Produces a one-line usage summary followed by one indented row per option, named options
        /// first and positional ones after. The three lists are filled in step, so entry i of the
        /// left column belongs with entry i of the right column. maxLeftHandHelpLength ends up as
        /// the length of the widest left-hand entry.
        /// </summary>
        public string GetHelp()
        {
            this.InitializeFields();

            List<string> shortHelps = new List<string>();
            List<string> leftHandHelps = new List<string>();
            List<string> rightHandHelps = new List<string>();
            int maxLeftHandHelpLength = 0;

            this.GetHelpForNamedOptions(shortHelps, leftHandHelps, rightHandHelps, ref maxLeftHandHelpLength);
            this.GetHelpForUnnamedOptions(this.positionalOptions, shortHelps, leftHandHelps, rightHandHelps, ref maxLeftHandHelpLength);

            StringBuilder sb = new StringBuilder(this.ExeName);
            foreach (string shortHelp in shortHelps)
            {
                sb.Append(" ").Append(shortHelp);
            }

            for (int i = 0; i < leftHandHelps.Count; i++)
            {
                string leftHandHelp = leftHandHelps[i];
                sb.Append(Environment.NewLine);
                sb.Append("    ");
                sb.Append(leftHandHelp);
                // Pads every left entry to the widest one plus a single space. Example: if the
                // widest entry is "/v (true/false)" at 15 characters, then "/n <int>" (8
                // characters) gets 15 + 1 - 8 = 8 spaces, and all help messages start in the same
                // column.
                sb.Append(' ', maxLeftHandHelpLength + 1 - leftHandHelp.Length);
                sb.Append(rightHandHelps[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds man-page style help by calling AppendSection for NAME, SYNTAX and PARAMETERS.
        /// SYNOPSIS and DESCRIPTION are added only when the configured object's type carries a
        /// CommandLineAttribute. That attribute is read from ObjectBeingConfigured's type, not from
        /// the CommandLine subclass itself. GetCustomAttributes(false) ignores attributes declared
        /// on base classes.
        /// </summary>
        public string GetVerboseHelp()
        {
            this.InitializeFields();

            StringBuilder sb = new StringBuilder();

            CommandLineAttribute commandLineAttribute = null;
            foreach (object attribute in this.ObjectBeingConfigured.GetType().GetCustomAttributes(false))
            {
                if (attribute is CommandLineAttribute)
                {
                    commandLineAttribute = attribute as CommandLineAttribute;
                    break;
                }
            }

            this.AppendSection("NAME", this.ExeName, sb);

            if (commandLineAttribute != null)
            {
                this.AppendSection("SYNOPSIS", commandLineAttribute.Synopsis, sb);
            }

            this.AppendSection("SYNTAX", this.BuildSyntax(), sb);

            if (commandLineAttribute != null)
            {
                this.AppendSection("DESCRIPTION", commandLineAttribute.Description, sb);
            }

            this.AppendSection("PARAMETERS", this.BuildParamInfo(), sb);

            return sb.ToString();
        }

        /// <summary>
        /// Returns the width of the console buffer
        /// </summary>
        /// <returns>The width of the console buffer if the program is hosted on a console; 80 otherwise</returns>
        private static int GetBufferWidth()
        {
            // Called once through the static bufferWidth initializer. Reading Console.BufferWidth
            // can throw when the process has no usable console, and any exception falls back to 80
            // columns.
            try
            {
                return Console.BufferWidth;
            }
            catch
            {
                return 80;
            }
        }

        /// <summary>
        /// Parses all the switches specified on the command line
        /// </summary>
        /// <param name="args">The args passed on the command line</param>
        public void Parse(string[] args)
        {
            // Parse can run more than once on the same instance. InitializeFields does its
            // reflection work only on the first call, while ClearFields runs every time before new
            // values are read.
            this.InitializeFields();
            this.ClearFields();

            // Initialize help to false in case it was set to true last time
            this.help = false;

            // Initialize the current option to null
            OptionInfo currentOption = null;

            // Index of the next positional option to fill. ProcessSwitchValue advances it past
            // single-valued positional options but leaves it on an array option, so every later
            // loose value is appended to that array.
            int nextPositionalIndex = 0;

            for (int i = 0; i < args.Length; i++)
            {
                // Pull the arg out of the array
                string arg = args[i];

                // See if this is a switch
                bool switchFound = false;

                if (!string.IsNullOrEmpty(arg))
                {
                    // For a one-character argument the second character is taken as a space, so a
                    // bare "-" or "/" counts as a switch with an empty name.
                    char switchCharCandidate = arg[0];
                    char secondCharCandidate = arg.Length > 1 ? arg[1] : ' ';

                    // The second check is necessary because it is sometimes necessary to
                    // specify a negative number as a parameter without an option switch.
                    if (((SwitchCharacters.IndexOf(switchCharCandidate) >= 0) && !IsNegativeNumber(arg)))
                    {
                        // A doubled switch character does not produce a switch. The first
                        // character is dropped and the rest is handled as a value, so "--x"
                        // assigns the literal "-x" and "--5" assigns "-5".
                        if (SwitchCharacters.IndexOf(secondCharCandidate) >= 0)
                        {
                            // If we came across "--", trim the first character and proceed as usual
                            arg = arg.Substring(1);
                        }
                        else
                        {
                            switchFound = true;
                        }
                    }
                }

                if (switchFound)
                {
                    // Found a named switch, so make sure all required parameters were
                    // provided on the previous named switch.
                    if (currentOption != null && !currentOption.IsArray)
                    {
                        // Reached when a named, non-array option is still waiting for its value as
                        // the next switch arrives, e.g. "-n -v". Array options are exempt because
                        // they keep collecting values until another switch appears. Boolean
                        // switches never wait, because ProcessSwitch returns null for them.
                        throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Missing value for parameter: -{0}", currentOption.Name));
                    }

                    // ProcessSwitch returns null for help and boolean switches, so the token after
                    // "-verbose" is not taken by that switch and goes to the next positional
                    // option instead. As a result, "-verbose false" does not set the flag to
                    // false.
                    currentOption = this.ProcessSwitch(arg);
                }
                else if (!string.IsNullOrEmpty(arg) && (arg[0] == '@'))
                {
                    // Checked only after switch detection. The named file is handed to LoadFile at
                    // this point in the sequence, before any of the arguments that follow it are
                    // handled.
                    this.ProcessResponseFile(arg);
                }
                else
                {
                    // Every other argument, including an empty string, is a value for the pending
                    // named option or the next positional one.
                    this.ProcessSwitchValue(arg, ref nextPositionalIndex, ref currentOption);
                }
            }

            // Make sure the user specified all of the required parameters, unless help was requested.
            if (!this.help)
            {
                // Skipping this when help was requested lets "-?" succeed even though required
                // options were never given. Named options are checked before positional ones, so a
                // missing named option is reported first.
                this.VerifyRequiredFields(this.namedOptions);
                this.VerifyRequiredFields(this.positionalOptions);
            }
        }

        /// <summary>
        /// Only an ASCII hyphen followed by a digit counts. "-5" is a value, while "-x", "-.5",
        /// "/5" and "–5" (en dash) are still treated as switches.
        /// </summary>
        private static bool IsNegativeNumber(string arg)
        {
            return (arg.Length >= 2) && (arg[0] == '-') && Char.IsDigit(arg[1]);
        }

        private void InitializeFields()
        {
            // A non-null namedOptions marks that initialization has already run.
            if (this.namedOptions != null)
            {
                // If we've already been initialized, return because the following logic
                // should never be re-run after initialization
                return;
            }

            this.namedOptions = this.GetOptions<CommandLineOptionAttribute>();
            this.positionalOptions = this.GetOptions<UnnamedCommandLineOptionAttribute>();

            string firstArrayParameter = null;
            // Tracks the first positional array option; meeting any positional option afterwards
            // throws, naming the later option and the first array, since the array takes every
            // remaining value. Example: positional arrays "inputs" then "extras" fail with option
            // name = extras, array option = inputs.
            foreach (OptionInfo info in this.positionalOptions)
            {
                if (firstArrayParameter != null)
                {
                    throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "There cannot be unnamed positional parameters after an unnamed array parameter. Option name = {0}, array option = {1}", info.Name, firstArrayParameter));
                }

                if (info.IsArray)
                {
                    firstArrayParameter = info.Name;
                }
            }

            // Give everyone a chance to query each other since the named and positional options
            // can cross reference one another
            List<OptionInfo> optionInfoList = new List<OptionInfo>(this.namedOptions);
            optionInfoList.AddRange(this.positionalOptions);

            // SetOptions receives every option in one array, named options first and then
            // positional ones.
            this.SetOptions(optionInfoList.ToArray());
        }

        /// <summary>
        /// Ensures all required fields have been set from the command line
        /// </summary>
        /// <param name="options">The options being configured</param>
        private void VerifyRequiredFields(OptionInfo[] options)
        {
            // Works in one of two modes. When the configured type carries exactly one
            // SubCommandAttribute, the named option whose name matches it acts as the command
            // selector. The selector's current value then decides, through each option's
            // SubCommandOptionalityAttribute, whether that option is required, optional or
            // forbidden. Otherwise only the Required flag of unset options is checked.
            object[] attributes = this.ObjectBeingConfigured.GetType().GetCustomAttributes(typeof(SubCommandAttribute), false);
            if (attributes.Length == 1)
            {
                SubCommandAttribute subCommandAttribute = (SubCommandAttribute)attributes[0];

                // The selector must be a named option, even when the positional list is being
                // checked. A SubCommandAttribute that names no named option throws on every Parse
                // that is not a help request.
                OptionInfo commandInfo = this.GetNamedOption(subCommandAttribute.Name);
                if (commandInfo == null)
                {
                    throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Unrecognized parameter: {0}", subCommandAttribute.Name));
                }

                // Read after all arguments were applied, so this is the parsed value, or whatever
                // value the option holds when the selector was not given.
                object commandOptionValue = commandInfo.GetValue();

                foreach (OptionInfo info in options)
                {
                    attributes = info.GetCustomAttributes(typeof(CommandLineOptionAttribute));
                    CommandLineOptionAttribute commandLineOptionAttribute = (CommandLineOptionAttribute)attributes[0];

                    // Options marked Required need no further check once set; only non-required
                    // ones can be forbidden for the current command value.
                    if (info.WasSet)
                    {
                        // Make sure the value wasn't set if it is not required for this command option value
                        if (!commandLineOptionAttribute.Required)
                        {
                            bool foundInvalidOption = false;

                            attributes = info.GetCustomAttributes(typeof(SubCommandOptionalityAttribute));
                            if (attributes.Length != 0)
                            {
                                SubCommandOptionalityAttribute subCommandOptionalityAttribute = (SubCommandOptionalityAttribute)attributes[0];
                                // Example: with selector -mode set to build and -x Unused for build
                                // (named in neither RequiredBy nor OptionalBy), "-mode build -x 1"
                                // throws "Parameter -x is invalid for -mode build".
                                if (subCommandOptionalityAttribute.CheckOptionality(commandOptionValue) == Optionality.Unused)
                                {
                                    foundInvalidOption = true;
                                }
                            }

                            if (foundInvalidOption)
                            {
                                throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Parameter -{0} is invalid for -{1} {2}", info.Name, commandInfo.Name, commandInfo.GetValue()));
                            }
                        }
                    }
                    else
                    {
                        // An unset option is missing if it is Required outright, or if its
                        // optionality rule reports Required for the current command value. An
                        // option without such a rule is never missing here unless it is Required.
                        bool missingOption = false;
                        if (commandLineOptionAttribute.Required)
                        {
                            missingOption = true;
                        }
                        else
                        {
                            attributes = info.GetCustomAttributes(typeof(SubCommandOptionalityAttribute));
                            if (attributes.Length != 0)
                            {
                                SubCommandOptionalityAttribute subCommandOptionalityAttribute = (SubCommandOptionalityAttribute)attributes[0];
                                if (subCommandOptionalityAttribute.CheckOptionality(commandOptionValue) == Optionality.Required)
                                {
                                    missingOption = true;
                                }
                            }
                        }

                        if (missingOption)
                        {
                            throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Required parameter was not specified: -{0}", info.Name));
                        }
                    }
                }
            }
            else
            {
                // Without a sub-command, only options that were never set are examined, and
                // VerifyFieldIsNotRequired throws for the first of them marked Required.
                foreach (OptionInfo info in options)
                {
                    if (!info.WasSet)
                    {
                        this.VerifyFieldIsNotRequired(info);
                    }
                }
            }
        }

        private void VerifyFieldIsNotRequired(OptionInfo optionInfo)
        {
            object[] attributes = optionInfo.GetCustomAttributes(typeof(CommandLineOptionAttribute));
            CommandLineOptionAttribute commandLineOptionAttribute = (CommandLineOptionAttribute)attributes[0];
            if (commandLineOptionAttribute.Required)
            {
                throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Required parameter was not specified: -{0}", optionInfo.Name));
            }
        }

        /// <summary>
        /// Picks the target for a value: the pending named option first, then the next positional
        /// option, otherwise an error. Example with positional options src and dst: "a b c" puts a
        /// in src and b in dst, then throws for c.
        /// </summary>
        private void ProcessSwitchValue(string arg, ref int nextPositionalIndex, ref OptionInfo currentOption)
        {
            OptionInfo optionToAssign;
            if (currentOption != null)
            {
                optionToAssign = currentOption;
            }
            else if (this.positionalOptions.Length > nextPositionalIndex)
            {
                optionToAssign = this.positionalOptions[nextPositionalIndex];
                if (!this.positionalOptions[nextPositionalIndex].IsArray)
                {
                    ++nextPositionalIndex;
                }
            }
            else
            {
                throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Parameter is missing for value: {0}", arg));
            }

            // String values are passed through unchanged.
            string value = arg;
            // Non-string values lose surrounding double quotes before conversion, so "\"42\""
            // becomes 42. String options keep the text exactly as received, quotes included.
            if (optionToAssign.Type != typeof(string))
            {
                // For all other types, trim leading and trailing double quotes before converting the values
                value = value.Trim('"');
            }

            // Conversion is done by the inherited Parse(OptionInfo, string) overload, chosen here
            // by its two arguments; the enclosing Parse(string[]) is a different method.
            object convertedValue = this.Parse(optionToAssign, value);

            // Array options collect each converted value in the list returned by GetArrayValue,
            // while other options receive it through SetValue.
            if (optionToAssign.IsArray)
            {
                IList values = optionToAssign.GetArrayValue();
                values.Add(convertedValue);
            }
            else
            {
                optionToAssign.SetValue(convertedValue);
            }

            // Clearing currentOption ends a named option's claim after its single value. An array
            // option stays pending, so further values keep appending to it until the next switch.
            if (!optionToAssign.IsArray)
            {
                currentOption = null;
            }
        }

        /// <summary>
        /// Process a "-" switch encountered on the command line.
        /// </summary>
        /// <param name="arg">The argument that has been determined to be a switch</param>
        /// <returns>The OptionInfo for the switch that was encountered</returns>
        private OptionInfo ProcessSwitch(string arg)
        {
            // Strips exactly one leading switch character and resolves the rest. "-?" and "-help"
            // (in any case) only set the help flag and return null. Names of positional options
            // are refused as switches, and other names are matched case-insensitively against the
            // named options.
            OptionInfo currentOption = null;

            // Strip off the switch character.
            string switchName = arg.Substring(1);
            if ((switchName == "?") || (string.Compare("help", switchName, StringComparison.OrdinalIgnoreCase) == 0))
            {
                this.help = true;
            }
            else if (this.IsPositional(switchName))
            {
                throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Unnamed options should not be specified explicitly: {0}", arg));
            }
            else
            {
                currentOption = this.GetNamedOption(switchName);

                if (currentOption == null)
                {
                    throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Unrecognized parameter: {0}", arg));
                }

                // If we have a boolean switch, automatically set it to
                // true.  This improves usability by prevent odd exceptions when users don't provide
                // a value for a switch that is known to be a boolean
                if (currentOption.Type == typeof(bool))
                {
                    // Boolean switches take no value on the command line. Naming one sets it to
                    // true, and returning null leaves no option waiting for a value.
                    currentOption.SetValue(true);
                    currentOption = null;
                }
            }

            return currentOption;
        }

        /// <summary>
        /// Removes the '@' and one pair of enclosing double quotes, so "@\"my args.rsp\"" loads my
        /// args.rsp. "@" alone or "@\"\"" leaves an empty name and throws.
        /// </summary>
        private void ProcessResponseFile(string arg)
        {
            string filename = arg.Substring(1);

            if ((filename.Length > 0) && (filename[0] == '"') && (filename[filename.Length - 1] == '"'))
            {
                filename = filename.Substring(1, filename.Length - 2);
            }

            if (filename.Length == 0)
            {
                throw new ToolsException("Filename expected after '@' symbol.");
            }

            this.LoadFile(filename);
        }

        private OptionInfo GetNamedOption(string optionName)
        {
            return GetOption(optionName, this.namedOptions);
        }

        private bool IsNamed(string optionName)
        {
            return IsInList(optionName, this.namedOptions);
        }

        private bool IsPositional(string optionName)
        {
            return IsInList(optionName, this.positionalOptions);
        }

        private bool IsInList(string optionName, OptionInfo[] list)
        {
            return GetOption(optionName, list) != null;
        }

        /// <summary>
        /// Linear search using ordinal, case-insensitive comparison; the first match wins, and null
        /// means no option has that name. GetNamedOption, IsNamed and IsPositional all go through
        /// here.
        /// </summary>
        private OptionInfo GetOption(string optionName, OptionInfo[] list)
        {
            foreach (OptionInfo info in list)
            {
                if (String.Compare(optionName, info.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return info;
                }
            }

            return null;
        }

        #region Verbose Help Methods

        /// <summary>
        /// Writes verboseHelpIndentSize spaces; every content line of a verbose help section starts
        /// with this indent.
        /// </summary>
        private void AppendIndent(StringBuilder sb)
        {
            for (int i = 0; i < verboseHelpIndentSize; i++)
            {
                sb.Append(" ");
            }
        }

        /// <summary>
        /// Writes a section as an upper-cased header, a blank line, then the content indented and
        /// word-wrapped, with a blank line before every section after the first. With the default
        /// 80-column buffer, wrapWidth is 80 - 4 - 1 = 75 characters of text per line. Null content
        /// is treated as empty, which gives a header with no body.
        /// </summary>
        private void AppendSection(string headerName, string content, StringBuilder sb)
        {
            int wrapWidth = CommandLine.BufferWidth - verboseHelpIndentSize - 1;

            if (sb.Length > 0)
            {
                sb.AppendLine();
                sb.AppendLine();
            }

            sb.Append(headerName.ToUpper(CultureInfo.InvariantCulture));
            sb.AppendLine();
            sb.AppendLine();

            string remaining = content ?? string.Empty;
            while (remaining.Length > 0)
            {
                int indexOfSpace = 0;
                int charactersToTrim = 1;

                // Each pass picks one break point. A line break (Environment.NewLine, as written by
                // AppendLine) that occurs before wrapWidth wins, and all of its characters are
                // dropped. Otherwise the last space at or before wrapWidth is used, and that space
                // is dropped.
                if ((remaining.IndexOf(Environment.NewLine) != -1) && (remaining.IndexOf(Environment.NewLine) < wrapWidth))
                {
                    indexOfSpace = remaining.IndexOf(Environment.NewLine);
                    charactersToTrim = Environment.NewLine.Length;
                }
                else
                {
                    indexOfSpace = remaining.IndexOf(" ");
                    if (indexOfSpace == -1)
                    {
                        // A word longer than wrapWidth with no space left in the text is cut hard
                        // at wrapWidth. charactersToTrim 0 keeps the character at the cut for the
                        // next line.
                        if (remaining.Length > wrapWidth)
                        {
                            indexOfSpace = wrapWidth;
                            charactersToTrim = 0;
                        }
                        else
                        {
                            indexOfSpace = remaining.Length;
                        }
                    }
                    else
                    {
                        int nextSpace = remaining.IndexOf(" ", indexOfSpace + 1);
                        while ((nextSpace != -1) && (nextSpace <= wrapWidth))
                        {
                            indexOfSpace = nextSpace;
                            nextSpace = remaining.IndexOf(" ", indexOfSpace + 1);
                        }

                        // Example: remaining "alpha beta" with wrapWidth 75 has no space after
                        // index 5 and is shorter than 75, so the whole text becomes the final line
                        // instead of breaking at the space.
                        if ((nextSpace == -1) && (remaining.Length < wrapWidth))
                        {
                            // We've found the last line, so just use the entire remaining line
                            indexOfSpace = remaining.Length;
                        }
                    }
                }

                this.AppendIndent(sb);
                // indexOfSpace can equal the remaining length; in that case the rest is written as
                // one line and the loop ends.
                if (indexOfSpace < remaining.Length)
                {
                    sb.Append(remaining.Substring(0, indexOfSpace));
                    remaining = remaining.Substring(indexOfSpace + charactersToTrim);
                }
                else
                {
                    sb.Append(remaining);
                    remaining = string.Empty;
                }
                sb.AppendLine();
            }

            if (remaining.Length > 0)
            {
                this.AppendIndent(sb);
                sb.Append(remaining);
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Without a SubCommandAttribute, the syntax is a single line: the executable name followed
        /// by every named option and then every positional option. With one, a separate block is
        /// built for each SubCommandOptionAttribute on the configured type. Each block has the
        /// attribute's description, a blank line, and a command line showing only the options valid
        /// for that command value.
        /// </summary>
        private string BuildSyntax()
        {
            object[] attributes = this.ObjectBeingConfigured.GetType().GetCustomAttributes(typeof(SubCommandAttribute), false);
            if (attributes.Length == 1)
            {
                SubCommandAttribute subCommandAttribute = (SubCommandAttribute)attributes[0];

                OptionInfo commandInfo = this.GetNamedOption(subCommandAttribute.Name);

                StringBuilder syntax = new StringBuilder();

                attributes = this.ObjectBeingConfigured.GetType().GetCustomAttributes(typeof(SubCommandOptionAttribute), false);

                // GetCustomAttributes(Type, bool) returns an array of the requested attribute
                // type, which is why the as-cast yields a SubCommandOptionAttribute[]. Blocks are
                // ordered by OptionValue through its CompareTo, not in declaration order.
                List<SubCommandOptionAttribute> subCommandOptions = new List<SubCommandOptionAttribute>(attributes as SubCommandOptionAttribute[]);
                subCommandOptions.Sort(delegate(SubCommandOptionAttribute o1, SubCommandOptionAttribute o2) { return o1.OptionValue.CompareTo(o2.OptionValue); });

                for (int i = 0; i < subCommandOptions.Count; i++)
                {
                    SubCommandOptionAttribute option = subCommandOptions[i];

                    if (i > 0)
                    {
                        syntax.AppendLine();
                    }

                    syntax.Append(option.Description);
                    syntax.AppendLine();
                    syntax.AppendLine();

                    syntax.Append(this.ExeName);

                    foreach (OptionInfo info in this.namedOptions)
                    {
                        this.BuildSyntax(syntax, info, true, commandInfo, option.OptionValue);
                    }

                    foreach (OptionInfo info in this.positionalOptions)
                    {
                        this.BuildSyntax(syntax, info, false, commandInfo, option.OptionValue);
                    }

                    syntax.AppendLine();
                }

                return syntax.ToString();
            }
            else
            {
                StringBuilder syntax = new StringBuilder(this.ExeName);

                foreach (OptionInfo info in this.namedOptions)
                {
                    this.BuildSyntax(syntax, info, true, null, null);
                }

                foreach (OptionInfo info in this.positionalOptions)
                {
                    this.BuildSyntax(syntax, info, false, null, null);
                }

                return syntax.ToString();
            }
        }

        /// <summary>
        /// Appends one option to a syntax line. An option whose optionality is Unused for the
        /// command value is left out entirely, and optional ones are wrapped in brackets. Named
        /// options show "-name" plus a value placeholder unless they are boolean. The selector
        /// option shows the concrete command value, e.g. "-mode build" rather than a type.
        /// </summary>
        private void BuildSyntax(StringBuilder syntax, OptionInfo option, bool namedOption, OptionInfo commandOption, object commandOptionValue)
        {
            object[] attributes = option.GetCustomAttributes(typeof(CommandLineOptionAttribute));
            CommandLineOptionAttribute commandLineOptionAttribute = (CommandLineOptionAttribute)attributes[0];

            bool required = false;
            if (commandLineOptionAttribute.Required)
            {
                required = true;
            }
            else
            {
                attributes = option.GetCustomAttributes(typeof(SubCommandOptionalityAttribute));
                if (attributes.Length != 0)
                {
                    SubCommandOptionalityAttribute subCommandOptionalityAttribute = (SubCommandOptionalityAttribute)attributes[0];

                    // Without a sub-command, the value passed in is null, and the rule is still
                    // consulted with it.
                    Optionality optionality = subCommandOptionalityAttribute.CheckOptionality(commandOptionValue);

                    if (optionality == Optionality.Unused)
                    {
                        return;
                    }
                    else if (optionality == Optionality.Required)
                    {
                        required = true;
                    }
                }
            }

            syntax.Append(" ");
            if (!required)
            {
                syntax.Append("[");
            }

            if (namedOption)
            {
                syntax.Append("-");
                syntax.Append(option.Name);

                if (typeof(bool) != option.Type)
                {
                    syntax.Append(" ");
                    if ((commandOption != null) && (String.Compare(option.Name, commandOption.Name, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        syntax.Append(commandOptionValue);
                    }
                    else
                    {
                        syntax.Append(this.GetNamedHelpValueType(option));
                    }
                }
            }
            else
            {
                syntax.Append(this.GetUnnamedHelpValueType(option));
            }

            if (!required)
            {
                syntax.Append("]");
            }
        }

        /// <summary>
        /// Lists named options first, then positional ones, in the order of the option arrays.
        /// </summary>
        private string BuildParamInfo()
        {
            StringBuilder paramInfo = new StringBuilder();

            foreach (OptionInfo info in this.namedOptions)
            {
                this.BuildParamInfo(paramInfo, info, true);
            }

            foreach (OptionInfo info in this.positionalOptions)
            {
                this.BuildParamInfo(paramInfo, info, false);
            }

            return paramInfo.ToString();
        }

        /// <summary>
        /// Each entry is the option text, a blank line, an availability note and then the help
        /// message. Named options get "-name " before the value type, while positional options show
        /// only their placeholder. Entries after the first are separated by a blank line.
        /// </summary>
        private void BuildParamInfo(StringBuilder paramInfo, OptionInfo option, bool namedOption)
        {
            if (paramInfo.Length > 0)
            {
                paramInfo.AppendLine();
                paramInfo.AppendLine();
            }

            object[] attributes = option.GetCustomAttributes(typeof(CommandLineOptionAttribute));
            CommandLineOptionAttribute commandLineOptionAttribute = (CommandLineOptionAttribute)attributes[0];

            if (namedOption)
            {
                paramInfo.Append("-");
                paramInfo.Append(option.Name);
                paramInfo.Append(" ");
            }

            string typeDescription = namedOption ? this.GetNamedHelpValueType(option) : this.GetUnnamedHelpValueType(option);
            paramInfo.Append(typeDescription);
            paramInfo.AppendLine();
            paramInfo.AppendLine();

            if (commandLineOptionAttribute.Required)
            {
                paramInfo.Append("(Required) ");
            }
            else
            {
                // An optionality attribute whose two lists are both empty prints no note at all;
                // "(Optional) " is written only when no such attribute exists.
                attributes = option.GetCustomAttributes(typeof(SubCommandOptionalityAttribute));
                if (attributes.Length != 0)
                {
                    SubCommandOptionalityAttribute subCommandOptionalityAttribute = (SubCommandOptionalityAttribute)attributes[0];

                    if ((subCommandOptionalityAttribute.RequiredBy != null) && (subCommandOptionalityAttribute.RequiredBy.Length > 0))
                    {
                        // Example: RequiredBy values build and test yield "(Required for build,
                        // test, ", and trimming the last two characters turns it into "(Required
                        // for build, test) ".
                        paramInfo.Append("(Required for ");
                        foreach (object attribute in subCommandOptionalityAttribute.RequiredBy)
                        {
                            paramInfo.Append(attribute);
                            paramInfo.Append(", ");
                        }

                        // Trim off the extra ", "
                        paramInfo.Length -= 2;
                        paramInfo.Append(") ");
                    }

                    if ((subCommandOptionalityAttribute.OptionalBy != null) && (subCommandOptionalityAttribute.OptionalBy.Length > 0))
                    {
                        paramInfo.Append("(Optional for ");
                        foreach (object attribute in subCommandOptionalityAttribute.OptionalBy)
                        {
                            paramInfo.Append(attribute);
                            paramInfo.Append(", ");
                        }

                        // Trim off the extra ", "
                        paramInfo.Length -= 2;
                        paramInfo.Append(") ");
                    }
                }
                else
                {
                    paramInfo.Append("(Optional) ");
                }
            }

            paramInfo.Append(commandLineOptionAttribute.HelpMessage);
            paramInfo.AppendLine();
        }

        #endregion

        /// <summary>
        /// Short help puts "/" before option names while verbose help uses "-"; Parse accepts both.
        /// Boolean options appear in brackets in the usage line and with "(true/false)" in the
        /// table. Other named options are shown without brackets whether or not they are required.
        /// </summary>
        private void GetHelpForNamedOptions(List<string> shortHelps, List<string> leftHandHelps, List<string> rightHandHelps, ref int maxLeftHandHelpLength)
        {
            foreach (OptionInfo info in this.namedOptions)
            {
                if (info.Type == typeof(bool))
                {
                    shortHelps.Add("[/" + info.Name + "]");
                    leftHandHelps.Add("/" + info.Name + " (true/false)");
                }
                else
                {
                    string helpValueType = "/" + info.Name + " " + this.GetNamedHelpValueType(info);
                    shortHelps.Add(helpValueType);
                    leftHandHelps.Add(helpValueType);
                }

                rightHandHelps.Add(this.GetRightHandHelp(info));
                // The width is taken from the entry just added, which for boolean options is the
                // longer "(true/false)" form.
                maxLeftHandHelpLength = Math.Max(maxLeftHandHelpLength, leftHandHelps[leftHandHelps.Count - 1].Length);
            }
        }

        /// <summary>
        /// Positional options use the same placeholder text for the usage line and the table, such
        /// as "&lt;source&gt;" or an explicit HelpValueType.
        /// </summary>
        private void GetHelpForUnnamedOptions(OptionInfo[] options, List<string> shortHelps, List<string> leftHandHelps, List<string> rightHandHelps, ref int maxLeftHandHelpLength)
        {
            foreach (OptionInfo info in options)
            {
                string helpValueType = this.GetUnnamedHelpValueType(info);
                shortHelps.Add(helpValueType);
                leftHandHelps.Add(helpValueType);
                rightHandHelps.Add(this.GetRightHandHelp(info));

                maxLeftHandHelpLength = Math.Max(maxLeftHandHelpLength, helpValueType.Length);
            }
        }

        /// <summary>
        /// The message is taken unchanged from the option's CommandLineOptionAttribute, the same
        /// attribute GetHelpValueType and the verbose builders read.
        /// </summary>
        private string GetRightHandHelp(OptionInfo optionInfo)
        {
            object[] attributes = optionInfo.GetCustomAttributes(typeof(CommandLineOptionAttribute));
            CommandLineOptionAttribute commandLineOptionAttribute = (CommandLineOptionAttribute)attributes[0];
            return commandLineOptionAttribute.HelpMessage;
        }

        /// <summary>
        /// An explicit HelpValueType wins. Enums list their names joined with "," for [Flags] types
        /// and "/" otherwise, e.g. "Red/Green", or "Red/Green Red/Green ..." for an array. Other
        /// types use the lower-cased CLR name in angle brackets, and the integer names Int16
        /// through UInt64 become C# keywords: Int32 gives "&lt;int&gt;" and String gives
        /// "&lt;string&gt;".
        /// </summary>
        private string GetNamedHelpValueType(OptionInfo optionInfo)
        {
            string helpValueType = this.GetHelpValueType(optionInfo);

            if (helpValueType != null)
            {
                return helpValueType;
            }
            else if (optionInfo.Type.IsEnum)
            {
                string[] values = Enum.GetNames(optionInfo.Type);
                bool flags = optionInfo.Type.GetCustomAttributes(typeof(FlagsAttribute), true).Length != 0;
                string delimiter = flags ? "," : "/";
                string typeValue = string.Join(delimiter, values);

                if (optionInfo.IsArray)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0} {0} ...", typeValue);
                }
                else
                {
                    return typeValue;
                }
            }
            else
            {
                string typeValue = optionInfo.Type.Name.ToLowerInvariant();
                switch (typeValue)
                {
                case "uint16":
                    {
                        typeValue = "ushort";
                        break;
                    }

                case "int16":
                    {
                        typeValue = "short";
                        break;
                    }

                case "uint32":
                    {
                        typeValue = "uint";
                        break;
                    }

                case "int32":
                    {
                        typeValue = "int";
                        break;
                    }

                case "uint64":
                    {
                        typeValue = "ulong";
                        break;
                    }

                case "int64":
                    {
                        typeValue = "long";
                        break;
                    }

                default:
                    {
                        break;
                    }
                }

                if (optionInfo.IsArray)
                {
                    return string.Format(CultureInfo.InvariantCulture, "<{0}> <{0}> ...", typeValue);
                }
                else
                {
                    return string.Format(CultureInfo.InvariantCulture, "<{0}>", typeValue);
                }
            }
        }

        /// <summary>
        /// Without an explicit HelpValueType, positional options are described by their own name
        /// rather than a type, e.g. "&lt;files&gt; ..." for an array option named files.
        /// </summary>
        private string GetUnnamedHelpValueType(OptionInfo optionInfo)
        {
            string helpValueType = this.GetHelpValueType(optionInfo);
            if (helpValueType != null)
            {
                return helpValueType;
            }
            else
            {
                return "<" + optionInfo.Name + ">" + (optionInfo.IsArray ? " ..." : string.Empty);
            }
        }

        /// <summary>
        /// Returns null when the attribute sets no HelpValueType, which makes both callers fall
        /// back to derived text.
        /// </summary>
        private string GetHelpValueType(OptionInfo optionInfo)
        {
            object[] attributes = optionInfo.GetCustomAttributes(typeof(CommandLineOptionAttribute));
            CommandLineOptionAttribute commandLineOptionAttribute = (CommandLineOptionAttribute)attributes[0];
            return commandLineOptionAttribute.HelpValueType;
        }

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected CommandLine()
        {
        }
        /// <summary>
        /// The name of the executable
        /// </summary>                
        private string exeName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);

        /// <summary>
        /// The width of the buffer used to format help text, taken from the console when available
        /// </summary>
        private static int bufferWidth = GetBufferWidth();

        /// <summary>
        /// Used both as the indent of verbose help lines and in the wrap width subtraction in
        /// AppendSection.
        /// </summary>
        private static int verboseHelpIndentSize = 4;
    }
}
