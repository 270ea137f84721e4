/*
 * Holds the display settings for a distribution chart. These cover the axis and model type, which
 * overlays to draw and in which colours, the outlier and trend flags, the bin count and the axis
 * ranges. The constructor sets the defaults. Copy builds a fresh instance and transfers each
 * public property except DistributionColors onto it by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
public class SvalStatDistParameters
{
    public const int DisValueColorPaletteIdx = 0;
    public const int DisCDFColorPaletteIdx = 1;
    public const int DisModelColorPaletteIdx = 2;

    /// <summary>
    /// The limit and extra-limit indices are both 3, so both refer to the same palette entry.
    /// </summary>
    public const int DisLimitColorPaletteIdx = 3;
    public const int DisExtraLimitColorPaletteIdx = 3;

    /// <summary>
    /// Skipped by XML serialization and by Copy, and not set by the constructor, so it stays null
    /// unless a caller assigns it.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore()]
    public string[] DistributionColors { get; set; }

    public TimeSeriesDistributionAxis DistributionAxisType { get; set; }

    public TimeSeriesDistributionModel DistributionModelType { get; set; }

    public bool ShowDistributionModel { get; set; }

    public CustomColor DistributionModelColor { get; set; }

    public bool ShowCDF { get; set; }

    public CustomColor CDFColor { get; set; }

    public bool ShowLimit { get; set; }

    public CustomColor LimitColor { get; set; }

    public bool RemoveTrend { get; set; }

    public bool RemoveOutliers { get; set; }

    public float Threshold { get; set; }

    public float OutliersUpperThreshold { get; set; }

    public float OutliersLowerThreshold { get; set; }

    public bool DistributionHidden { get; set; }

    public float DisCDFYMin { get; set; }

    public float DisCDFYMax { get; set; }

    public float DisYMin { get; set; }

    public float DisYMax { get; set; }

    public float DisXMin { get; set; }

    public float DisXMax { get; set; }

    public bool DisYAutoScale { get; set; }

    public bool DisXAutoScale { get; set; }

    public int DisNrBins { get; set; }

    public SvalStatDistParameters()
    {
        this.DistributionAxisType = TimeSeriesDistributionAxis.Linear;
        this.DistributionModelType = TimeSeriesDistributionModel.Gauss;

        this.ShowDistributionModel = true;
        this.ShowCDF = true;
        this.ShowLimit = true;
        
        this.RemoveTrend = false;
        this.RemoveOutliers = false;
        this.OutliersUpperThreshold = 0;
        this.OutliersLowerThreshold = 0;

        this.DistributionModelColor = new CustomColor("Yellow", "#FFFFFF00");
        this.CDFColor = new CustomColor("Orange", "#FFFFA500");
        this.LimitColor = new CustomColor("Red", "#FFFF0000");

        this.DistributionHidden = false;
        this.DisCDFYMax = 100;
        this.DisCDFYMin = 90;
        this.DisNrBins = 20;
        this.DisXAutoScale = true;
        this.DisXMax = 100;
        this.DisXMin = 20;
        this.DisYAutoScale = true;
        this.DisYMax = 100;
        this.DisYMin = 90;
    }

    /// <summary>
    /// Each included property is read from this instance, run through Convert.ChangeType to its
    /// declared type and set on the new object; properties come from GetProperties, so a property
    /// added later is copied automatically if it has a public setter.
    /// </summary>
    public SvalStatDistParameters Copy()
    {
        SvalStatDistParameters retVal = new SvalStatDistParameters();
        try
        {
            PropertyInfo[] properties = this.GetType().GetProperties();
            List<string> excludedProperties = new List<string>
            {
                {"DistributionColors"}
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
        // Any exception is swallowed, so the caller may get an instance in which only some
        // properties were copied and the rest keep constructor defaults.
        return retVal;
    }


}
}
