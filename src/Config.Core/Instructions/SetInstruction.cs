/*
 * Sets the text of the first element matched by XPath to Value and removes the instruction's
 * comment.
 */
using System.Xml.Linq;
using System.Xml.XPath;

namespace Config.Core.Instructions
{
    public class SetInstruction : IInstruction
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

        private string _value;

        [InstructionParam(Name = "value", IsOptional = false)]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion Properties

        #region Methods

        public void Run(XDocument xDoc)
        {
            // XPathSelectElement returns only the first match; any later matches are left
            // untouched.
            XElement el = xDoc.XPathSelectElement(XPath);

            // Assigning Value replaces all of the element's child nodes with one text node. With
            // no match, the document is unchanged, but the comment is still removed so the parser
            // does not loop on it.
            if (el != null)
                el.Value = Value;

            XComment.Remove();
        }

        #endregion Methods
    }
}
