/*
 * An integer Id and a Name written as XML attributes; the empty constructor allows creation
 * without arguments, which XmlSerializer requires.
 */
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class IdNameItem
    {
        [XmlAttribute("Id", DataType = "int")]
        public int Id { get; set; }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        public IdNameItem()
        {

        }

        public IdNameItem(int _id, string _name)
        {
            Id = _id;
            Name = _name;
        }
    }
}
