/*
 * Holds a list of values for a query filter, optionally negated by Exclude, and turns it into
 * display text. ValueSet and FilterValue both depend on ValueList having entries. The ShowExclude,
 * ShowParse and ParseSerial settings are only stored and copied here.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class ValueListQueryObject : QueryObject
    {
        public override bool ValueSet
        {
            get
            {
                // Reads ValueList without a null check, unlike FilterValue, so a null list
                // assigned through the property or constructor makes this throw.
                if (this.ValueList.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Starts empty; the list constructor stores the passed collection itself, so later changes
        /// to that collection show up here.
        /// </summary>
        public ObservableCollection<object> ValueList { get; set; } = new ObservableCollection<object>();
        /// <summary>
        /// ShowExclude defaults to true, while the other flags start false and the parse positions
        /// start at 0.
        /// </summary>
        public bool ShowExclude { get; set; } = true;
        public bool ShowParse { get; set; }
        public bool ParseSerial { get; set; }
        public int ParseSerialStart { get; set; }
        public int ParseSerialLength { get; set; }
        public bool Exclude { get; set; }
        public ValueListQueryObject() : base()
        {

        }

        public ValueListQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
        }

        public ValueListQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        ObservableCollection<object> valueList) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.ValueList = valueList;
        }
        public override string FilterValue
        {
            get
            {
                if (this.ValueList != null && this.ValueList.Count > 0)
                {
                    // Values are joined with commas and no spaces using each value's ToString, and
                    // Exclude adds a "<> " prefix: values 3 and 7 give "3,7", or "<> 3,7" when
                    // excluded. A null or empty list gives an empty string.
                    string result = string.Join(",", this.ValueList.Select(i => i.ToString()));
                    if (this.Exclude)
                    {
                        result = "<> " + result;
                    }
                    return result;
                }
                else
                {
                    return "";
                }
            }
        }
        public override QueryObject MakeCopy()
        {
            // ValueList is copied into a new collection so the copy's list can be edited on its
            // own; the values in it are the same objects.
            ValueListQueryObject newObject = new ValueListQueryObject(this.Target, this.MainKey, this.SubKey, 
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                ValueList = new ObservableCollection<object>(this.ValueList),
                Exclude = this.Exclude,
                ShowExclude = this.ShowExclude,
                ShowParse = this.ShowParse,
                ParseSerial = this.ParseSerial,
                ParseSerialLength = this.ParseSerialLength,
                ParseSerialStart = this.ParseSerialStart
            };
            this.CopyBaseProperties(newObject);
            return newObject;
        }
    }
}
