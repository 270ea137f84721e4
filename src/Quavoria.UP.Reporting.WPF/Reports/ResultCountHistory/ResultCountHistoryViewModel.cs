/*
 * Backs the result-count history report by holding the data lists, filter entries, parameters,
 * status messages and report environment that a view reads through the getter interfaces. The
 * constructor loads sample data flagged as an example report and marks the update command ready,
 * so a view can draw at once. InsertData replaces lists and SetReportEnviroment overwrites
 * environment fields from a string dictionary and clears the example flag. UpdateReport then asks
 * the command to redraw. Zoom changes and view commands coming back from the view are published
 * through property-change notifications.
 */
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using System;
using System.Collections.Generic;



namespace Quavoria.UP.Reporting.WPF.Reports.ResultCountHistory
{
	public class ResultCountHistoryViewModel : ViewModelBase, IGetResultCountHistory, IGetFilterDocOds, IGetStatusMessageSv, IGetReportEnvironment, IGetResultHistoryParameters, IZoomChanged, IGetZoomSettings, IProcessViewCommand, IUpdateReportCommand
	{
		private List<ResultCountHistory_Record> m_rejects;
		private List<FilterDocOds_Record> m_filter;
		private ResultHistoryParameters m_parameters;	
		private List<StatusMessageSv> m_statusMessage;
		private ReportEnvironment m_reportEnvironment;
		private ViewCommand m_triggeredViewCommand;

        public List<ResultCountHistory_Record> GetResultCountHistory()
		{
			return m_rejects;
		}

		public ResultHistoryParameters GetParameters() 
		{
			return m_parameters;
		}

		public List<FilterDocOds_Record> GetFilterDocOds()
		{
			return m_filter;
		}
		
		public List<StatusMessageSv> GetStatusMessageSv() 
		{
			return m_statusMessage;
		}

		public ReportEnvironment GetReportEnvironment() 
		{
			return m_reportEnvironment;
		}

		public ZoomSettings GetZoomSettings()
		{
			return m_zoomSettings;
		}

		public void TriggerZoomChanged(ZoomSettings zoomSettings) 
		{
			// Goes through the property, not the field, so a ZoomSettings change notification is
			// raised.
			ZoomSettings = zoomSettings;
		}

		public void ProcessViewCommand(ViewCommand cmd) 
		{
			// The command is stored and announced before the switch. The switch's only case
			// returns, so every command ends the same way.
			TriggeredViewCommand = cmd;
			switch (cmd.Command)
			{
				case RepViewCommands.ShowSvAsTable:
			return;
							
			}	
		}
		
		public UpdateReportCommand GetUpdateReportCommand{get; set;}

		public ViewCommand TriggeredViewCommand
		{
            get 
			{
				return m_triggeredViewCommand;
			}
            set 
			{
				m_triggeredViewCommand = value;
				OnPropertyChanged("TriggeredViewCommand", false);
			}
		}
		/// <summary>
		/// PageWidth with 0 percent means no explicit zoom percentage.
		/// </summary>
		private ZoomSettings m_zoomSettings = new ZoomSettings(Base.Models.ZoomSetting.PageWidth, 0);
		public ZoomSettings ZoomSettings
		{
            get 
			{
				return m_zoomSettings;
			}
            set 
			{
				m_zoomSettings = value;
				OnPropertyChanged("ZoomSettings", false);
			}
		}		

		public ResultCountHistoryViewModel()
		{
			InsertTestData();
			GetUpdateReportCommand = new UpdateReportCommand();
			// Marking the data ready means a view draws the sample data on its first load.
			GetUpdateReportCommand.ReportDataReady = true;
		}

        public void UpdateReport()
        {
			GetUpdateReportCommand.UpdateReport();
        }

