/*
 * Describes one command parameter by name, value, direction and an optional type held as an
 * object.
 */
using System.Data;

namespace Quavoria.UP.Base.Database.Models
{
    public class SqlParameterObject
    {
        public string Name { get; set; }
        public object Type { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set;  }

        public SqlParameterObject()
        {

        }
        /// <summary>
        /// Direction defaults to Input and Type stays null.
        /// </summary>
        public SqlParameterObject(string name, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            Name = name;
            Value = value;
            Direction = direction;
        }
        /// <summary>
        /// Same as the constructor above, but also sets Type.
        /// </summary>
        public SqlParameterObject(string name, object type, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            Name = name;
            Type = type;
            Value = value;
            Direction = direction;
        }

    }
}
