/*
 * A query object whose content is a fixed SQL string selected by an enum value, not a user-entered
 * filter; both constructors set GetStaticSqlString to mark this. It applies child properties the
 * same way as the base. It shows the enum's localized name as its filter text, and it copies
 * itself together with its parameters and base settings.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quavoria.UP.Base.Models
{
    public class StaticSqlQueryObject : QueryObject
    {
        public StaticSqlQueryObject() : base()
        {
            GetStaticSqlString = true;
        }
        public StaticSqlQueryObject(QueryObjectTarget target, string mainKey, string subKey, QueryObjectSource source, QuavoriaDbType queryTarget, List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            GetStaticSqlString = true;
        }
        /// <summary>
        /// Follows the same steps as the base method: dotted keys are skipped, Parameters is merged
        /// by key, and other properties are converted and set by reflection.
        /// </summary>
        public override void SetChildClassProperties()
        {
            if (ChildClassProperties != null)
            {
                foreach (var item in ChildClassProperties)
                {
                    if (!item.Key.Contains("."))
                    {
                        var p = this.GetType().GetProperty(item.Key);
                        if (p != null)
                        {
                            if (p.Name == "Parameters")
                            {
                                foreach (var propItem in item.ObjectValue as List<KeyValueObject>)
                                {
                                    if (!Parameters.Any(i => i.Key == propItem.Key))
                                    {
                                        Parameters.Add(propItem);
                                    }
                                }
                                continue;
                            }
                            p.SetValue(this, Convert.ChangeType(item.ObjectValue, p.PropertyType), null);
                        }
                    }
                }
            }
        }
        public override string FilterValue
        {
            get
            {
                if(StaticSqlStringEnum!=null)
                {
                    Type type = StaticSqlStringEnum.GetType();
                    // The resource key is 'Enum_', the enum type name, a dot and the value name,
                    // e.g. 'Enum_Kind.Daily' for the value Daily of an enum Kind. A missing
                    // translation yields an empty string, not the key.
                    var str = Util.GetLocalizedString("Enum_" + type.Name + "." + StaticSqlStringEnum.ToString());
                    if(!String.IsNullOrEmpty(str))
                    {
                        return str;
                    }
                    return "";
                }
                return "";
            }
        }

        public override QueryObject MakeCopy()
        {
            // Parameters is set here and then set again by CopyBaseProperties to the same
            // collection, so the copy shares it with this object.
            var retQo = new StaticSqlQueryObject(Target, MainKey, SubKey, Source, QueryTarget, ChildClassProperties) { Parameters = this.Parameters };
            CopyBaseProperties(retQo);
            return retQo;
        }
    }
}
