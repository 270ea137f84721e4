/*
 * Holds settings for a grouped chart, namely category label, grouping target, limit display, a
 * top-N count and the Y range, with defaults set in the constructor. Copy duplicates every public
 * property onto a new instance by reflection and ignores any exception.
 */
using System;
using System.Reflection;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
public class SvalStatStickParameters
{
    public string Category { get; set; }

    public QueryObjectTarget GroupBy { get; set; }

    public bool ShowLimit { get; set; }

    public int BoxTopN { get; set; }

    public bool YAutoScale { get; set; }

    public float YMin { get; set; }

    public float YMax { get; set; }

    public SvalStatStickParameters()
    {
        this.Category = "X";
        this.ShowLimit = true;

        this.BoxTopN = 10;
        this.YAutoScale = true;

        this.GroupBy = QueryObjectTarget.TestBench;
    }

    public SvalStatStickParameters Copy()
    {
        SvalStatStickParameters retVal = new SvalStatStickParameters();
        try
        {
            PropertyInfo[] properties = this.GetType().GetProperties();
            // No property is excluded; all of them have public setters, which SetValue needs.
            foreach(var propertyInfo in properties)
            {
                PropertyInfo retValProp = retVal.GetType().GetProperty(propertyInfo.Name);
                object value = retValProp.GetValue(this);

                retValProp.SetValue(retVal, Convert.ChangeType(value, retValProp.PropertyType), null);
            }
        }
        catch(Exception ex)
        {

        }
        return retVal;
    }
}
}
