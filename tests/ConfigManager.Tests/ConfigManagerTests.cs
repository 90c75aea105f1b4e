/*
 * Tests an XML configuration tool that applies set, delete and insert instructions written in
 * `#config#` comments, both directly through XmlParser and through the console entry point with
 * its /infile, /outfile, /basedir and /prop options. Each test writes its files into its own
 * temporary directory. Parse runs the parser on an in-memory document and returns compact XML. Run
 * calls Main with both console streams captured and returns what was printed along with the exit
 * code. Dispose puts back the working directory and removes the temporary files.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Config.Console;
using Config.Core;
using Xunit;

// Main writes to the process's console and changes its current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigManager.Tests
{
    public class ConfigManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh, empty directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Saved at construction so Dispose can restore it after a test whose Main call changed the
        /// directory.
        /// </summary>
        private readonly string _cwd = Environment.CurrentDirectory;

        public void Dispose()
        {
            Environment.CurrentDirectory = _cwd;
            // The delete is recursive because tests also create subdirectories such as inc.
            Directory.Delete(_dir, true);
        }

        private string Write(string name, string xml)
        {
            string path = Path.Combine(_dir, name);
            // Needed for names with a folder part such as "inc/part.xml"; for plain names it is
            // the temp directory itself, which already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, xml);
            return path;
        }

        private static string Parse(string xml)
        {
            // The parser changes the document in place, and the expected strings show the
            // instruction comments removed from the output.
            XDocument doc = XDocument.Parse(xml);
            new XmlParser().Parse(doc);
            // Output has no indentation, so expected strings are written on one line.
            return doc.ToString(SaveOptions.DisableFormatting);
        }

        private static (string Out, string Err, int Code) Run(params string[] args)
        {
            // The original writers are kept so the finally block can restore them even if Main
            // throws.
            TextWriter stdout = Console.Out, stderr = Console.Error;
            StringWriter o = new StringWriter(), e = new StringWriter();
            Console.SetOut(o);
            Console.SetError(e);
            int code;
            // The exit code is read after Main and then reset to 0, so a failing run does not
            // leave a stale code for the next test.
            try { ConsoleDriver.Main(args); }
            finally { Console.SetOut(stdout); Console.SetError(stderr); code = Environment.ExitCode; Environment.ExitCode = 0; }
            return (o.ToString(), e.ToString(), code);
        }

        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            var (output, error, _) = Run();
            Assert.Contains("/infile:FILE", output);
            Assert.Equal("", error);
        }

        [Fact]
        public void SetGivesTheFirstSelectedElementTheValue()
        {
            // Both a elements match, but only the first one receives the value.
            Assert.Equal("<r><a>new</a><a>2</a></r>",
                Parse("<r><a>1</a><a>2</a><!-- #config# set xpath=\"/r/a\" value=\"new\" --></r>"));
        }

        [Fact]
        public void DeleteRemovesEverySelectedElement()
        {
            Assert.Equal("<r><x /></r>",
                Parse("<r><item>1</item><item>2</item><item>3</item><x><item>4</item></x><!-- #config# delete xpath=\"//item\" --></r>"));
        }

        [Fact]
        public void InsertPutsInAFileOrWhatItsXPathSelects()
        {
            string part = Write("part.xml", "<part><v/><!-- #config# set xpath=\"//v\" value=\"in\" --></part>");
            string lib = Write("lib.xml", "<lib><i>a</i><i>b</i><o/></lib>");
            // Without an xpath the whole part root is inserted, with its own set already applied
            // (v becomes "in"). With xpath="/lib/i" only the two i elements are inserted and o is
            // left out.
            Assert.Equal("<r><part><v>in</v></part><i>a</i><i>b</i></r>",
                Parse($"<r><!-- #config# insert file=\"{part}\" --><!-- #config# insert file=\"{lib}\" xpath=\"/lib/i\" --></r>"));
        }

        [Fact]
        public void AFileThatInsertsItselfEndsInAnInfiniteLoop()
        {
            string self = Path.Combine(_dir, "self.xml");
            Write("self.xml", $"<s><!-- #config# insert file=\"{self}\" --></s>");
            // The file names itself, so the parser throws a plain Exception with this message.
            Exception ex = Assert.Throws<Exception>(() => new XmlParser().Parse(XDocument.Load(self)));
            Assert.Equal("Infinite loop detected!", ex.Message);
        }

        [Fact]
        public void BuiltinAndEnvPropertiesAreReplaced()
        {
            Environment.SetEnvironmentVariable("CONFIG_TEST_VAR", "fromenv");
            Assert.Equal($"<r><a>{Environment.MachineName}/fromenv</a></r>",
                Parse("<r><a /><!-- #config# set xpath=\"/r/a\" value=\"$(builtin.MachineName)/$(env.CONFIG_TEST_VAR)\" --></r>"));
        }

        [Fact]
        public void CmdlinePropertiesComeFromEachProp()
        {
            string inFile = Write("in.xml", "<r><a/><b/><!-- #config# set xpath=\"//a\" value=\"$(cmdline.host)\" --><!-- #config# set xpath=\"//b\" value=\"$(cmdline.port)\" --></r>");
            // Each /prop option names a property, and the argument after it is that property's
            // value.
            Run("/infile:" + inFile, "/prop:host", "srv1", "/prop:port", "80");
            Assert.Equal("<r><a>srv1</a><b>80</b></r>", XDocument.Load(inFile).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void OutFileIsWrittenAndTheInputLeftAlone()
        {
            string source = "<r><a /><!-- #config# set xpath=\"/r/a\" value=\"done\" --></r>";
            string inFile = Write("in.xml", source), outFile = Path.Combine(_dir, "out.xml");
            Run("/infile:" + inFile, "/outfile:" + outFile);
            // When /outfile is given, the input file keeps its original text.
            Assert.Equal(source, File.ReadAllText(inFile));
            Assert.Equal("<r><a>done</a></r>", XDocument.Load(outFile).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void FileNamesInInstructionsAreTakenFromBaseDir()
        {
            Write("inc/part.xml", "<part />");
            string inFile = Write("in.xml", "<r><!-- #config# insert file=\"part.xml\" --></r>");
            // The relative name part.xml is resolved against basedir, which is inc here, and not
            // against the location of in.xml.
            Run("/infile:" + inFile, "/basedir:" + Path.Combine(_dir, "inc"));
            Assert.Equal("<r><part /></r>", XDocument.Load(inFile).ToString(SaveOptions.DisableFormatting));
        }

        [Theory]
        [InlineData("Unrecognised command line option: /bogus", null, "/bogus:1")]
        [InlineData("No input file was specified.", null, "/outfile:x.xml")]
        [InlineData("Invalid command line properties format.", null, "/infile:{0}", "/prop:host")]
        [InlineData("Unrecognised instruction type!", "frob", "/infile:{0}")]
        [InlineData("Missing parameter: value", "set", "/infile:{0}")]
        public void MistakesPrintTheErrorAndTheUsage(string message, string instruction, params string[] args)
        {
            // A null instruction becomes empty text, so in those rows the expected error comes
            // from the command line.
            string inFile = Write("in.xml", $"<r><!-- #config# {instruction} xpath=\"/r\" --></r>");
            // The {0} placeholder becomes the input path; arguments without it pass through
            // unchanged.
            var (output, error, code) = Run(Array.ConvertAll(args, arg => string.Format(arg, inFile)));
            // Trim removes the line ending that follows the printed error.
            Assert.Equal("ConfigManager.Net error: " + message, error.Trim());
            Assert.Contains("/infile:FILE", output);
            Assert.Equal(1, code);
        }
    }
}
