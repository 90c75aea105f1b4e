/*
 * Replaces its comment with XML read from File. With no XPath, the whole file text is parsed as
 * one element. Otherwise the file is loaded as a document, and the elements XPath selects take the
 * comment's place. Inserted content may hold further config comments, which XmlParser.Parse finds
 * on its next pass.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;

namespace Config.Core.Instructions
{
    public class InsertInstruction : IInstruction
    {
        #region Properties

        private XComment _xComment;

        public XComment XComment
        {
            get { return _xComment; }
            set { _xComment = value; }
        }

        private string _file;

        [InstructionParam(Name = "file", IsOptional = true)]
        public string File
        {
            get { return _file; }
            set { _file = value; }
        }

        private string _xPath;

        [InstructionParam(Name = "xpath", IsOptional = true)]
        public string XPath
        {
            get { return _xPath; }
            set { _xPath = value; }
        }

        #endregion Properties

        #region Methods

        public void Run(XDocument xDoc)
        {

            if (string.IsNullOrEmpty(XPath))
            {
                using (StreamReader reader = new StreamReader(File))
                {
                    // PreserveWhitespace keeps the fragment's own layout; the text must hold
                    // exactly one root element for XElement.Parse to succeed.
                    XElement el = XElement.Parse(reader.ReadToEnd(), LoadOptions.PreserveWhitespace);

                    XComment.ReplaceWith(el);

                    reader.Close();
                }
            }
            else
            {
                XDocument xDoc2 = XDocument.Load(File);

                IEnumerable<XElement> els = xDoc2.XPathSelectElements(XPath);

                // If XPath selects nothing, the comment is simply removed with nothing put in its
                // place.
                XComment.ReplaceWith(els);
            }
        }

        #endregion Methods
    }
}
