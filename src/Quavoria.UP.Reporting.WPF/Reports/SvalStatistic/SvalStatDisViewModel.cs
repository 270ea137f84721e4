/*
 * Holds the data behind a single-value statistics report with a distribution chart and hands it to
 * the report's sub-controls through a set of getter interfaces. The constructor fills every field
 * with built-in example data. InsertData then replaces whichever inputs are non-null and runs
 * PrepareData, which either strips the chart down for multiple-curve mode or builds the binned
 * distribution and appends extra-limit, fast-average, slow-average and difference curves. All
 * curves share the one list m_svalStatistic and are told apart by their ValOrLim sequence id,
 * which GetSvalStatistic filters by the Show flags. Zoom changes and view commands reach the
 * sub-controls as property-change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Quavoria.Project;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Reporting.WPF.Reports.SvalStatistic
{
    /// <summary>
    /// Each getter interface below returns the stored object itself rather than a copy, so a caller
    /// that edits a returned list changes the data this view model holds.
    /// </summary>
    public class SvalStatDisViewModel : ViewModelBase, IGetSvalStatistic, IGetSeriesDescriptorOds,
                                        IGetSvalDistribution, IGetUsedCurveColors, IGetSvalStatParameters, IGetSvalStatDistParameters,
                                        IGetFilterDocOds, IGetStatusMessageSv, IGetReportEnvironment, IZoomChanged, IGetZoomSettings,
                                        IProcessViewCommand, IUpdateReportCommand, IClearReportCommand
    {
        /// <summary>
        /// Every curve is kept here as one flat list, told apart by ValOrLim. PrepareData appends
        /// derived curves to it, so it holds raw and derived records together.
        /// </summary>
        private List<Base.Models.ResultDatabase.SvalStatistic_Record> m_svalStatistic;
        private List<SeriesDescriptorOds_Record> m_seriesDescriptorOds;
        private List<SvalDistribution_Record> m_svalDistribution;
        /// <summary>
        /// Indices into a color sequence, one per visible curve, rebuilt by GetUserColors on every
        /// PrepareData.
        /// </summary>
        private List<int> m_usedCurveColors;
        private SvalStatParameters m_svalStatParameters;
        private SvalStatDistParameters m_svalStatDistParameters;
        private List<FilterDocOds_Record> m_filter;
        private List<StatusMessageSv> m_statusMessage;
        private ReportEnvironment m_reportEnvironment;
        /// <summary>
        /// Starts at PageWidth with 0 until SetReportEnviroment or TriggerZoomChanged replaces it.
        /// </summary>
        private ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.PageWidth, 0);
        private enum eXCategory { Index, IndexTime, Time, ProdTime };
        private ViewCommand m_triggeredViewCommand;
        /// <summary>
        /// Read and written only while the constructor's InsertTestData picks which category branch
        /// to run.
        /// </summary>
        private eXCategory m_xCategory;

        #region Interface IGetSvalStatistic

        public List<Base.Models.ResultDatabase.SvalStatistic_Record> GetSvalStatistic()
        {
            // In single-curve mode only the enabled series are returned. For example, ShowValue
            // and ShowLimit alone give the ids {ValSequence, LimSequence}, so average and
            // extra-limit records in the list are hidden.
            if (!m_svalStatParameters.MultipleCurves)
            {
                List<int> seriesId = new List<int>();
                if (m_svalStatParameters.ShowValue) { seriesId.Add(SvalStatistic_Record.ValSequence); }
                if (m_svalStatParameters.ShowLimit) { seriesId.Add(SvalStatistic_Record.LimSequence); }
                if (m_svalStatParameters.ShowExtraLimit) { seriesId.Add(SvalStatistic_Record.ExtralimSequence); }
                if (m_svalStatParameters.ShowSlowAverage) { seriesId.Add(SvalStatistic_Record.SlowAverageSequence); }
                if (m_svalStatParameters.ShowFastAverage) { seriesId.Add(SvalStatistic_Record.FastAverageSequence); }
                // Sequence id 5 is the one AddAverageAndTrend gives to the fast/slow difference
                // records.
                if (m_svalStatParameters.ShowDiffAverage) { seriesId.Add(5); }
                return m_svalStatistic.Where(i => seriesId.Contains(i.ValOrLim)).ToList();
            }

            // In multiple-curve mode the list is returned unfiltered; PrepareData has already
            // cleared the optional Show flags in that mode.
            return m_svalStatistic;
        }

        #endregion


        #region Interface IGetSeriesDescriptorOds

        public List<SeriesDescriptorOds_Record> GetSeriesDescriptorOds()
        {
            return m_seriesDescriptorOds;
        }

        #endregion


        #region Interface IGetSvalDistribution

        public List<SvalDistribution_Record> GetSvalDistribution()
        {
            return m_svalDistribution;
        }

        #endregion


        #region Interface IGetUsedCurveColors

        public List<int> GetUsedCurveColors()
        {
            return m_usedCurveColors;
        }

        #endregion


        #region Interface IGetSvalStatParameters
        public SvalStatParameters GetSvalStatParameters()
        {
            return m_svalStatParameters;
        }
        #endregion


        #region Interface IGetSvalStatDistParameters
        public SvalStatDistParameters GetSvalStatDistParameters()
        {
            return m_svalStatDistParameters;
        }
        #endregion


        #region Interface IGetFilterDocOds

        public List<FilterDocOds_Record> GetFilterDocOds()
        {
            return m_filter;
        }

        #endregion


        #region Interface IGetStatusMessageSv

        public List<StatusMessageSv> GetStatusMessageSv()
        {
            return m_statusMessage;
        }

        #endregion


        #region Interface IGetReportEnvironment

        public ReportEnvironment GetReportEnvironment()
        {
            return m_reportEnvironment;
        }

        #endregion


        #region Interface IZoomChanged

        /// <summary>
        /// returns ZoomSettings
        /// </summary>
        public ZoomSettings GetZoomSettings()
        {
            return m_zoomSettings;
        }


        /// <summary>
        /// changes ZoomSettings
        /// </summary>
        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            // Goes through the property rather than the field so that bound sub-controls get the
            // change notification.
            ZoomSettings = zoomSettings; // fires onPropertyChanged
        }


        public ZoomSettings ZoomSettings
        {
            get => m_zoomSettings;
            set
            {
                m_zoomSettings = value;
                // The notification is raised on every assignment, even when the new settings equal
                // the old ones.
                OnPropertyChanged(nameof(ZoomSettings));
            }
        }

        #endregion


        #region Interface IProcessViewCommand

        /// <summary>
        /// called from the View control.
        /// The command will be distributed to the subcontrols by changing TriggeredViewCommand (OnPropertyChanged)
        /// Each control will the the command and act appropriately
        /// </summary>
        /// <param name="cmd"></param>
        public void ProcessViewCommand(ViewCommand cmd)
        {
            // Setting the property raises PropertyChanged, and that notification is how each
            // sub-control receives the command. The switch below takes no further action for None,
            // Refresh or ShowAll.
            TriggeredViewCommand = cmd;
            switch (cmd.Command)
            {
                case eViewCommand.None:
                    break;
                case eViewCommand.Refresh:
                    break;
                case eViewCommand.ShowAll:
                    break;

            }
        }

        public ViewCommand TriggeredViewCommand
        {
            get => m_triggeredViewCommand;
            set
            {
                m_triggeredViewCommand = value;
                OnPropertyChanged(nameof(TriggeredViewCommand));
            }
        }
        #endregion


        #region Interface IUpdateReportCommand

        /// <summary>
        /// update the model by sending this command from view.
        /// </summary>
        public UpdateReportCommand GetUpdateReportCommand { set; get; }

        /// <summary>
        /// clears the model by sending this command from view.
        /// </summary>
        public ClearReportCommand GetClearReportCommand { set; get; }



        /// <summary>
        /// update the model 
        /// </summary>
        public void UpdateReport()
        {
            // Delegates to the command object created in the constructor. Both command properties
            // have public setters, so a view may replace them.
            GetUpdateReportCommand.UpdateReport();
        }


        /// <summary>
        /// clears the model 
        /// </summary>
        public void ClearReport()
        {
            GetClearReportCommand.ClearReport();
        }

        #endregion


        /// <summary>
        /// constructor of the class
        /// </summary>
        public SvalStatDisViewModel()
        {
            // Fills every field before the command objects are created, so all getters return
            // populated data right after construction, before any InsertData call.
            InsertTestData();
            GetUpdateReportCommand = new UpdateReportCommand();
            GetClearReportCommand  = new ClearReportCommand();
            // Marks data as ready at once, because the built-in example data is already in place.
            GetUpdateReportCommand.ReportDataReady = true;
        }


        #region Methods

        /// <summary>
        /// set all report environment data
        /// </summary>
        /// <param name="reportParameters">contains main title, subtitle, report logos and classification</param>
        /// <param name="zoomSettings"></param>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
        {
            // set simple environment parameters 
            if (reportParameters.ContainsKey("LineName"))
                m_reportEnvironment.LineName = reportParameters["LineName"];

            // Each key is optional. A missing key leaves the current value in m_reportEnvironment,
            // which InsertTestData set in the constructor.
            if (reportParameters.ContainsKey("Subtitle"))
                m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];

            // A null logo value is skipped, so the logo already stored is kept.
            if (reportParameters.ContainsKey("QuavoriaReportLogo") && reportParameters["QuavoriaReportLogo"] != null)
                m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);

            // Without a customer logo, the Quavoria logo is reused. That may be the one set just
            // above or the one already stored.
            if (reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null)
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
            else
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;

            // Switches off the example marker that InsertTestData set, since real environment data
            // is now in place.
            m_reportEnvironment.ExampleReport = false;

            // classification handling
            if (reportParameters.ContainsKey("ShowClassification"))
                m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);

            // The classification value is turned into a resource key. A value "X" looks up
            // "Classification_X" through UtilityTools.GetLocalizedString.
            if (reportParameters.ContainsKey("Classification"))
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);

            // The extra text is appended only when ShowClassification is true, which may have been
            // set by this call or an earlier one. Repeated calls append again to the freshly
            // looked-up text only if the Classification key is present too.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
                m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];

            // Assigned to the field, not the property, so no ZoomSettings change notification is
            // raised here.
            m_zoomSettings = zoomSettings;
        }


        /// <summary>
        /// insert new data records in model
        /// update everything
        /// </summary>
        /// <param name="statistic_Records"></param>
        /// <param name="seriesDescriptor_Records"></param>
        /// <param name="svalStatParameters"></param>
        /// <param name="svalStatDistParameters"></param>
        /// <param name="filterDocOds_Records"></param>
        /// <param name="statusMessageSvs"></param>
        public void InsertData(List<Base.Models.ResultDatabase.SvalStatistic_Record>     statistic_Records, List<SeriesDescriptorOds_Record> seriesDescriptor_Records,
                               Base.Models.ResultDatabase.SvalStatParameters svalStatParameters,  Base.Models.ResultDatabase.SvalStatDistParameters svalStatDistParameters, 
                               List<FilterDocOds_Record>      filterDocOds_Records, List<StatusMessageSv> statusMessageSvs = null)
        {
            // A null argument keeps the previously stored data, so a caller can update only some
            // of the inputs.
            if (statistic_Records != null)
                m_svalStatistic = statistic_Records;

            // Compared against default rather than null, so an argument equal to the type's
            // default also leaves the stored parameters unchanged.
            if (svalStatParameters != default)
                m_svalStatParameters = svalStatParameters;

            if (svalStatDistParameters != default)
                m_svalStatDistParameters = svalStatDistParameters;

            if (seriesDescriptor_Records != null)
                m_seriesDescriptorOds = seriesDescriptor_Records;

            if (filterDocOds_Records != null)
                m_filter = filterDocOds_Records;

            if (statusMessageSvs != null)
                m_statusMessage = statusMessageSvs;

            // Failures in PrepareData are shown to the user instead of being thrown. Fields
            // assigned above stay replaced even when preparation fails.
            try
            {
                PrepareData();
            }
            catch (System.Exception ex)
            {
                UiMessage.Display(Base.LangResources.LangResource.ReportViewer_PrepareDataError, ex.Message,
                    UiMessage.eType.Error);
            }
        }


        private void PrepareData()
        {
            // In multiple-curve mode the per-curve extras and the distribution chart are switched
            // off. m_svalDistribution is not recomputed in this branch, so it keeps its previous
            // contents.
            if (m_svalStatParameters.MultipleCurves)
            {
                m_svalStatParameters.ShowLimit         = false;
                m_svalStatParameters.ShowExtraLimit    = false;
                m_svalStatParameters.ShowFastAverage   = false;
                m_svalStatParameters.ShowSlowAverage   = false;
                m_svalStatParameters.ShowDiffAverage   = false;
                m_svalStatDistParameters.DistributionHidden = true;
            }
            else
            {
                DistributionModel.eAxisType         axisType         = DistributionModel.eAxisType.Normal;
                DistributionModel.eDistributionType distributionType = DistributionModel.eDistributionType.Normal;

                // Maps the stored axis setting onto the distribution model's axis type. Any
                // unlisted value falls back to Normal.
                switch (m_svalStatDistParameters.DistributionAxisType)
                {
                    case TimeSeriesDistributionAxis.Linear:
                        axisType = DistributionModel.eAxisType.Normal;
                        break;
                    case TimeSeriesDistributionAxis.Log:
                        axisType = DistributionModel.eAxisType.Log;
                        break;
                    case TimeSeriesDistributionAxis.SqrRoot:
                        axisType = DistributionModel.eAxisType.Sqr;
                        break;
                    default:
                        axisType = DistributionModel.eAxisType.Normal;
                        break;
                }

                // TwoSidedGauss maps to HalfNormal, and any other value falls back to Normal.
                switch (m_svalStatDistParameters.DistributionModelType)
                {
                    case TimeSeriesDistributionModel.Gauss:
                        distributionType = DistributionModel.eDistributionType.Normal;
                        break;
                    case TimeSeriesDistributionModel.TwoSidedGauss:
                        distributionType = DistributionModel.eDistributionType.HalfNormal;
                        break;
                    default:
                        distributionType = DistributionModel.eDistributionType.Normal;
                        break;
                }

                // The arguments mix both parameter objects: value visibility, the extra-limit flag
                // and the extra-limit number come from m_svalStatParameters, and the model, CDF
                // and limit flags come from m_svalStatDistParameters.
                SvalStatDistributionOds distributionOds = new SvalStatDistributionOds(m_svalStatDistParameters.DisNrBins,
                                                                                      m_svalStatParameters.ShowValue,
                                                                                      m_svalStatDistParameters.ShowDistributionModel,
                                                                                      m_svalStatDistParameters.ShowCDF,
                                                                                      m_svalStatDistParameters.ShowLimit,
                                                                                      m_svalStatParameters.ShowExtraLimit,
                                                                                      m_svalStatParameters.ExtraLimit,
                                                                                      50.0f,
                                                                                      axisType,
                                                                                      distributionType);

                // The distribution is computed before this call's extra-limit and average curves
                // are appended below.
                m_svalDistribution = distributionOds.GetDistribution(m_svalStatistic);

                // Both helpers remove their own earlier records before adding new ones, so
                // repeated PrepareData calls do not pile up duplicate curves.
                AddExtraLimitCurve();
                AddAverageAndTrend(m_svalStatParameters.FastAvgTimeConstant, m_svalStatParameters.SlowAvgTimeConstant,
                                   m_svalStatParameters.DiffAvgValue);
            }

            // Runs in both modes, so the distribution colors follow the current parameter objects
            // even when the distribution is hidden.
            m_svalStatDistParameters.DistributionColors = DistributionColorArray();

            // Runs last because it reads Show flags that the multiple-curve branch may have just
            // cleared.
            GetUserColors();
        }


        private void GetUserColors()
        {
            // get the required number of default colors
            m_usedCurveColors = new List<int>();

            // Multiple-curve mode takes one sequential index per entry in AdditionalCurveColors.
            // Three entries give [0, 1, 2]; the color strings themselves are not read here.
            if (m_svalStatParameters.MultipleCurves)
            {
                // get index based color sequences
                int id = 0;
                foreach (string _ in m_svalStatParameters.AdditionalCurveColors)
                {
                    m_usedCurveColors.Add(id);
                    ++id;
                }
            }
            else
            {
                // Single-curve mode gives each curve kind a fixed slot, so indices can skip
                // values. For example, value, limit and slow average give [0, 1, 4].
                if (m_svalStatParameters.ShowValue)
                    m_usedCurveColors.Add(0);
                if (m_svalStatParameters.ShowLimit)
                    m_usedCurveColors.Add(1);
                if (m_svalStatParameters.ShowExtraLimit)
                    m_usedCurveColors.Add(2);
                if (m_svalStatParameters.ShowFastAverage)
                    m_usedCurveColors.Add(3);
                if (m_svalStatParameters.ShowSlowAverage)
                    m_usedCurveColors.Add(4);
                if (m_svalStatParameters.ShowDiffAverage)
                    m_usedCurveColors.Add(5);
            }
        }


        /// <summary>
        /// converts an rgba string into rgb
        /// removes the alpha part and adds a hash char at the beginning
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        protected string SimpleColor(string color)
        {
            // Drops the first three characters and puts "#" back in front. With the WPF
            // "#AARRGGBB" form, "#FF0000FF" becomes "#0000FF". A string shorter than three
            // characters throws ArgumentOutOfRangeException.
            return "#" + color.Substring(3);
        }


        /// <summary>
        /// text color array for usage on a wpf host
        /// </summary>
        /// <returns></returns>
        private string[] BaseTsColorArray()
        {
            // Both locals are fixed, so the IndexMultiple condition is false with these values and
            // the six-color list is returned.
            string aggregation = "Index";
            int numberofTimeChannels = 1;

            string[] defaultColors;
            if (aggregation == "IndexMultiple" && numberofTimeChannels > 1)
            {
                defaultColors = new[]
                {
                    Colors.DarkSlateGray.ToString(),
                    Colors.DarkCyan.ToString(),
                    Colors.DarkMagenta.ToString(),
                    Colors.DarkGreen.ToString(),
                    Colors.DarkOrange.ToString(),
                    Colors.DarkViolet.ToString(),
                    Colors.DeepPink.ToString(),
                    Colors.DarkGray.ToString(),
                    Colors.DarkKhaki.ToString(),
                    Colors.DarkSlateBlue.ToString()
                };
            }
            else
            {
                defaultColors = new[]
                {
                    Colors.Blue.ToString(),
                    Colors.Red.ToString(),
                    Colors.Orange.ToString(),
                    Colors.Gold.ToString(),
                    Colors.Green.ToString(),
                    Colors.DeepPink.ToString()
                };
            }

            return defaultColors;
        }

        /// <summary>
        /// Reads both parameter objects, so it can only run after m_svalStatParameters and
        /// m_svalStatDistParameters have been assigned. The result order is value, CDF,
        /// distribution model, limit.
        /// </summary>
        private string[] DistributionColorArray()
        {
            // the distribution colors have to be an ordered list
            return new[] { m_svalStatParameters.ValueColor            .Code,
                           m_svalStatDistParameters.CDFColor          .Code,
                           m_svalStatDistParameters.DistributionModelColor.Code,
                           m_svalStatDistParameters.LimitColor.Code
            };
        }

        #endregion
        private void InsertTestData()
        {
            // The category is set to Index right before the switch, so only the Index branch runs
            // here.
            m_xCategory = eXCategory.Index;
            string aggregation  = "";
            string xCategory    = "";
            switch (m_xCategory)
            {
                case eXCategory.Index:
                    aggregation  = "Index";
                    xCategory    = "Index";
                    m_xCategory  = eXCategory.Index;
                    break;
                case eXCategory.ProdTime:
                    aggregation  = "Index";
                    xCategory    = "Serial";
                    m_xCategory  = eXCategory.ProdTime;
                    break;
                case eXCategory.Time:
                    aggregation  = "Time";
                    xCategory    = "Time";
                    m_xCategory  = eXCategory.Time;
                    break;
                case eXCategory.IndexTime:
                    aggregation  = "Time";
                    xCategory    = "IndexTime";
                    m_xCategory  = eXCategory.IndexTime;
                    break;
            }

            // Created before InsertTimeTestDataOneCurve, because that method sets Show flags on
            // this object and AddAverageAndTrend reads them.
            m_svalStatParameters   = new SvalStatParameters
            {
                Category                    = aggregation,
                XInterval                   = xCategory,
                YAutoScale                  = true,
                YMin                        = 0f,
                YMax                        = 100f,
                XAutoScale                  = true
            };
            switch (m_xCategory)
            {
                case eXCategory.Index:
                    InsertTimeTestDataOneCurve();
                    break;
                case eXCategory.ProdTime:
                    InsertTimeTestDataOneCurve();                    
                    break;
                case eXCategory.Time:
                    InsertTimeTestDataOneCurve();                    
                    break;
                case eXCategory.IndexTime:
                    InsertTimeTestDataOneCurve();                   
                    break;
            }

            // The distribution is built with fixed arguments instead of the mapping done in
            // PrepareData, and it uses 40 bins while DisNrBins below is 20.
            SvalStatDistributionOds distributionOds = new SvalStatDistributionOds(40,
                                                      true,
                                                      true,
                                                      true,
                                                      true,
                                                      false,
                                                      100f,
                                                      50.0f,
                                                      DistributionModel.eAxisType.Normal,
                      DistributionModel.eDistributionType.Normal);
            m_svalDistribution = distributionOds.GetDistribution(m_svalStatistic);

            // Fixed color slots matching the single-curve scheme in GetUserColors: value 0, limit
            // 1, fast 3, slow 4, difference 5.
            m_usedCurveColors = new List<int> {0,1,3,4,5};
            m_seriesDescriptorOds   = new List<SeriesDescriptorOds_Record>
            {
                new SeriesDescriptorOds_Record("0", "RMS", "TB1", "Type1", "5-D", "RMS", "Max", "Intermediate", "Mix" , "VST")
            };         

            // Created after the distribution call above, and before DistributionColorArray on the
            // next statement, which reads it.
            m_svalStatDistParameters    = new SvalStatDistParameters
            {
                DistributionHidden = false,
                DisCDFYMax         = 100,
                DisCDFYMin         = 90,
                DisNrBins          = 20,
                DisXAutoScale      = true,
                DisXMax            = 100,
                DisXMin            = 20,
                DisYAutoScale      = true,
                DisYMax            = 100,
                DisYMin            = 90,
            };

            m_svalStatDistParameters.DistributionColors = DistributionColorArray();
            m_filter = new List<FilterDocOds_Record>
            {
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection",     "TypeA, TypeB", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BenchSelection",    "TB1, TB2", 1),
                new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1)
            };
            m_statusMessage = new List<StatusMessageSv>();

            string reportLogo = @"file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
            // ExampleReport starts true. SetReportEnviroment clears it once real environment
            // parameters arrive.
            m_reportEnvironment = new ReportEnvironment
            {
                ExampleReport = true,
                LineName      = RepLangResource.RepLine + " A ",
                SubtitleInfo  = RepLangResource.RepLastN,
                
                CustomerReportLogo = reportLogo, 
                QuavoriaReportLogo   = reportLogo,
            };
        }


        private void InsertTimeTestDataOneCurve()
        {
            // DateTime.Parse uses the current culture when reading this start time.
            DateTime testStart = DateTime.Parse("2021-03-03 14:20");
            m_svalStatistic = new List<Base.Models.ResultDatabase.SvalStatistic_Record>();
            // Seeded with the current second, so a run produces one of at most 60 different random
            // sequences.
            Random random = new Random(DateTime.Now.Second);
            double slowAverage = 60.0;

            DateTime present = testStart;
            // Exponential smoothing with weight 0.001 on each new value. Starting from 60, a first
            // value of 50 gives 0.999 × 60 + 0.001 × 50 = 59.99, so the limit record is 64.99.
            double coefficient = 0.001;
            double remainder  = 1.0 - coefficient;
            // Produces 1000 value records and 1000 limit records, 2000 in total, with each pair
            // sharing index, time and serial.
            for (int i = 0; i < 1000; i++)
            {
                double value = SampleGaussian(random, 50.0, 3.0);
                var valueRecord = new Base.Models.ResultDatabase.SvalStatistic_Record(i, present, "0", SvalStatistic_Record.ValSequence, Base.LangResources.LangResource.SingleValueStatistics_Value, $"Sn {i:D6}", value,false,0);
                slowAverage = remainder * slowAverage + coefficient * value;
                var limitRecord = new Base.Models.ResultDatabase.SvalStatistic_Record(i, present, "1", SvalStatistic_Record.LimSequence, Base.LangResources.LangResource.SingleValueStatistics_Limit, $"Sn {i:D6}", slowAverage+5,true,0);
                present = present.AddMinutes(5);
                // Adds a 250-minute gap after index 500, so records 500 and 501 are 255 minutes
                // apart instead of 5.
                if (i == 500)
                {
                    present = present.AddMinutes(250);
                }


                m_svalStatistic.Add(valueRecord);
                m_svalStatistic.Add(limitRecord);
            }
            // The flags are set before AddAverageAndTrend because that method only creates the
            // curves whose flags are on.
            m_svalStatParameters.ShowFastAverage = true;
            m_svalStatParameters.ShowSlowAverage = true;
            m_svalStatParameters.ShowDiffAverage = true;
            AddAverageAndTrend(10, 50, 1);
        }
        /// <summary>
        /// add fast and slow averages and their difference as additional curves
        /// </summary>
        private void AddAverageAndTrend(float fastAverTc, float slowAverTc, float trendDelta)
        {
            // The averagers get their time constants here; their smoothing happens inside
            // Averager.
            Averager slowAverager = new Averager(slowAverTc);
            Averager fastAverager = new Averager(fastAverTc);
            // Counts value records fed during the run-in pass. With fastAverTc 10 and slowAverTc
            // 50, the first 10 values go to both averagers, values 11 to 50 only to the slow one,
            // and the loop stops after the 50th.
            int av = 0;
            foreach (var record in m_svalStatistic)
            {
                if (record.ValOrLim == SvalStatistic_Record.ValSequence)
                {
                    if (av < fastAverTc)
                    {
                        fastAverager.FirstAverRunin((float)record.Value);
                    }
                    if (av < slowAverTc)
                    {
                        slowAverager.FirstAverRunin((float)record.Value);
                    }
                    av++;
                    if (av >= fastAverTc && av >= slowAverTc)
                        break;
                }
            }
            // Earlier average and difference records are removed first, so the curves are rebuilt
            // rather than duplicated when PrepareData runs again.
            if ( m_svalStatistic.Any((i => i.ValOrLim == SvalStatistic_Record.FastAverageSequence)))
            {
                m_svalStatistic.RemoveAll( i => i.ValOrLim == SvalStatistic_Record.FastAverageSequence);
            }
            if (m_svalStatistic.Any((i => i.ValOrLim == SvalStatistic_Record.SlowAverageSequence)))
            {
                m_svalStatistic.RemoveAll(i => i.ValOrLim == SvalStatistic_Record.SlowAverageSequence);
            }
            if (m_svalStatistic.Any((i => i.ValOrLim == 5)))
            {
                m_svalStatistic.RemoveAll(i => i.ValOrLim == 5);
            }

            // New records are collected in a separate list and appended after the loop, because
            // adding to m_svalStatistic while enumerating it would throw
            // InvalidOperationException.
            var averages = new List<SvalStatistic_Record>();
            foreach (var record  in m_svalStatistic)
            {
                // The second pass walks every value record in list order again, including those
                // used for run-in, so the averages follow the list's record order.
                if (record.ValOrLim == SvalStatistic_Record.ValSequence )
                {
                    float fastAver = 0;
                    float slowAver = 0;
                    if (m_svalStatParameters.ShowFastAverage)
                    {
                        fastAver = fastAverager.NextAverage((float)record.Value);

                        var averRecord = new SvalStatistic_Record(record.Index, record.Time, record.ValueDescriptor, SvalStatistic_Record.FastAverageSequence,
                            Base.LangResources.LangResource.SingleValueStatistics_FastAverage, record.Serial, fastAver, record.IsTimeOfSerial);
                        averages.Add(averRecord);
                    }
                    if (m_svalStatParameters.ShowSlowAverage)
                    {
                        slowAver = slowAverager.NextAverage((float)record.Value);

                        var averRecord = new SvalStatistic_Record(record.Index, record.Time, record.ValueDescriptor, SvalStatistic_Record.SlowAverageSequence,
                            Base.LangResources.LangResource.SingleValueStatistics_SlowAverage, record.Serial, slowAver, record.IsTimeOfSerial);
                        averages.Add(averRecord);
                    }
                    // A difference record is written only when all three flags are on and the gap
                    // exceeds trendDelta, so this curve has gaps. Fast 52.3, slow 50.8 and delta 1
                    // give 1.5 > 1, so a record with value 1.5 is added.
                    if (m_svalStatParameters.ShowFastAverage && m_svalStatParameters.ShowSlowAverage &&
                        m_svalStatParameters.ShowDiffAverage &&
                        Math.Abs(fastAver - slowAver) > trendDelta)
                    {
                        var difAver = Math.Abs(fastAver - slowAver);
                        var trendRecord = new SvalStatistic_Record(record.Index, record.Time, record.ValueDescriptor, 5,
                            Base.LangResources.LangResource.SingleValueStatistics_AverageDiff, record.Serial, difAver, record.IsTimeOfSerial);
                        averages.Add(trendRecord);
                    }
                }
            }
            m_svalStatistic.AddRange(averages);
        }


        /// <summary>
        /// when a valid extra limit number is available, this model will be used to draw it as curve
        /// </summary>
        private void AddExtraLimitCurve()
        {
            // With ShowExtraLimit off, any extra-limit records already in the list are left in
            // place.
            if (m_svalStatParameters.ShowExtraLimit)
            {
                if (m_svalStatistic.Any((i => i.ValOrLim == SvalStatistic_Record.ExtralimSequence)))
                {
                    m_svalStatistic.RemoveAll(i => i.ValOrLim == SvalStatistic_Record.ExtralimSequence);
                }
                List<SvalStatistic_Record> extra = new List<SvalStatistic_Record>();
                foreach (SvalStatistic_Record record in m_svalStatistic)
                {
                    // One constant-valued record is added per value record, sharing its index,
                    // time and serial, so the extra limit draws as a flat line over the same x
                    // positions.
                    if (record.ValOrLim == SvalStatistic_Record.ValSequence)
                    {
                        var extraLimitRecord = new SvalStatistic_Record(record.Index, record.Time, record.ValueDescriptor, SvalStatistic_Record.ExtralimSequence,
                            Base.LangResources.LangResource.SingleValueStatistics_ExtraLimit, record.Serial, m_svalStatParameters.ExtraLimit, record.IsTimeOfSerial);
                        extra.Add(extraLimitRecord);
                    }
                }
                // Appended after the loop for the same reason as in AddAverageAndTrend: the list
                // cannot be changed while it is being enumerated.
                m_svalStatistic.AddRange(extra);
            }
        }
        private static double SampleGaussian(Random random, double mean, double stddev)
        {
            // The method requires sampling from a uniform random of (0,1]
            // but Random.NextDouble() returns a sample of [0,1).
            double x1 = 1 - random.NextDouble();
            // Together with x1 this feeds the Box–Muller transform. Keeping x1 in (0,1] keeps
            // Math.Log(x1) finite.
            double x2 = 1 - random.NextDouble();

            double y1 = Math.Sqrt(-2.0 * Math.Log(x1)) * Math.Cos(2.0 * Math.PI * x2);
            // y1 is a standard normal sample, scaled and shifted here. The caller passes mean 50
            // and stddev 3, so most values fall between 41 and 59.
            return y1 * stddev + mean;
        }

    }

}
