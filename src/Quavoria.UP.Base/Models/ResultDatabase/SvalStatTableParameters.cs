using System;
using System.Reflection;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
/// <summary>
/// Settings for the statistics table.
/// </summary>
public class SvalStatTableParameters
{
    public string Category { get; set; }

    //current production mode time

    public bool UseProductionTime { get; set; }


    public SvalStatTableParameters()
    {
        this.Category = "Test";

        //currently switched to OFF, use line Time, until the idea of production progression prognosis is in place
        this.UseProductionTime = false;

    }

    /// <summary>
    /// Copies every public property by reflection; any exception is swallowed and leaves the copy
    /// partly filled.
    /// </summary>
    public SvalStatTableParameters Copy()
    {
        SvalStatTableParameters retVal = new SvalStatTableParameters();
        try
        {
            PropertyInfo[] properties = this.GetType().GetProperties();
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
