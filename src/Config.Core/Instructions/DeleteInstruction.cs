/*
 * Removes every element matched by the XPath parameter from the document, then removes the comment
 * that held the instruction.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;


namespace Config.Core.Instructions
{
    public class DeleteInstruction : IInstruction
    {
        #region Properties

        private XComment _xComment;

        public XComment XComment
        {
            get { return _xComment; }
            set { _xComment = value; }
        }

        private string _xPath;

        [InstructionParam(Name = "xpath", IsOptional = false)]
        public string XPath
        {
            get { return _xPath; }
            set { _xPath = value; }
        }

        #endregion Properties

        #region Methods

        public void Run(XDocument xDoc)
        {
            // The matches are copied into a list first, so removing elements does not disturb the
            // lazy XPath query while it is being enumerated.
            IEnumerable<XElement> els = new List<XElement>(xDoc.XPathSelectElements(XPath));

            foreach(XElement el in els)
                el.Remove();

            // Dropping the comment lets XmlParser.Parse move on; left in place, it would be found
            // and run again until the loop limit throws.
            XComment.Remove();
        }

        #endregion Methods
    }
}