        /// <summary>
        /// Keys that are absent leave the matching field as it was. m_reportEnvironment must
        /// already exist, which the constructor's sample data ensures.
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
		{
			if (reportParameters.ContainsKey("LineName")) 
			{
				m_reportEnvironment.LineName = reportParameters["LineName"];
			}

			if (reportParameters.ContainsKey("Subtitle")) 
			{
				m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];
			}

			// A present but null value keeps the current logo.
			if (reportParameters.ContainsKey("QuavoriaReportLogo") && reportParameters["QuavoriaReportLogo"] != null) 
			{
				m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);
			}

			if (reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null) 
			{
				m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
            }
            else 
			{
				// Without a customer logo, the Quavoria logo fills both slots. This depends on
				// QuavoriaReportLogo being set above or by the sample data.
				m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;
			}

			// Clearing the flag makes a view treat the report as real data and show it.
			m_reportEnvironment.ExampleReport = false;

			if (reportParameters.ContainsKey("ShowClassification")) 
			{
				// Convert.ToBoolean accepts "True" or "false" in any case, returns false for null
				// and throws FormatException for other text.
				m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);
			}

			if (reportParameters.ContainsKey("Classification")) 
			{
				// The value is turned into a lookup key, e.g. "Secret" becomes
				// "Classification_Secret".
				m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
			}

			// Extra text is appended only when the classification is shown, e.g. "Internal" and
			// "Lab" give "Internal Lab".
			if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText")) 
			{
				m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];
			}

			// Assigned to the field directly, so no ZoomSettings change notification is raised
			// here.
			m_zoomSettings = zoomSettings;
		}

		
		/// <summary>
		/// Null arguments keep the previous values, so callers can update some lists without
		/// clearing the others.
		/// </summary>
		public void InsertData(List<ResultCountHistory_Record> reject_Records, List<FilterDocOds_Record> filterDocOds_Records, ResultHistoryParameters parameters, List<StatusMessageSv> statusMessageSvs = null)
		{	
			if (reject_Records != null) 
			{
				m_rejects = reject_Records;
			}

			if (parameters != null) 
			{
				m_parameters = parameters;
			}		

			if (filterDocOds_Records != null) 
			{
				m_filter = filterDocOds_Records;
			}

			if (statusMessageSvs != null) 
			{
				m_statusMessage = statusMessageSvs;
			}	
		}
		/// <summary>
		/// Loads eight history rows, two filter entries, empty parameters and status messages, and
		/// an environment flagged as ExampleReport with the same logo in both slots.
		/// </summary>
		private void InsertTestData()
		{
			m_rejects = new List<ResultCountHistory_Record>()
			{
				new ResultCountHistory_Record(200, 150, 50, 1, "KW1", 2021, 100f, 5f),
				new ResultCountHistory_Record(500, 475, 25, 2, "KW2", 2021, 100f, 5f),
				new ResultCountHistory_Record(750, 700, 50, 3, "KW3", 2021, 100f, 5f),
				new ResultCountHistory_Record(1000, 980, 20, 4, "KW4", 2021, 100f, 5f),
				new ResultCountHistory_Record(1200, 1150, 50, 5, "KW5", 2021, 100f, 5f),
				new ResultCountHistory_Record(1500, 1475, 25, 6, "KW6", 2021, 100f, 5f),
				new ResultCountHistory_Record(1750, 1700, 50, 7, "KW7", 2021, 100f, 5f),
				new ResultCountHistory_Record(2000, 1980, 20, 8, "KW8", 2021, 100f, 5f)
			};
		
			m_filter = new List<FilterDocOds_Record>() 
			{
				new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
				new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1)
			};

			m_parameters = new ResultHistoryParameters();

			m_statusMessage = new List<StatusMessageSv>();

			string luxLogo = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";

			m_reportEnvironment = new ReportEnvironment()
			{
				ExampleReport = true, 
				LineName = RepLangResource.RepLine + " A ", 
				SubtitleInfo = RepLangResource.RepLastN, 
				CustomerReportLogo = luxLogo, 
				QuavoriaReportLogo = luxLogo
			};
        }
    }
}
