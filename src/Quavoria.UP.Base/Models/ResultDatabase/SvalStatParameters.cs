/*
 * Holds the display settings for a time-series chart. These cover the axis type, which curves and
 * limits to draw, the axis ranges, the average-line options, serial filtering and curve colours.
 * Setting AxisType also rewrites the Category and XInterval strings. TsCurveColors assembles a
 * colour list on each read from either the ten additional colours or the six per-curve colours,
 * depending on MultipleCurves. Copy duplicates the settings onto a new instance by reflection,
 * skipping the computed TsCurveColors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
public class SvalStatParameters
{
    private TimeSeriesAxisType axisType;

    public string Category { get; set; }

    public string XInterval { get; set; }

    /// <summary>
    /// Read-only and skipped by XML serialization and by Copy; a new array is built on every read,
    /// so changing it has no effect on the stored colours.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore()]
    public string[] TsCurveColors
    {
        get
        {
            string[] colors;
            // With multiple curves the first ten AdditionalCurveColors entries are used; if that
            // property holds fewer than ten, this getter throws IndexOutOfRangeException.
            // Otherwise the Code of each of the six CustomColor properties is taken in the order
            // value, limit, extra limit, fast, slow, diff.
            if (MultipleCurves)
            {
                colors = new string[10];
    
                colors[0] = this.AdditionalCurveColors[0];
                colors[1] = this.AdditionalCurveColors[1];
                colors[2] = this.AdditionalCurveColors[2];
                colors[3] = this.AdditionalCurveColors[3];
                colors[4] = this.AdditionalCurveColors[4];
                colors[5] = this.AdditionalCurveColors[5];
                colors[6] = this.AdditionalCurveColors[6];
                colors[7] = this.AdditionalCurveColors[7];
                colors[8] = this.AdditionalCurveColors[8];
                colors[9] = this.AdditionalCurveColors[9];
            }
            else
            {
                colors = new string[6];

                colors[0] = this.ValueColor.Code;
                colors[1] = this.LimitColor.Code;
                colors[2] = this.ExtraLimitColor.Code;
                colors[3] = this.FastAverageColor.Code;
                colors[4] = this.SlowAverageColor.Code;
                colors[5] = this.DiffAverageColor.Code;
            }
            return colors;
        }
    }

    public TimeSeriesAxisType AxisType
    {
        get{ return  axisType; }
        // Setting the axis type overwrites Category and XInterval, e.g. ProdTime gives Category
        // "Index" with XInterval "Serial". An enum value outside the four cases leaves both
        // strings unchanged.
        set
        {
            axisType = value;
            switch (axisType)
            {
                case TimeSeriesAxisType.ProdTime:
                    this.Category = "Index";
                    this.XInterval = "Serial";
                    break;
                case TimeSeriesAxisType.Index:
                    Category = "Index";
                    XInterval = "Index";
                    break;
                case TimeSeriesAxisType.Time: 
                    Category = "Time";
                    XInterval = "Time";
                    break;
                case TimeSeriesAxisType.IndexTime:
                    Category = "Time";
                    XInterval = "IndexTime";
                    break;
            }
        }
    }
    public bool MultipleCurves { get; set; }

    public bool ShowValue { get; set; }

    public bool ShowLimit { get; set; }
	
	public bool ShowExtraLimit { get; set; }

	public float ExtraLimit{get; set; }
    public CustomColor ValueColor { get; set; }

    public CustomColor LimitColor { get; set; }

    public CustomColor ExtraLimitColor { get; set; }


    public string[] AdditionalCurveColors { get; set; }

    public bool YAutoScale { get; set; }

    public float YMin { get; set; }

    public float YMax { get; set; }

    public bool XAutoScale { get; set; }

    public float XMin { get; set; }

    public float XMax { get; set; }

    public bool ShowFastAverage { get; set; }

    public float FastAvgTimeConstant { get; set; }

    public CustomColor FastAverageColor { get; set; }

    public bool ShowSlowAverage { get; set; }

    public float SlowAvgTimeConstant { get; set; }

    public CustomColor SlowAverageColor { get; set; }

    public bool ShowDiffAverage { get; set; }

    public float DiffAvgValue { get; set; }

    public CustomColor DiffAverageColor { get; set; }

    public bool UseSerial { get; set; }   //serial filtering

    public string Serial { get; set; }

    public SvalStatParameters()
    {
        // Exactly ten entries, the number TsCurveColors reads when MultipleCurves is set.
        this.AdditionalCurveColors = new string[] {
            "#FF2F4F4F", "#FF008B8B", "#FF8B008B", "#FF006400", "#FFFF8C00", "#FF9400D3", "#FFFF1493", "#FFA9A9A9", "#FFBDB76B", "#FF483D8B"
        };
        // Assigned through the setter, so Category and XInterval both start as "Index".
        this.AxisType = TimeSeriesAxisType.Index;

        //Curves
        this.ShowValue = true;
        this.ShowLimit = true;
		this.ShowExtraLimit = false;

        this.UseSerial = false;

        //Y and X axis
        this.YAutoScale = true;
        this.YMin = 0;
        this.YMax = 0;
        this.XAutoScale = true;
        this.XMin = 0;
        this.XMax = 0;

        //Colors
        this.ValueColor = new CustomColor("Blue", "#FF0000FF");
        this.LimitColor = new CustomColor("Red", "#FFFF0000");
        this.ExtraLimitColor = new CustomColor("Orange", "#FFFFA500");
        this.FastAverageColor = new CustomColor("Gold", "#FFFFD700");
        this.SlowAverageColor = new CustomColor("Green", "#FF008000");
        this.DiffAverageColor = new CustomColor("DeepPink", "#FFFF1493");

        //Average Lines
        this.ShowFastAverage = false;
        this.FastAvgTimeConstant = 10;

        this.ShowSlowAverage = false;
        this.SlowAvgTimeConstant = 50;

        this.ShowDiffAverage = false;
        this.DiffAvgValue = 1;
    }

    /// <summary>
    /// Copies each public property except TsCurveColors through Convert.ChangeType. Because
    /// AxisType has a side-effecting setter, the copied Category and XInterval depend on whether
    /// reflection visits AxisType before or after them.
    /// </summary>
    public SvalStatParameters Copy()
    {
        SvalStatParameters retVal = new SvalStatParameters();
        try
        {
            PropertyInfo[] properties = this.GetType().GetProperties();
            List<string> excludedProperties = new List<string>
            {
                {"TsCurveColors"}
            };

            foreach (var propertyInfo in properties.Where(i => !excludedProperties.Contains(i.Name)))
            {
                PropertyInfo retValProp = retVal.GetType().GetProperty(propertyInfo.Name);
                object value = retValProp.GetValue(this);

                retValProp.SetValue(retVal, Convert.ChangeType(value, retValProp.PropertyType), null);
            }
        }
        catch (Exception ex)
        {

        }
        // Exceptions are swallowed, so a partly copied instance can be returned with constructor
        // defaults in the remaining properties.
        return retVal;
    }
}
}
