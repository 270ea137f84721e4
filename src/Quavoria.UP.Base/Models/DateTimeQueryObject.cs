/*
 * Holds a time-window filter (From and Until) plus a time base, a count N and an optional shift
 * offset, on top of the shared query object fields. The definition constructor defaults the window
 * to the current local day, while the explicit constructor takes the bounds as given. FilterValue
 * renders the window as localized text, and MakeCopy duplicates every date-related value along
 * with the base settings.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class DateTimeQueryObject : QueryObject
    {
        public DateTime From { get; set; }
        public DateTime Until { get; set; }
        public DateTimeQueryEnum TimeBase { get; set; }
        public int N { get; set; }
        public bool UseShiftOffset { get; set; }
        public int ShiftOffset { get; set; }
        public DateTimeQueryObject() : base()
        {
        }

        public DateTimeQueryObject(QueryObjectTarget target, string mainKey, string subKey, QueryObjectSource source, QuavoriaDbType queryTarget, List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            // The default window covers today in local time, with From at 00:00:00 and Until at
            // 23:59:59. The upper bound is therefore the last whole second before midnight.
            TimeBase = DateTimeQueryEnum.Today;
            DateTime today = DateTime.Today;
            From = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, DateTimeKind.Local);
            Until = new DateTime(today.Year, today.Month, today.Day, 23, 59, 59, DateTimeKind.Local);
        }
        public DateTimeQueryObject(QueryObjectTarget target, string mainKey, string subKey, QueryObjectSource source, QuavoriaDbType queryTarget, List<KeyValueObject> childClassProperties, DateTime from, DateTime until) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            // TimeBase is not assigned here, so it keeps the enum's default value.
            From = from;
            Until = until;
        }
        public override string FilterValue
        {
            get
            {
                // The text starts with a space, and DateTime.ToString() formats both bounds in the
                // current culture.
                string dateFilterVal = " " + Util.GetLocalizedString("QueryObject_Time_From") + " " + From.ToString() + " " + Util.GetLocalizedString("QueryObject_Time_Until") + " " + Until.ToString();
                return dateFilterVal;
            }
        }
        /// <summary>
        /// UseShiftOffset and ShiftOffset are copied along with the other date properties.
        /// </summary>
        public override QueryObject MakeCopy()
        {
            // The constructor first sets a today window and TimeBase Today. The initializer then
            // overwrites them with this object's values.
            var retQo = new DateTimeQueryObject(Target, MainKey, SubKey, Source, QueryTarget, ChildClassProperties) { From = this.From, Until = this.Until, TimeBase = this.TimeBase, N = this.N, UseShiftOffset = this.UseShiftOffset, ShiftOffset = this.ShiftOffset };
            CopyBaseProperties(retQo);
            return retQo;
        }
    }
}
