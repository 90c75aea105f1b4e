using System.Xml.Linq;
namespace Config.Core
{
    /// <summary>
    /// An instruction taken from an XML comment, applied to an XDocument.
    /// </summary>
    public interface IInstruction
    {
        /// <summary>
        /// The XComment this instruction is taken from and refers to
        /// </summary>
        XComment XComment { get; set; }

        void Run(XDocument xDoc);
    }
}
