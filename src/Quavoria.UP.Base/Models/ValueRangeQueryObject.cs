/*
 * Holds a from/to range for a query filter as two untyped bounds and turns it into display text.
 * ValueSet and FilterValue both treat null or empty bounds as unset. When a static enum value is
 * set, FilterValue shows that value's localized text in place of the range.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class ValueRangeQueryObject : QueryObject
    {
        /// <summary>
        /// The bounds are stored as object and checked only through ToString, so a value of any
        /// type with a non-empty string form counts as set.
        /// </summary>
        public object From { get; set; }
        public object To { get; set; }
        public override bool ValueSet
        {
            get
            {
                // Both bounds must be non-null and have non-empty text; a bound of 0 still counts
                // as set here, though FilterValue shows nothing for it.
                if(this.From== null || this.To == null || string.IsNullOrEmpty(From.ToString()) || string.IsNullOrEmpty(To.ToString()))
                {
                    return false;
                }
                return true;
            }
        }

        public ValueRangeQueryObject(): base()
        {

        }

        public ValueRangeQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
        }

        public ValueRangeQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        object from,
        object to) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.From = from;
            this.To = to;
        }
        public override string FilterValue
        {
            get
            {
                // This is the same enum lookup as in the boolean query object: member Y of enum
                // type X is looked up as Enum_X.Y, and a missing translation gives an empty
                // string.
                if(this.StaticSqlStringEnum != null)
                {
                    var enumType = this.StaticSqlStringEnum.GetType();
                    string enumResourceKey = "Enum_" + enumType.Name + "." + this.StaticSqlStringEnum?.ToString();
                    string locName = Util.GetLocalizedString(enumResourceKey);
                    if (!string.IsNullOrEmpty(locName))
                    {
                        return locName;
                    }
                    else
                    {
                        return "";
                    }
                }
                else if (From != null & To != null && !string.IsNullOrEmpty(From.ToString()) & !string.IsNullOrEmpty(To.ToString()) & From.ToString() != "0" & To.ToString() != "0")
                {
                    // From 5 and To 20 give "5 - 20"; if either bound's text is "0", as with From
                    // 0, the result is empty.
                    return From.ToString() + " - " + To.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public override QueryObject MakeCopy()
        {
            // From and To keep the same object references as the source, and IsVisible is assigned
            // explicitly alongside them.
            ValueRangeQueryObject newObject = new ValueRangeQueryObject(this.Target, this.MainKey, this.SubKey,
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                From = this.From,
                To = this.To,
                IsVisible = this.IsVisible
            };
            this.CopyBaseProperties(newObject);
            return newObject;
        }
    }
}
