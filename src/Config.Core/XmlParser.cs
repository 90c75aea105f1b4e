/*
 * Expands config instructions written as XML comments whose text begins with #config#. Parse finds
 * the first such comment in the whole document. GetInstruction turns that comment into a set,
 * insert or delete instruction, writing its name="value" pairs through reflection into properties
 * marked with InstructionParamAttribute. The instruction's Run then edits the document and removes
 * or replaces the comment, and the scan restarts from the top. Values may embed $(key) references
 * to Props, which the constructor fills with builtin.* machine details and env.* environment
 * variables.
 */
using Config.Core.Instructions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Config.Core
{
    /// <summary>
    /// Repeatedly finds and runs the config instructions held in comments of an XDocument
    /// </summary>
    public class XmlParser
    {
        #region Constants

        /// <summary>
        /// Parse throws once its counter reaches this value, so at most 999 instructions run on one
        /// document.
        /// </summary>
        private const int MAX_LOOP_COUNT = 1000; //prevents infinite loops.

        #endregion Constants

        #region Properties

        /// <summary>
        /// Setting Props replaces the whole lookup table, including the builtin and env entries
        /// added by the constructor.
        /// </summary>
        public IDictionary<string, string> Props
        {
            get { return _props; }
            set { _props = value; }
        }

        private string _baseDirectory;

        public string BaseDirectory
        {
            get { return _baseDirectory; }
            set { _baseDirectory = value; }
        }

        #endregion Properties

        #region Fields

        private IDictionary<string, string> _props = new Dictionary<string, string>();

        #endregion Fields

        #region Constructors

        public XmlParser()
        {
            //builtin.AppDirectory
            _props.Add("builtin.AppDirectory", AppDomain.CurrentDomain.BaseDirectory);
            _props.Add("builtin.CurrentDirectory", Environment.CurrentDirectory);
            _props.Add("builtin.MachineName", Environment.MachineName);
            _props.Add("builtin.OSVersion", Environment.OSVersion.VersionString);
            _props.Add("builtin.SystemDirectory", Environment.SystemDirectory);
            _props.Add("builtin.UserDomainName", Environment.UserDomainName);
            _props.Add("builtin.UserName", Environment.UserName);

            System.Collections.IDictionary variables = Environment.GetEnvironmentVariables();

            // Each variable becomes env.NAME; for example, a PATH variable is referenced as
            // $(env.PATH) in an instruction value.
            foreach (String name in variables.Keys)
                _props.Add("env." + name, variables[name].ToString());

        }

        #endregion Constructors

        #region Methods

        public void Parse(XDocument doc)
        {
            for (int i = 1; i <= MAX_LOOP_COUNT; ++i)
            {
                // With i running from 1 to 1000, the 1000th pass throws before searching, so this
                // fires only when 999 runs have not used up the comments.
                if (i >= MAX_LOOP_COUNT) { throw new Exception("Infinite loop detected!"); }

                //Get the first Config instruction
                XComment comment = doc.DescendantNodes()
                                    .Where(node => node.NodeType == XmlNodeType.Comment && ((XComment)node).Value.Trim().ToLower().StartsWith("#config#"))
                                    .Select(node => (XComment)node)
                                    .FirstOrDefault();

                //No more config instructions!
                if (comment == null) return;

                //convert XComment to Instruction
                IInstruction instruction = GetInstruction(comment);

                // Run must take the comment out of the document; otherwise the same comment is
                // found first again on the next pass.
                instruction.Run(doc);
            }
        }

        public IInstruction GetInstruction(XComment comment)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string instructionName = Parse(comment, dict); //extract the content from the comment, and return the Instruction name

            //get the type of this Instruction, based on Instruction Name
            IInstruction instance;

            switch (instructionName)
            {
                case "set": instance = new SetInstruction(); break;
                case "insert": instance = new InsertInstruction(); break;
                case "delete": instance = new DeleteInstruction(); break;
                default: throw new InvalidOperationException("Unrecognised instruction type!");
            }

            //assign properties of the Instruction, by using dictionary created by Parse().
            System.Reflection.PropertyInfo[] properties = instance.GetType().GetProperties();

            foreach (System.Reflection.PropertyInfo property in properties)
            {
                // Only properties carrying InstructionParamAttribute are filled here; XComment has
                // none and is assigned after the loop.
                object[] attributes = property.GetCustomAttributes(typeof(InstructionParamAttribute), false);

                if (attributes.Length > 0)
                {
                    InstructionParamAttribute attrib = (InstructionParamAttribute)attributes[0];

                    if (!attrib.IsOptional && !dict.ContainsKey(attrib.Name))
                        throw new ArgumentException(string.Format("Missing parameter: {0}", attrib.Name));

                    // Keys must match attrib.Name exactly, since this dictionary compares
                    // case-sensitively; absent optional parameters keep their default null.
                    if (dict.ContainsKey(attrib.Name))
                        property.SetValue(instance, dict[attrib.Name], null);
                }
            }

            instance.XComment = comment;

            return instance;
        }

        /// <summary>
        /// Converts the XComment into instruction-name and Dictionary
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="dict"></param>
        /// <returns>The instruction-name</returns>
        private string Parse(XComment comment, IDictionary<string, string> dict)
        {
            // Every #Config# marker is removed regardless of case, so a comment "#config# set
            // xpath="/a/b" value="x"" leaves the text set xpath="/a/b" value="x".
            string xml = System.Text.RegularExpressions.Regex.Replace(comment.Value, "#Config#", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
            // The name is the lowercased text before the first space or newline; in the example
            // above, that gives set.
            string instructionName = xml.Substring(0, System.Text.RegularExpressions.Regex.Replace(xml, "\n", " ").IndexOf(" ")).ToLower();

            xml = xml.Substring(instructionName.Length, xml.Length - instructionName.Length);

            // Each match takes a name up to the next =" and a value up to the following quote, so
            // a value cannot contain a double quote; the whitespace captured before each name is
            // trimmed below.
            string pattern = string.Format(@"(?<name>.*?)={0}(?<val>.*?){0}", System.Text.RegularExpressions.Regex.Escape(@"""")); // generates this regex: (?<name>.*?)="(?<val>.*?)"

            System.Text.RegularExpressions.MatchCollection coll = System.Text.RegularExpressions.Regex.Matches(xml, pattern);

            foreach (System.Text.RegularExpressions.Match m in coll)
            {
                string name = m.Groups["name"].Value.Trim();
                // Each $(key) in the value is replaced with Props[key], with keys matched
                // regardless of case; for example, $(builtin.MachineName) becomes the machine
                // name.
                string value = m.Groups["val"].Value;

                //Property Injection
                foreach (string key in Props.Keys)
                    value = System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape("$(" + key + ")"), Props[key], System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // A parameter name repeated within one comment makes Add throw.
                dict.Add(name, value);
            }

            return instructionName;
        }

        #endregion Methods
    }
}
