/*
 * A name and an untyped value, held in the ExtendedProperties list of a DatabaseColumn.
 */
namespace Quavoria.UP.Base.Database.Models {
    public class ExtendedProperty {
        public string Name { get; set; }
        public object Value { get; set; }

        public ExtendedProperty() {

        }

        public ExtendedProperty(string name, object value) {
            Name = name;
            Value = value;
        }
    }
}
