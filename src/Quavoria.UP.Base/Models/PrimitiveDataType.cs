/*
 * Stores a key-value pair in three forms: the typed object (BaseObject), its string form (Value)
 * and the full type name (DataType). Only Key, Value and DataType go to XML, and RestoreBaseObject
 * rebuilds the typed object from them after loading. Setting BaseObject recomputes Value and
 * raises PropertyChanged, unless Ignore is true.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class PrimitiveDataType : INotifyPropertyChanged
    {
        [XmlIgnore]
        private object baseObject;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        [XmlAttribute("Key", DataType = "string")]
        public string Key { get; set; }

        [XmlAttribute("Value", DataType = "string")]
        public string Value { get; set; }

        [XmlAttribute("DataType", DataType = "string")]
        public string DataType { get; set; }

        [XmlIgnore]
        public object BaseObject
        {
            get => this.baseObject;
            set
            {
                // While Ignore is true, assignments are dropped: no value is stored and no event
                // is raised.
                if (this.Ignore) return;

                this.baseObject = value;
                // A DateTime is written as "dd.MM.yyyy HH:mm:ss" in the invariant culture, the
                // same pattern RestoreBaseObject parses. Other values use their own ToString.
                this.Value = value is DateTime dt ? dt.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : value.ToString();

                if (this.Ignore)
                    this.Ignore = false;

                OnPropertyChanged(new PropertyChangedEventArgs("BaseObject"));
            }
        }

        [XmlIgnore]
        public bool Ignore { get; set; }

        [XmlIgnore]
        public string Label
        {
            get
            {
                return "Label";
            }
        }

        /// <summary>
        /// Empty constructor to create new instance for serialization
        /// </summary>
        public PrimitiveDataType()
        {
        }

        public PrimitiveDataType(string _key, object _value)
        {
            this.Key = _key;
            // DataType holds the runtime type's full name, for example "System.Int32", which
            // RestoreBaseObject later resolves with Type.GetType.
            this.Value = _value.ToString();
            this.DataType = _value.GetType().FullName;

            this.BaseObject = _value;
        }

        public void RestoreBaseObject()
        {
            Type t = Type.GetType(this.DataType);
            object obj = null;
            // Only the listed type names are rebuilt. The Convert calls parse with the current
            // culture, so a number saved under one culture reads back reliably only under a
            // matching one.
            switch (t.Name)
            {
                case "DateTime": obj = DateTime.ParseExact(this.Value, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture); break;
                case "Double": obj = Convert.ToDouble(this.Value); break;
                case "Decimal": obj = Convert.ToDecimal(this.Value); break;
                case "Int64": obj = Convert.ToInt64(this.Value); break;
                case "Int32": obj = Convert.ToInt32(this.Value); break;
                case "Int16": obj = Convert.ToInt16(this.Value); break;
                case "Boolean": obj = Convert.ToBoolean(this.Value); break;
                case "String": obj = this.Value; break;
            }
            this.BaseObject = obj;
        }

        /// <summary>
        /// Returns true only when DataType is Boolean and BaseObject converts to true; every other
        /// type gives false.
        /// </summary>
        public bool GetValue()
        {
            Type t = Type.GetType(this.DataType);
            if (t.Name == "Boolean")
            {
                if (Convert.ToBoolean(this.BaseObject) == true)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public override bool Equals(object o)
        {
            // Also true when the wrapped object equals o, so an instance holding the int 5 equals
            // a plain 5.
            return ReferenceEquals(this, o) || (this.BaseObject != null && this.BaseObject.Equals(o));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged += eventHandler;
        }

        public void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged -= eventHandler;
        }
    }
}
