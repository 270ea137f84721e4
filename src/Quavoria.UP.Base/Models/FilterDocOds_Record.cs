/*
 * A sortable parameter name and value pair. Its ITranslateProperty member reads and writes
 * ParamName directly, so translating the record replaces its name. DeepClone returns a new record
 * through the copy constructor; the record holds only strings and an int, so the clone refers to
 * no mutable object.
 */
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Base.Models
{
    public class FilterDocOds_Record : ITranslateProperty
    {
        public string ParamName { get; set; }
        public string ParamValue { get; set; }
        public int SortId { get; set; }

        public FilterDocOds_Record(FilterDocOds_Record other)
        {
            this.ParamName = other.ParamName;
            this.ParamValue = other.ParamValue;
            this.SortId = other.SortId;
        }

        public FilterDocOds_Record(string paramName, string paramValue, int sortId)
        {
            this.ParamName = paramName;
            this.ParamValue = paramValue;
            this.SortId = sortId;
        }

        public string TranslateProperty
        {
            get { return ParamName; }
            set { ParamName = value; }
        }

        public object DeepClone()
        {
            return new FilterDocOds_Record(this);
        }
    }
}
