using System.Xml.Linq;

namespace Quavoria.Project
{
    public class StringParam
    {
        /// <summary>
        /// Class required de default constructor to be elegible to be serialized as a json string proper
        /// </summary>
        public StringParam()
        {
        }

        /// <summary>
        /// A wrapper class around a string used for passing text values arround by reference (rather than passing by value).
        /// </summary>
        public StringParam(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        #region Serialization
        /// <summary>
        /// Writes Text as the element's content and adds a ClassName attribute. Deserialize reads
        /// only the content.
        /// </summary>
        public void Serialize(XElement xe)
        {
            // Put in the type information for easier deserialization
            xe.Add(new XAttribute("ClassName", "StringParam"));

            // Serialize all members here
            xe.Value = Text ?? string.Empty;
        }

        public void Deserialize(XElement xe)
        {
            // Restore the state from the the XML element

            // Deserialize all member here
            Text = xe.Value;
        }
        #endregion
    }
}
