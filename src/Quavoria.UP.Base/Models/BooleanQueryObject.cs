/*
 * Holds a yes/no filter choice as two flags and turns it into display text, a selected value and a
 * validity check for the query-building base class. IsTrue and IsFalse are set through the
 * constructor, SetSelectedValue or TransferValues, and the other members read them. When a static
 * enum value is set, FilterValue shows that value's localized text instead of the flags.
 */
using Quavoria.UP.Base;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Utility;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Models
{
    public class BooleanQueryObject : QueryObject
    {
        /// <summary>
        /// Neither flag set means no choice; if both are set, FilterValue and GetSelectedValue
        /// treat the value as true.
        /// </summary>
        public bool IsTrue { get; set; }
        public bool IsFalse { get; set; }
        /// <summary>
        /// True when at least one flag is set, the same test VerifySelection makes.
        /// </summary>
        public override bool ValueSet
        {
            get
            {
                if (this.IsTrue | this.IsFalse)
                {
                    return true;
                }
                return false;
            }
        }
        public BooleanQueryObject(): base()
        {

        }

        public BooleanQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
        }

        public BooleanQueryObject(QueryObjectTarget target, string mainKey, string subKey,
        QueryObjectSource source,
        QuavoriaDbType queryTarget,
        List<KeyValueObject> childClassProperties,
        bool isTrue,
        bool isFalse) : base(target, mainKey, subKey, source, queryTarget, childClassProperties)
        {
            this.IsTrue = isTrue;
            this.IsFalse = isFalse;
        }
        public override string FilterValue
        {
            get
            {
                // A static enum value takes precedence over the flags: its key is built from the
                // enum's type name and member, so member Y of an enum type X looks up Enum_X.Y,
                // and a missing translation gives an empty string rather than a fallback.
                if (this.StaticSqlStringEnum != null)
                {
                    var enumType = this.StaticSqlStringEnum.GetType();
                    string enumResourceKey = "Enum_" + enumType.Name + "." + this.StaticSqlStringEnum?.ToString();
                    string locName = Util.GetLocalizedString(enumResourceKey);
                    if(!string.IsNullOrEmpty(locName))
                    {
                        return locName;
                    }
                    else
                    {
                        return "";
                    }                    
                }
                else
                { 
                    // The flag text is looked up per target as QueryObject_<Target>_IsTrue or
                    // _IsFalse, falling back to Yes or No when the lookup comes back null or
                    // empty.
                    if (this.IsTrue)
                    {
                        string truename = Util.GetLocalizedString("QueryObject_" + this.Target.ToString() + "_IsTrue");
                        if(!string.IsNullOrEmpty(truename))
                        {
                            return truename;
                        }
                        else
                        {
                            return "Yes";
                        }
                        
                    }
                    else if (this.IsFalse)
                    {
                        string falsename = Util.GetLocalizedString("QueryObject_" + this.Target.ToString() + "_IsFalse");
                        if (!string.IsNullOrEmpty(falsename))
                        { 
                            return falsename;
                        }
                        else
                        {
                            return "No";
                        }

                    }
                    else
                    {
                        return "";
                    }
                }                
            }
        }

        public override QueryObject MakeCopy()
        {
            // The flags are set in the initializer, and CopyBaseProperties then receives the
            // finished copy.
            BooleanQueryObject newObject = new BooleanQueryObject(this.Target, this.MainKey, this.SubKey,
                this.Source, this.QueryTarget, this.ChildClassProperties)
            {
                IsTrue = this.IsTrue,
                IsFalse = this.IsFalse
            };
            this.CopyBaseProperties(newObject);
            return newObject;
        }

        public override void TransferValues(QueryObject qo)
        {
            // qo must be a BooleanQueryObject: otherwise the as cast yields null and reading q's
            // flags throws. Both flags are overwritten.
            BooleanQueryObject q = qo as BooleanQueryObject;
            this.IsTrue = q.IsTrue;
            this.IsFalse = q.IsFalse;
        }
        public override object GetSelectedValue()
        {
            // Returns boxed true or false, or null when neither flag is set; IsTrue is checked
            // first.
            if (this.IsTrue)
            {
                return this.IsTrue;
            }
            if (this.IsFalse)
            {
                return false;
            }
            return null;
        }
        public override void SetSelectedValue(object value)
        {
            // value must be a boxed bool or the cast throws. Only one flag is written, so the
            // other keeps whatever it held before.
            bool b = (bool)value;
            if(b == true)
            {
                this.IsTrue = true;
            }
            else
            {
                this.IsFalse = true;
            }            
        }

        public override bool VerifySelection()
        {
            if (!this.IsFalse & !this.IsTrue)
            {
                return false;
            }
            return true;
        }
    }
}
