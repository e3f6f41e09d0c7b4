/*
 * Tests of XML configuration files: opening from a file and from a reader, saving and reading
 * back, custom configurations, dynamic categories, and the errors the loader reports.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace Microsoft.Speech.Tools.Tests
{
    /// <summary>
    /// An option of interface type: the loader needs a Type attribute naming the class to create.
    /// </summary>
    public interface IPlugin
    {
    }

    public class Plugin : IPlugin
    {
    }

    /// <summary>
    /// A nested configuration, loaded from a child element of its parent.
    /// </summary>
    public class Inner : ConfigurationFile
    {
        [Option]
        public string Label;
    }

    /// <summary>
    /// Implements ICustomConfiguration, so it reads its own element in Initialize and writes it
    /// back through Persist. Only the value attribute survives a round trip.
    /// </summary>
    public class CustomPart : ConfigurationFile, ICustomConfiguration
    {
        public string Value;

        public void Initialize(XElement rootElement)
        {
            this.Value = (string)rootElement.Attribute("value");
        }

        public XElement Persist()
        {
            return new XElement("Part", new XAttribute("value", this.Value));
        }
    }

    /// <summary>
    /// One option of each form the loader is tested on: attribute, plain value, list, dictionary,
    /// nested, parsed struct, interface, raw element, custom, validated and DateTime.
    /// </summary>
    public class Settings : ConfigurationFile
    {
        [Option(XmlFormType.Attribute)]
        public string Name;

        [Option]
        public int Count;

        [Option]
        public IList<string> Items;

        /// <summary>
        /// Read from Item child elements, each carrying a Key attribute and the value as its text.
        /// </summary>
        [Option]
        public IDictionary<string, int> Limits;

        [Option]
        public Inner Child;

        /// <summary>
        /// Read from the "{X=14, Y=90}" text form; "14,90" is refused.
        /// </summary>
        [Option]
        public Point Origin;

        [Option]
        public IPlugin Handler;

        /// <summary>
        /// The element is kept as it is, but when saving, its name must equal the member name.
        /// </summary>
        [Option(XmlFormType.RawElement)]
        public XElement Raw;

        [Option]
        public CustomPart Part;

        /// <summary>
        /// The validator turns an out-of-range value such as 11 into a load error that includes its
        /// prompt message.
        /// </summary>
        [Option]
        [Int32Validator(MinValue = 1, MaxValue = 10)]
        public int Level;

        [Option]
        public DateTime Stamp;
    }

    /// <summary>
    /// A parameterless struct constructor sets Width to 4. The test shows that when this option is
    /// missing from the file it is reset by running this constructor, giving 4 rather than 0.
    /// </summary>
    public struct Margin
    {
        public int Width;

        public Margin()
        {
            this.Width = 4;
        }
    }

    public class Spaced : ConfigurationFile
    {
        [Option]
        public Margin Spacing;
    }

    /// <summary>
    /// Content form collects the element's text, including text inside child elements: "hello
    /// &lt;b&gt;world&lt;/b&gt;" gives "hello world".
    /// </summary>
    public class TextOnly : ConfigurationFile
    {
        [Option(XmlFormType.Attribute)]
        public string Lang;

        [Option(XmlFormType.Content)]
        public string Text;
    }

    /// <summary>
    /// Mixing Content with an element option is refused when the file is opened.
    /// </summary>
    public class ContentAndElement : ConfigurationFile
    {
        [Option(XmlFormType.Content)]
        public string Text;

        [Option]
        public string Other;
    }

    /// <summary>
    /// RawElement on a string member is refused; it needs an XElement member.
    /// </summary>
    public class RawString : ConfigurationFile
    {
        [Option(XmlFormType.RawElement)]
        public string Raw;
    }

    /// <summary>
    /// The lower-case "kind" member matches the attribute the Pipeline factory switches on, so the
    /// token itself is kept in the step.
    /// </summary>
    public class Step : ConfigurationFile
    {
        [Option(XmlFormType.Attribute)]
        public string kind;

        [Option]
        public string Target;
    }

    /// <summary>
    /// For each child element, DynamicConfiguration asks GetFactory, which picks the class to
    /// create from an attribute.
    /// </summary>
    public class Pipeline : DynamicConfiguration
    {
        [Option(XmlFormType.Attribute)]
        public string Name;

        [Option]
        public IList<ConfigurationFile> Steps;

        protected override ICategoryFactory<ConfigurationFile> GetFactory(string elementName)
        {
            if (elementName != "Steps")
            {
                // Only the Steps element gets a factory; every other name gets null.
                return null;
            }

            // The factory reads the "kind" attribute. Its tokens match without regard to case,
            // since "COPY" creates a Step below.
            var factory = new CategoryFactory<ConfigurationFile>("kind");
            factory.Add("copy", typeof(Step));
            // "none" is registered with no type, so opening a step with that kind is reported as
            // an instantiation error.
            factory.Add("none", null);
            return factory;
        }
    }

    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder, and
        /// Dispose deletes it with its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void OpenReadsAFileAndErrorsCarryTheirLine()
        {
            // The "\n" breaks give the elements real line numbers, so the error positions checked
            // below can be traced.
            string path = this.Write("good.xml", "<Settings Name='n'>\n  <Count>2</Count>\n  <Items>a</Items>\n  <Items>b</Items>\n  <Limits><Item Key='x'>5</Item></Limits>\n  <Child><Label>c</Label></Child>\n  <Origin>{X=14, Y=90}</Origin>\n</Settings>");
            var settings = new Settings();
            settings.Open(path);

            Assert.Equal("n", settings.Name);
            Assert.Equal(2, settings.Count);
            Assert.Equal(new[] { "a", "b" }, settings.Items);
            Assert.Equal(5, settings.Limits["x"]);
            Assert.Equal("c", settings.Child.Label);
            Assert.Equal(new Point(14, 90), settings.Origin);

            // An option missing from the file is reset to a new instance of its value type.
            var spaced = new Spaced();
            spaced.Open(this.Write("spaced.xml", "<Spaced/>"));
            Assert.Equal(4, spaced.Spacing.Width);

            var error = Assert.Throws<ToolsException>(() => new Settings().Open(this.Write("bad.xml", "<Settings>\n  <Count>2</Count>\n  <Bogus/>\n</Settings>")));
            Assert.Equal("Element <Bogus> does not match any options in type Settings.", error.Message);
            // SourceUri holds just the file name, not the full temp path that was opened.
            Assert.Equal("bad.xml", error.SourceUri);
            Assert.Equal(3, error.LineNumber);
            Assert.Equal(4, error.LinePosition);
        }

        [Theory]
        [InlineData("<Settings><Count>1</Count>\n<Count>2</Count></Settings>", "Element <Count> cannot appear more than once.")]
        [InlineData("<Settings\n Other='1'/>", "Attribute 'Other' does not match any options in type Settings.")]
        [InlineData("<Settings>\n<Limits><Entry Key='x'>5</Entry></Limits></Settings>", "All sub-elements of arrays should be named Item. In element <Limits>.")]
        [InlineData("<Settings>\n<Limits><Item>5</Item></Limits></Settings>", "Key attribute expected in dictionary XML: <Item>5</Item>.")]
        [InlineData("<Settings>\n<Origin>14,90</Origin></Settings>", "Invalid format for System.Drawing.Point in element <Origin>:14,90.")]
        [InlineData("<Settings>\n<Handler/></Settings>", "Xml element <Handler> for interface object should have a 'Type' attribute.")]
        [InlineData("<Settings>\n<Handler Type='No.Such.Type'/></Settings>", "Could not load type No.Such.Type referenced by xml element Handler.")]
        [InlineData("<Settings>\n<Handler Type='Microsoft.Speech.Tools.Tests.Inner, Microsoft.Speech.Tools.Common.Tests'/></Settings>", "does not implement interface IPlugin.")]
        public void LoaderErrorsPointAtTheOffendingNode(string xml, string message)
        {
            var error = Assert.Throws<ToolsException>(() => new Settings().Open(this.Write("e.xml", xml)));
            Assert.Contains(message, error.Message);
            Assert.Equal(2, error.LineNumber);
        }

        [Fact]
        public void ValuesAreConvertedAndValidated()
        {
            var error = Assert.Throws<ToolsException>(() => new Settings().Open(this.Write("v.xml", "<Settings><Level>11</Level></Settings>")));
            // A validation failure appends the validator's prompt message to the standard "is
            // invalid." sentence.
            Assert.Equal("The value '11' for parameter 'Level' is invalid. Please specify a value that is between 1 and 10.", error.Message);

            error = Assert.Throws<ToolsException>(() => new Settings().Open(this.Write("c.xml", "<Settings><Count>many</Count></Settings>")));
            Assert.StartsWith("The value 'many' for parameter 'Count' is invalid. ", error.Message);
            // A conversion failure ends with " : " and the inner exception's message, and keeps
            // that FormatException as InnerException.
            Assert.EndsWith(" : " + error.InnerException.Message, error.Message);
            Assert.IsType<FormatException>(error.InnerException);
        }

        [Fact]
        public void TheRootNameIsFixedByTheFirstLoad()
        {
            var settings = new Settings();
            settings.Open(this.Write("a.xml", "<Settings/>"));
            // The first Open accepted Settings as the root name, so a later Open with a different
            // root fails on this instance.
            var error = Assert.Throws<ToolsException>(() => settings.Open(this.Write("b.xml", "<Other/>")));
            Assert.Equal("The root element should be named Settings. In element <Other>.", error.Message);
        }

        [Fact]
        public void OpenFromAReaderAppliesTheParseOptions()
        {
            using (XmlReader reader = XmlReader.Create(new StringReader("<Text lang='en'>hello <b>world</b></Text>")))
            {
                // The reader has to be moved onto the root element before Open is given it.
                reader.MoveToContent();
                var text = new TextOnly();
                // UseLowerCaseAttributes lets the attribute "lang" fill the member Lang. The path
                // serves as the source name.
                text.Open(reader, Path.Combine(this.folder, "t.xml"), XmlParseOptions.UseLowerCaseAttributes);

                Assert.Equal("en", text.Lang);
                Assert.Equal("hello world", text.Text);
            }
        }

        [Theory]
        [InlineData(typeof(ContentAndElement), "Type contains a mix of XmlFormType.Content and XmlFormType.Element")]
        [InlineData(typeof(RawString), "Internal error: XmlFormType.RawElement must be used with members of type XElement")]
        public void OptionFormsThatCannotBeMappedAreRefused(Type type, string message)
        {
            // The bad option forms are only detected when Open runs, not when the object is
            // created.
            var configuration = (ConfigurationFile)Activator.CreateInstance(type);
            var error = Assert.Throws<ToolsException>(() => configuration.Open(this.Write("f.xml", "<Root/>")));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void SaveAsWritesWhatOpenReadsBack()
        {
            var settings = new Settings
            {
                Name = "n",
                Count = 7,
                Items = new List<string> { "a", "b" },
                Limits = new Dictionary<string, int> { { "x", 1 }, { "y", 2 } },
                Child = new Inner { Label = "c" },
                Origin = new Point(3, 4),
                Handler = new Plugin(),
                Raw = XElement.Parse("<Raw><any depth='1'/></Raw>"),
                Part = new CustomPart { Value = "custom" },
                Level = 5,
                Stamp = new DateTime(2026, 12, 25, 14, 30, 0, DateTimeKind.Utc),
            };
            // Save needs a file name from an earlier Open or SaveAs, and this object has had
            // neither.
            Assert.Equal("File name unknown. Open() or SaveAs() must be called before Save()", Assert.Throws<ToolsException>(() => settings.Save()).Message);

            string path = Path.Combine(this.folder, "saved.xml");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Saving under de-DE, whose number and date formats differ from the invariant ones,
            // shows through the round trip below that saved values read back correctly after the
            // culture is restored.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                settings.SaveAs(path);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The saved root is named Configuration, not Settings, with xml:space="preserve". A
            // new instance still opens it because its first load fixes the root name.
            Assert.StartsWith("<Configuration xml:space=\"preserve\" Name=\"n\">", XDocument.Load(path).Root.ToString());

            var loaded = new Settings();
            loaded.Open(path);
            Assert.Equal("n", loaded.Name);
            Assert.Equal(7, loaded.Count);
            Assert.Equal(new[] { "a", "b" }, loaded.Items);
            Assert.Equal(settings.Limits, loaded.Limits);
            Assert.Equal("c", loaded.Child.Label);
            Assert.Equal(new Point(3, 4), loaded.Origin);
            Assert.IsType<Plugin>(loaded.Handler);
            Assert.Equal("<Raw><any depth=\"1\" /></Raw>", loaded.Raw.ToString(SaveOptions.DisableFormatting));
            Assert.Equal("custom", loaded.Part.Value);
            Assert.Equal(5, loaded.Level);
            // The DateTime is compared after ToUniversalTime, so it only has to stand for the same
            // instant after loading.
            Assert.Equal(settings.Stamp, loaded.Stamp.ToUniversalTime());

            loaded.Count = 8;
            // After Open, Save writes back to the opened path without needing a name.
            loaded.Save();
            var again = new Settings();
            again.Open(path);
            Assert.Equal(8, again.Count);
            Assert.Equal(settings.Stamp, again.Stamp.ToUniversalTime());

            settings.Raw = XElement.Parse("<Other/>");
            // Raw now holds an element named Other, which does not match the option name, so
            // SaveAs refuses it.
            Assert.Contains("element name 'Other' is different from option name 'Raw'", Assert.Throws<ToolsException>(() => settings.SaveAs(path)).Message);
        }

        [Fact]
        public void CustomConfigurationReadsAndPersistsItsOwnElement()
        {
            using (XmlReader reader = XmlReader.Create(new StringReader("<Part value='v'><anything/></Part>")))
            {
                reader.MoveToContent();
                var part = new CustomPart();
                // Opening directly from a reader runs Initialize on the root element.
                part.Open(reader, "p.xml", XmlParseOptions.None);

                Assert.Equal("v", part.Value);
                // Persist writes only the value attribute, so the <anything/> child is dropped.
                Assert.Equal("<Part value=\"v\" />", part.Persist().ToString());
            }
        }

        [Fact]
        public void DynamicConfigurationCreatesEachElementThroughItsFactory()
        {
            var pipeline = new Pipeline();
            // Each Steps element becomes one list entry of the type chosen by its kind, in
            // document order.
            pipeline.Open(this.Write("p.xml", "<Pipeline Name='p'><Steps kind='COPY'><Target>t1</Target></Steps><Steps kind='copy'><Target>t2</Target></Steps></Pipeline>"));

            Assert.Equal("p", pipeline.Name);
            Assert.Equal(new[] { "t1", "t2" }, new[] { ((Step)pipeline.Steps[0]).Target, ((Step)pipeline.Steps[1]).Target });
            // The kind text keeps its original case even though the lookup ignored case.
            Assert.Equal("COPY", ((Step)pipeline.Steps[0]).kind);

            string saved = Path.Combine(this.folder, "saved.xml");
            pipeline.SaveAs(saved);
            var loaded = new Pipeline();
            loaded.Open(saved);
            Assert.Equal("t2", ((Step)loaded.Steps[1]).Target);
        }

        [Theory]
        [InlineData("<Steps/>", "Xml element Steps for interface object should have a non-empty 'kind' attribute")]
        [InlineData("<Steps kind='move'/>", "Error in xml element Steps: \"move\" is not a valid value for attribute \"kind\".")]
        [InlineData("<Steps kind='none'/>", "Error instantiating object with kind = none referenced by xml element Steps.")]
        public void DynamicConfigurationErrorsPointAtTheElement(string step, string message)
        {
            var error = Assert.Throws<ToolsException>(() => new Pipeline().Open(this.Write("d.xml", "<Pipeline>\n " + step + "</Pipeline>")));
            Assert.Equal(message, error.Message);
            Assert.Equal(2, error.LineNumber);
            Assert.Equal("d.xml", error.SourceUri);
        }

        /// <summary>
        /// Writes the XML under the test's folder and returns the full path, so Open reads from
        /// disk.
        /// </summary>
        private string Write(string name, string xml)
        {
            string path = Path.Combine(this.folder, name);
            File.WriteAllText(path, xml);
            return path;
        }
    }
}
