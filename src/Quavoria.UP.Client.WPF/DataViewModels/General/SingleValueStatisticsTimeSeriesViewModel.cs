/*
 * Supplies a time series report with single-value statistic records and two parameter sets, base
 * and distribution, each wrapping the model's counterpart. Assigning Data copies its earliest and
 * latest Time into BaseParameters as the date range. GetData then prepares the records in order:
 * for production-time axes it derives ProductionTime from each Serial, optionally drops outliers,
 * and, when the x axis is not auto-scaled, keeps only records inside an index range that user
 * dates can override. ExportData writes Data as semicolon-separated text minus a fixed set of
 * columns. CopyReportSettings replaces both parameter sets with copies from another report of this
 * type.
 */
using Quavoria.UP.Base;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// view model for the time series single value statistics report
    /// </summary>
    public class SingleValueStatisticsTimeSeriesViewModel : SingleValueStatisticsViewModel
    {
        #region member variables
        protected SingleValueStatisticsTimeSeriesModel singleValueStatisticsTimeSeriesModel => (SingleValueStatisticsTimeSeriesModel)ThematicModel;

        private List<SvalStatistic_Record> data;
        /// <summary>
        /// Not readonly because CopyReportSettings replaces both parameter view models.
        /// </summary>
        private SvalStatParametersViewModel baseParameters;
        private SvalStatDistParametersViewModel distributionParameters;
        #endregion

        #region construtor
        public SingleValueStatisticsTimeSeriesViewModel(SingleValueStatisticsTimeSeriesModel singleValueStatisticsTimeSeriesModel) : base(singleValueStatisticsTimeSeriesModel)
        {
            this.baseParameters = new SvalStatParametersViewModel(singleValueStatisticsTimeSeriesModel.BaseParameters);
            this.distributionParameters = new SvalStatDistParametersViewModel(singleValueStatisticsTimeSeriesModel.DistributionParameters);
        }
        #endregion

        #region public properties
        public List<SvalStatistic_Record> Data
        {
            get => data;
            set
            {
                data = value;
                // Every assignment resets XDateMin and XDateMax to the span of the new data; null
                // or empty data leaves the previous range.
                SetXAxisDates();
            }
        }

        public SvalStatParametersViewModel BaseParameters => baseParameters;
        public SvalStatDistParametersViewModel DistributionParameters => distributionParameters;

        public override bool CanUpdate
        {
            get
            {
                if (Data != null && Data.Count > 0)
                    return true;
                return false;
            }
        }
        #endregion

        #region public methods
        public override void ExportData(string filePath)
        {
            //--- Die Eigenschaften, die im Textfile enthalten sind, erhebt man über die Reflection
            PropertyInfo[] propertyInfos = typeof(SvalStatistic_Record).GetProperties();

            StringBuilder sb = new StringBuilder();
            // These properties are left out of both the header and every row.
            List<string> excludedProperties = new List<string> { "ValueDescriptor", "ValOrLim", "TypeBt", "Bench", "IsTimeOfSerial", "Ordinal" };
            List<PropertyInfo> props = propertyInfos.Where(i => !excludedProperties.Contains(i.Name)).ToList();

            //--- die Überschriften aus den Klassenmember einlesen
            foreach (PropertyInfo prop in props)
                sb.Append(prop.Name + ";");
            // Turns the trailing semicolon of the header into a line break; each data row is ended
            // the same way.
            sb.Replace(";", Environment.NewLine, sb.Length - 1, 1);

            //--- Jetzt die Daten sammeln
            int i = 0;
            foreach (var item in Data)
            {
                foreach (PropertyInfo prop in props)
                {
                    var val = prop.GetValue(item, null);
                    if (val != null)
                        sb.Append(val + ";");
                    else
                        sb.Append(";");
                }
                sb.Replace(";", Environment.NewLine, sb.Length - 1, 1);
                i++;
            }

            File.WriteAllText(filePath, sb.ToString());
        }

        public override bool CheckSelectionPermutations(ref string message)
        {
            bool result =  this.ThematicModel.QueryObjectList.CheckSelectionPermutations(MultipleSelectionTargets, 10, ref message);
            AddReportName(ref message);
            // MultipleCurves is recomputed on every check, whatever the permutation result.
            BaseParameters.MultipleCurves = this.ThematicModel.QueryObjectList.Check4MultipleCurve(MultipleSelectionTargets);
            return result;
        }

        /// <summary>
        /// Mutates the records in Data in place when the axis is ProdTime: ProductionTime is
        /// overwritten from the serial number on every call.
        /// </summary>
        public List<SvalStatistic_Record> GetData()
        {
            // Reading the data clears Update, so the next UpdateCommand raises it again.
            if (Update) 
                this.Update = false;
            List<SvalStatistic_Record> result = this.Data;
            //--- serialdate to datetime convertierung
            if (BaseParameters.AxisType == TimeSeriesAxisType.ProdTime)
            {
                // Each Serial is converted with the configured regular expression and grouping,
                // wrapped in a ProductionTime and stored as its string.
                RegexpMatch regexpMatch = new RegexpMatch(BaseParameters.SerialDateSortRegExp, BaseParameters.SerialDateSortRegExpGrouping);
                foreach (SvalStatistic_Record i in result)
                    i.ProductionTime = new ProductionTime(regexpMatch.Convert(i.Serial)).ToString();
            }

            if (DistributionParameters.RemoveOutliers)
            {
                // Returns a new list; thresholds of 0 are replaced inside RemoveOutliers by the
                // data's own extremes.
                result = this.RemoveOutliers(result, DistributionParameters.OutliersUpperThreshold, DistributionParameters.OutliersLowerThreshold);
            }
            //--- ist die x-Achse optimiert, ist der Minimale dateTimeWert auf den Minimalen Index gesetzt uns der Maximale auf den Maximalen-Index - 1
            if (!BaseParameters.XAutoScale)
            {
                // Bounds are record Index values, not list positions. XMin is raised to 0 and XMax
                // lowered to the largest Index, so XMin -3 and XMax 500 with a highest Index of
                // 120 give the range 0 to 120.
                int minIndex = 0;
                int maxIndex = result.Max(i => i.Index);
                //--- Minimum
                int index_XMin = Convert.ToInt32(BaseParameters.XMin);
                if (index_XMin < 0) index_XMin = 0;

                //--- Maximum
                int index_XMax = Convert.ToInt32(BaseParameters.XMax);
                if (index_XMax > maxIndex) index_XMax = maxIndex;

                //--- SerialDateTime oder DateTime
                if (BaseParameters.AxisType == TimeSeriesAxisType.Time || BaseParameters.AxisType == TimeSeriesAxisType.ProdTime)
                {
                    DateTime minDateTime = DateTime.Now; DateTime maxDateTime = DateTime.Now;
                    // The index bounds are translated into dates: the first record at or above the
                    // lower index, and the last record at or below the upper index, which falls
                    // back to the first record when none qualifies.
                    if ((index_XMin >= minIndex) && (index_XMin <= maxIndex))
                        minDateTime = result.First(i => i.Index >= index_XMin).Time;
                    else
                        minDateTime = result[minIndex].Time;
                    if ((index_XMax >= minIndex) && (index_XMax <= maxIndex))
                        maxDateTime = (result.LastOrDefault(i => i.Index <= index_XMax) ?? result[minIndex]).Time;
                    else
                        maxDateTime = result[result.Count - 1].Time;
                    // A user date that is set and differs from the index-derived date takes over
                    // the bound, which becomes the Index of the record nearest to it in whole
                    // days. XDateMin on the 10th with midnight records on the 8th, 11th and 12th
                    // picks the 11th. TimeSpan.Days truncates, so anything under 24 hours away
                    // counts as 0.
                    if (minDateTime != BaseParameters.XDateMin && BaseParameters.XDateMin != default(DateTime))
                    {
                        var min = result.Min(i => Math.Abs(i.Time.Subtract(BaseParameters.XDateMin).Days));
                        index_XMin = (from i in result where Math.Abs(i.Time.Subtract(BaseParameters.XDateMin).Days) == min select i).First().Index;
                    }
                    // For the upper bound the last record among equally near ones is used, where
                    // the lower bound takes the first.
                    if (maxDateTime != BaseParameters.XDateMax && BaseParameters.XDateMax != default(DateTime))
                    {
                        var min = result.Min(i => Math.Abs(i.Time.Subtract(BaseParameters.XDateMax).Days));
                        index_XMax = (from i in result where Math.Abs(i.Time.Subtract(BaseParameters.XDateMax).Days) == min select i).Last().Index;
                    }
                }
                // Both bounds are inclusive.
                return (from i in result
                        where i.Index >= index_XMin && i.Index <= index_XMax
                        select i).ToList();
            }
            return result;
        }

        public override bool IsValid4WebPal()
        {
            if (Data != null && Data.Count > 0)
                return true;
            return false;
        }

        public override void SetValue(string propertyName, object value)
        {
            PropertyInfo propertyInfo = this.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
                propertyInfo.SetValue(this, Convert.ChangeType(value, propertyInfo.PropertyType), null);
        }

        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel child in this.QueryObjectViewModels)
                child.UpdateLanguage();
            BaseParameters.UpdateLanguage();
            // The parameter view models follow the language change as well as the query objects.
            DistributionParameters.UpdateLanguage();
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            SingleValueStatisticsTimeSeriesViewModel result = new SingleValueStatisticsTimeSeriesViewModel(this.singleValueStatisticsTimeSeriesModel.MakeCopy(newName, false) as SingleValueStatisticsTimeSeriesModel);
            result.CreateViewModels();
            result.Restore();
            return result;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        public override void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
            if (thematicViewModel is SingleValueStatisticsTimeSeriesViewModel viewModel)
            {
                this.baseParameters = viewModel.BaseParameters.MakeCopy();
                this.distributionParameters = viewModel.DistributionParameters.MakeCopy();
            }
        }
        #endregion

        #region private methods
        private void SetXAxisDates()
        {
            if (Data != null && Data.Count > 0)
            {
                BaseParameters.XDateMin = Data.Min(i => i.Time);
                BaseParameters.XDateMax = Data.Max(i => i.Time);
            }
        }

        /// <summary>
        /// Sorts the passed list in place and interpolates linearly between ranks; a percentile
        /// above 1 is read as a percent. Five values and 90 give n = 4 * 0.9 + 1 = 4.6, so the
        /// result is the 4th value plus 0.6 of the gap to the 5th.
        /// </summary>
        private double PercentileValue(List<double> sequence, double percentile)
        {
            //--- Berechnung des 'percentile' über Interpolation
            double realPercentile = 1;
            if (percentile > 100 || percentile == 0)
                realPercentile = 99;
            if (percentile > 1)
                realPercentile = percentile / 100;
            sequence.Sort();

            var N = sequence.Count;
            var n = (N - 1) * realPercentile + 1;

            // An exact first or last rank returns that element without interpolation.
            if (n == 1d)
                return sequence[0];

            else if (n == N)
                return sequence[N - 1];
            else
            {
                var k = (int)n;
                var d = n - k;
                return sequence[k - 1] + d * (sequence[k] - sequence[k - 1]);
            }
        }


        /// <summary>
        /// Die message Monitoring hat drift-korrigierte Werte von der DB geliefert.
        /// Diese Werte liegen deutlich außerhalb des Bereichs.
        /// Ab vers 2.2.3.78 sind diese Werte auch in der DB enthalten.
        /// Sie können optional entfernt weren.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="maxValue">Maximal zulässiger Wert</param>
        /// <param name="minValue">Minimal zulässiger Wert</param>
        /// <returns></returns>
        private List<SvalStatistic_Record> RemoveOutliers(List<SvalStatistic_Record> data, double maxValue = 0, double minValue = 0)
        {
            List<SvalStatistic_Record> result = new();
            // Empty input is returned as the same list, not a copy.
            if (data.Count == 0)
                return data;

            // A threshold of 0 is replaced by the largest or smallest value among value-sequence
            // rows. Since the tests below are inclusive, those extreme rows are then removed:
            // values 3, 5 and 9 with both thresholds 0 keep only 5.
            if (maxValue == 0) maxValue = data.Where(i => i.ValOrLim == SvalStatistic_Record.ValSequence).Max(i => i.Value);
            if (minValue == 0) minValue = data.Where(i => i.ValOrLim == SvalStatistic_Record.ValSequence).Min(i => i.Value);
            List<int> outliers = new List<int>();
            // Only value-sequence rows are tested, but removal goes by Index, so every record
            // sharing an outlier's Index is dropped with it.
            foreach (SvalStatistic_Record item in data.Where(i=>i.ValOrLim == SvalStatistic_Record.ValSequence)) 
            {
                if (item.Value >= maxValue)
                    outliers.Add(item.Index);
                else if (item.Value <= minValue)
                    outliers.Add(item.Index);
            }
            foreach (SvalStatistic_Record item in data)
            {
                if (!outliers.Contains(item.Index))
                    result.Add(item);
            }
            return result;

        }
        #endregion
    }
}
