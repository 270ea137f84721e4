using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Quavoria.Project;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Mvvm.WPF.View;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Helpers shared by the container view models, the data view models and the views: handling
    /// of the stored selections, dialogs, files and localized texts.
    /// </summary>
    public static class Utility
    {
        #region Selections

        /// <summary>
        /// Writes the container's selections to their store.
        /// </summary>
        public static void SaveViewModelSelection(ContainerViewModel containerViewModel)
        {
            containerViewModel.Serialize(ThematicModelSerialization.None);
        }

        /// <summary>
        /// Adds a copy of the given selection under a new name and returns it. A selection with
        /// the same name and line is replaced.
        /// </summary>
        public static ThematicViewModel NewViewModelSelection(ThematicViewModel thematicViewModel, string name, ContainerViewModel containerViewModel, PropertyChangedEventHandler eventHandler)
        {
            ThematicViewModel newViewModel = thematicViewModel.MakeCopy(name);
            newViewModel.Line = thematicViewModel.Line;
            newViewModel.AttachPropertyChangedEventHandler(eventHandler);
            containerViewModel.AddViewModel(newViewModel);
            return newViewModel;
        }

        /// <summary>
        /// Removes the selection from the container; its changes no longer reach the container.
        /// </summary>
        public static void RemoveViewModelSelection(ThematicViewModel thematicViewModel, ContainerViewModel containerViewModel, PropertyChangedEventHandler eventHandler)
        {
            thematicViewModel.DetachPropertyChangedEventHandler(eventHandler);
            containerViewModel.RemoveViewModel(thematicViewModel.DisplayName, thematicViewModel.Line.Name);
        }

        /// <summary>
        /// Replaces the selection by a new default model of the given type under the same name and
        /// returns its view model. Without a line the selection's own line is kept.
        /// </summary>
        public static ThematicViewModel ResetSelection2Default(ContainerViewModel containerViewModel, ThematicViewModel thematicViewModel, ThematicModelType thematicModelType, FMLine line, string dbConnectionString, DataSet idNameTables, PropertyChangedEventHandler eventHandler)
        {
            FMLine selectionLine = line ?? thematicViewModel.Line;
            ThematicViewModel defaultViewModel = CreateThematicViewModel(CreateThematicModel(thematicModelType, thematicViewModel.DisplayName, selectionLine, dbConnectionString));
            defaultViewModel.Line = selectionLine;
            defaultViewModel.Initialize(idNameTables);
            defaultViewModel.PostInitialize();

            // The old entry is removed by name and line before the new one is added, so the
            // container model holds exactly one of them.
            thematicViewModel.DetachPropertyChangedEventHandler(eventHandler);
            containerViewModel.RemoveViewModel(thematicViewModel.DisplayName, thematicViewModel.Line.Name);
            containerViewModel.AddViewModel(defaultViewModel);
            defaultViewModel.AttachPropertyChangedEventHandler(eventHandler);

            return defaultViewModel;
        }

        /// <summary>
        /// Resets the selection in place: every filter is switched off.
        /// </summary>
        public static void ResetViewModelSelection(ThematicViewModel thematicViewModel)
        {
            foreach (QueryObjectViewModel queryObjectViewModel in thematicViewModel.QueryObjectViewModels)
            {
                queryObjectViewModel.IsActive = false;
            }
        }

        /// <summary>
        /// Adds a default selection of the given type with the given name, if the container holds
        /// none of that name yet. The caller initializes it together with the stored selections.
        /// </summary>
        public static void CreateDefaultModel(ContainerViewModel containerViewModel, string name, ThematicModelType thematicModelType, FMLine line, string dbConnectionString)
        {
            if (containerViewModel.ThematicViewModels.Any(i => i.DisplayName == name))
            {
                return;
            }

            containerViewModel.AddViewModel(CreateThematicViewModel(CreateThematicModel(thematicModelType, name, line, dbConnectionString)));
        }

        /// <summary>
        /// Picks the selection a container starts with once it is initialized. A selection handed
        /// over from another tab is taken as it is; one opened from another kind of view
        /// (externalTrigger) is shown without being stored among this container's selections.
        /// Otherwise the selection to be triggered, the one stored last, "Default" or the first
        /// one is picked. Returns null for an empty container.
        /// </summary>
        public static ThematicViewModel PostInitializeThematicViewModel(ContainerViewModel containerViewModel, ThematicViewModel transferedViewModel, bool externalTrigger, PropertyChangedEventHandler eventHandler = null)
        {
            if (transferedViewModel != null)
            {
                if (eventHandler != null)
                {
                    transferedViewModel.AttachPropertyChangedEventHandler(eventHandler);
                }
                transferedViewModel.PostInitialize();

                if (!externalTrigger)
                {
                    containerViewModel.AddViewModel(transferedViewModel);
                }
                return transferedViewModel;
            }

            ObservableCollection<ThematicViewModel> viewModels = containerViewModel.ThematicViewModels;
            return viewModels.FirstOrDefault(i => i.ToBeTriggered)
                ?? viewModels.FirstOrDefault(i => i.IsStoredLast)
                ?? viewModels.FirstOrDefault(i => i.DisplayName == "Default")
                ?? viewModels.FirstOrDefault();
        }

        /// <summary>
        /// Collapses or expands the filter boxes of every selection of the container.
        /// </summary>
        public static void CollapseQueryObjectViews(bool collapse, ContainerViewModel containerViewModel)
        {
            // The container is null until its background initialization has completed.
            if (containerViewModel == null)
            {
                return;
            }

            foreach (ThematicViewModel thematicViewModel in containerViewModel.ThematicViewModels.Where(i => i.QueryObjectViewModels != null))
            {
                foreach (QueryObjectViewModel queryObjectViewModel in thematicViewModel.QueryObjectViewModels)
                {
                    queryObjectViewModel.IsMenuExpanded = !collapse;
                }
            }
        }

        /// <summary>
        /// Opens a copy of the selection in a new tab of the given type, which loads its data at
        /// once.
        /// </summary>
        public static void OpenInNewTab(ThematicViewModel thematicViewModel, ThematicModelType thematicModelType)
        {
            ThematicViewModel transferedViewModel = thematicViewModel.MakeCopy(thematicViewModel.DisplayName);
            transferedViewModel.Line = thematicViewModel.Line;

            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", new SortedList<string, object>
            {
                { "ThematicModelType", thematicModelType },
                { "TransferedThematicViewModel", transferedViewModel },
                { "TransferedLoadData", true }
            });
        }

        /// <summary>
        /// Builds a new model of the given type. The connection string goes to the database the
        /// model reads from.
        /// </summary>
        private static ThematicModel CreateThematicModel(ThematicModelType thematicModelType, string name, FMLine line, string dbConnectionString)
        {
            switch (thematicModelType)
            {
                case ThematicModelType.RejectMessages:
                case ThematicModelType.AllTests:
                case ThematicModelType.SerialNumber:
                    return new RejectMessagesModel(name, line, dbConnectionString, thematicModelType);
                case ThematicModelType.TopNRejects:
                    return new TopNRejectsModel(name, line, dbConnectionString);
                case ThematicModelType.TestResultCount:
                    return new TestResultCountModel(name, line, dbConnectionString);
                case ThematicModelType.RejectsByShift:
                    return new RejectsByShiftModel(name, line, dbConnectionString);
                case ThematicModelType.SingleValueStatisticsTable:
                    return new SingleValueStatisticsTableModel(name, line, dbConnectionString);
                case ThematicModelType.SingleValueStatisticsBoxplot:
                    return new SingleValueStatisticsBoxplotModel(name, line, dbConnectionString);
                case ThematicModelType.SingleValueStatisticsTimeSeries:
                    return new SingleValueStatisticsTimeSeriesModel(name, line, dbConnectionString);
                case ThematicModelType.ResultHistoryCount:
                    return new ResultHistoryCountModel(name, line, dbConnectionString);
                case ThematicModelType.ResultHistoryRejects:
                    return new ResultHistoryRejectsModel(name, line, dbConnectionString);
                case ThematicModelType.CurrentRejects:
                    return new CurrentRejectsModel(name, line);
                case ThematicModelType.LinesActivity:
                    return new LinesActivityModel(name, line);
                case ThematicModelType.DatabaseMonitoring:
                    return new DatabaseMonitoringModel(name, line);
                default:
                    throw new ArgumentOutOfRangeException(nameof(thematicModelType), thematicModelType, null);
            }
        }

        /// <summary>
        /// Wraps a model in its view model, using the container's own model-to-view-model mapping
        /// through a container holding only this model.
        /// </summary>
        private static ThematicViewModel CreateThematicViewModel(ThematicModel thematicModel)
        {
            ContainerModel containerModel = new ContainerModel();
            containerModel.AddToModels(thematicModel);
            return new ContainerViewModel(containerModel, thematicModel.SelectedLine).ThematicViewModels.First();
        }

        #endregion Selections

        #region Web API

        /// <summary>
        /// Cancels the running request. A remote request can only be cancelled by a Web API that
        /// has the feature; otherwise the user is told which version is needed.
        /// </summary>
        public static void CancelWebApiCommand(CommonAppWorkspace commonAppWorkspace, IWindowFactory windowFactory, bool isLocal)
        {
            if (!isLocal && !Features.AvailableForCurrentWebApi(GenericFeature.CancelRequest))
            {
                var version = Features.GetVersionByFeature(GenericFeature.CancelRequest);
                string message = LangResource.CommandDelegation_CommandIncompatibleWithWebApi + " " + (version == null ? "" : version.ToString());
                windowFactory.CreateNewWindow(new SortedList<string, object> { { "Msg", message }, { "MsgType", UiMessage.eType.Warning }, { "MsgBoxType", MessageBoxType.Ok } });
                return;
            }

            commonAppWorkspace.DbManager.CancellationService.Cancel();
        }

        /// <summary>
        /// Turns the error of a background operation into the text and type shown to the user.
        /// The outcomes the Web API communicator reports as information or warning keep their
        /// text and weight; any other error is reported with the failed operation.
        /// </summary>
        public static string CheckErrorMessage(string operation, string errorMessage, out UiMessage.eType messageType)
        {
            if (errorMessage == LangResource.WebApiCommunicator_RequestCanceled
                || errorMessage == LangResource.WebApiCommunicator_Values_NoData
                || errorMessage == LangResource.WebApiCommunicator_UserSpecificFactoryModel_NoLines
                || errorMessage == LangResource.WebApiCommunicator_File_InvalidFileSignature)
            {
                messageType = UiMessage.eType.Info;
                return errorMessage;
            }

            if (errorMessage == LangResource.WebApiCommunicator_FileNotFound)
            {
                messageType = UiMessage.eType.Warning;
                return errorMessage;
            }

            messageType = UiMessage.eType.Error;
            return LangResources.LangResources.General_BgwExceptionPart1 + " '" + operation + "' " + LangResources.LangResources.General_BgwExceptionPart2 + ": " + errorMessage;
        }

        #endregion Web API

        #region Dialogs and Files

        /// <summary>
        /// Opens a file with the given program, or with the program Windows associates with it
        /// when none is configured.
        /// </summary>
        public static void OpenFile(string exePath, string file)
        {
            try
            {
                if (string.IsNullOrEmpty(exePath))
                {
                    Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
                }
                else
                {
                    Process.Start(exePath, "\"" + file + "\"");
                }
            }
            catch (Exception e)
            {
                UiMessage.Display(e.Message, e.Message, UiMessage.eType.Error);
            }
        }

        /// <summary>
        /// Lets the user pick a file. Returns an empty string when the dialog is cancelled.
        /// </summary>
        public static string PickFile(string defaultExtension, string filter)
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = defaultExtension,
                Filter = filter
            };

            return dlg.ShowDialog() == true ? dlg.FileName : "";
        }

        /// <summary>
        /// Writes the selection's report data to a csv file chosen by the user.
        /// </summary>
        public static void Export2Csv(ThematicViewModel thematicViewModel)
        {
            try
            {
                var dlg = new SaveFileDialog
                {
                    FileName = "CsvExport",
                    DefaultExt = ".csv",
                    Filter = "Csv files (.csv)|*.csv"
                };

                if (dlg.ShowDialog() == true)
                {
                    thematicViewModel.ExportData(dlg.FileName);
                    UiMessage.Display(LangResources.LangResources.ViewGeneral_ExportSuccess, UiMessage.eType.Info);
                }
            }
            catch (Exception e)
            {
                string msg = LangResources.LangResources.ViewGeneral_ExportFailure + e.Message;
                UiMessage.Display(msg, msg, UiMessage.eType.Error);
            }
        }

        /// <summary>
        /// Asks for the password in the login window. True when the right one was entered.
        /// </summary>
        public static bool OpenLogin(string message, string password)
        {
            var loginWindow = new LoginWindow(message, password) { Owner = Application.Current?.MainWindow };
            loginWindow.ShowDialog();
            return loginWindow.boolLogin;
        }

        /// <summary>
        /// Shows what the executed database commands did, one line per command.
        /// </summary>
        public static MessageBoxResult ShowResultDialog(List<SqlCommandObject> commandObjects)
        {
            var sb = new StringBuilder();
            foreach (SqlCommandObject commandObject in commandObjects)
            {
                string noResults = "", noResultsCause = "", oneResult = "", multipleResults = "";
                switch (commandObject.CommandType)
                {
                    case SqlCommandType.Insert:
                        noResults = LangResources.LangResources.ViewGeneral_InsertNoResults;
                        noResultsCause = LangResources.LangResources.ViewGeneral_InsertNoResultsCause;
                        oneResult = LangResources.LangResources.ViewGeneral_InsertOneResult;
                        multipleResults = LangResources.LangResources.ViewGeneral_InsertMultipleResults;
                        break;
                    case SqlCommandType.Update:
                        noResults = LangResources.LangResources.ViewGeneral_UpdateNoResults;
                        noResultsCause = LangResources.LangResources.ViewGeneral_UpdateNoResultsCause;
                        oneResult = LangResources.LangResources.ViewGeneral_UpdateOneResult;
                        multipleResults = LangResources.LangResources.ViewGeneral_UpdateMultipleResults;
                        break;
                    case SqlCommandType.Delete:
                        noResults = LangResources.LangResources.ViewGeneral_DeletionNoResults;
                        noResultsCause = LangResources.LangResources.ViewGeneral_DeletionNoResultsCause;
                        oneResult = LangResources.LangResources.ViewGeneral_DeletionOneResult;
                        multipleResults = LangResources.LangResources.ViewGeneral_DeletionMultipleResults;
                        break;
                }

                string result = commandObject.Result == 0 ? noResults + " " + noResultsCause
                    : commandObject.Result == 1 ? oneResult
                    : commandObject.Result + " " + multipleResults;
                sb.AppendLine(commandObject.Table + ": " + result + (string.IsNullOrEmpty(commandObject.Message) ? "" : " " + commandObject.Message));
            }

            return MessageBox.Show(sb.ToString(), LangResources.LangResources.ViewGeneral_UpdateTableInfo1, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Shows what the pending database operations would do and asks whether to run them.
        /// </summary>
        public static MessageBoxResult ShowResultDialog(List<SqlDmlOperation> dmlOperations)
        {
            var sb = new StringBuilder();
            foreach (SqlDmlOperation dmlOperation in dmlOperations)
            {
                string operation = dmlOperation.CommandType == SqlCommandType.Insert ? LangResources.LangResources.ViewGeneral_DmlInsert
                    : dmlOperation.CommandType == SqlCommandType.Delete ? LangResources.LangResources.ViewGeneral_DmlDelete
                    : LangResources.LangResources.ViewGeneral_DmlUpdate;
                sb.AppendLine(operation + " " + dmlOperation.TableName + ": "
                    + LangResources.LangResources.ViewGeneral_DmlAffectedRows + " " + dmlOperation.AffectedRows + ", "
                    + LangResources.LangResources.ViewGeneral_DmlDuration + " " + dmlOperation.Duration.ToString(CultureInfo.CurrentCulture));
            }
            sb.AppendLine();
            sb.Append(LangResources.LangResources.ViewGeneral_DmlOperationContinue);

            return MessageBox.Show(sb.ToString(), LangResources.LangResources.ViewGeneral_UpdateTableInfo1, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        #endregion Dialogs and Files

        #region Database Connection Files

        /// <summary>
        /// Takes the result database connection of the line from a .rdci file picked by the user.
        /// </summary>
        public static void FileDialogImportDbConnection(IFileSerializationService fileSerializationService, FMLine line)
        {
            var dlg = new OpenFileDialog
            {
                Title = LangResources.LangResources.ViewGeneral_ImportDbConnectionInfo,
                DefaultExt = ".rdci",
                Filter = "Database connection (.rdci)|*.rdci"
            };

            if (dlg.ShowDialog() == true)
            {
                ImportDbConnection(fileSerializationService, dlg.FileName, line);
            }
        }

        /// <summary>
        /// Writes the result database connection of the line to a .rdci file chosen by the user.
        /// </summary>
        public static void FileDialogExportDbConnection(IFileSerializationService fileSerializationService, FMLine line)
        {
            var dlg = new SaveFileDialog
            {
                Title = LangResources.LangResources.ViewGeneral_ExportDbConnectionInfo,
                FileName = line.Name,
                DefaultExt = ".rdci",
                Filter = "Database connection (.rdci)|*.rdci"
            };

            if (dlg.ShowDialog() == true)
            {
                fileSerializationService.Write(line.ResultDb, dlg.FileName);
            }
        }

        /// <summary>
        /// Copies the connection settings of a .rdci file into the line's result database; the
        /// line name and database type stay the line's own.
        /// </summary>
        public static void ImportDbConnection(IFileSerializationService fileSerializationService, string path, FMLine line)
        {
            FMSqlDb sqlDb = fileSerializationService.Read<FMSqlDb>(path);

            line.ResultDb.Name = sqlDb.Name;
            line.ResultDb.Server = sqlDb.Server;
            line.ResultDb.User = sqlDb.User;
            line.ResultDb.Password = sqlDb.Password;
            line.ResultDb.UseWindowsAuthentication = sqlDb.UseWindowsAuthentication;
            line.ResultDb.UseEncryption = sqlDb.UseEncryption;
            line.ResultDb.ConnectTimeout = sqlDb.ConnectTimeout;
        }

        #endregion Database Connection Files

        #region Id Name Tables

        /// <summary>
        /// Enables every item of the id/name filters.
        /// </summary>
        public static void SetIdNameTableItemsIsEnabled(IEnumerable<QueryObjectViewModel> queryObjectViewModels)
        {
            foreach (IdNameTableQueryObjectViewModel idNameViewModel in GetIdNameTableViewModels(queryObjectViewModels))
            {
                foreach (IdNameTableItemViewModel item in idNameViewModel.Items)
                {
                    item.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Enables the items of each id/name filter whose id or name is among the distinct values
        /// of its column. The set holds one table per column, named after the column, with the
        /// values in its first column; a filter without a table keeps all items enabled.
        /// </summary>
        public static void UpdateIdNameTableItemsIsEnabled(IEnumerable<QueryObjectViewModel> queryObjectViewModels, DataSet distinctColumnSet)
        {
            foreach (IdNameTableQueryObjectViewModel idNameViewModel in GetIdNameTableViewModels(queryObjectViewModels))
            {
                if (!distinctColumnSet.Tables.Contains(idNameViewModel.SubKey))
                {
                    foreach (IdNameTableItemViewModel item in idNameViewModel.Items)
                    {
                        item.IsEnabled = true;
                    }
                    continue;
                }

                var values = new HashSet<string>(distinctColumnSet.Tables[idNameViewModel.SubKey].AsEnumerable().Select(row => row[0].ToString()));
                foreach (IdNameTableItemViewModel item in idNameViewModel.Items)
                {
                    item.IsEnabled = values.Contains(item.Id.ToString()) || values.Contains(item.Name);
                }
            }
        }

        /// <summary>
        /// Enables the items of the instrument, parameter, location, mode and instance filters
        /// that occur in the protocol cross reference together with the selections of the other
        /// active filters. The filter just changed is left as it is.
        /// </summary>
        public static void UpdateQuinterIsEnabled(IEnumerable<QueryObjectViewModel> queryObjectViewModels, DataTable protocolCrossReference, IdNameTableQueryObjectViewModel changedViewModel)
        {
            var columns = new Dictionary<QueryObjectTarget, string>
            {
                { QueryObjectTarget.Instrument, "FkInstrument" },
                { QueryObjectTarget.Parameter, "FkParam" },
                { QueryObjectTarget.Location, "FkLocation" },
                { QueryObjectTarget.Mode, "FkMode" },
                { QueryObjectTarget.Instance, "FkInstance" }
            };
            List<IdNameTableQueryObjectViewModel> quinter = GetIdNameTableViewModels(queryObjectViewModels).Where(i => columns.ContainsKey(i.Target)).ToList();

            foreach (IdNameTableQueryObjectViewModel idNameViewModel in quinter.Where(i => i != changedViewModel))
            {
                IEnumerable<DataRow> rows = protocolCrossReference.AsEnumerable();
                // Only active filters with a concrete selection narrow the rows; "*" selects all.
                foreach (IdNameTableQueryObjectViewModel other in quinter.Where(i => i != idNameViewModel && i.IsActive && i.SelectedItems.Count > 0 && !i.SelectedItems.Any(s => s.Name == "*")))
                {
                    var selectedIds = new HashSet<string>(other.SelectedItems.Select(s => s.Id.ToString()));
                    string otherColumn = columns[other.Target];
                    rows = rows.Where(row => selectedIds.Contains(row[otherColumn].ToString()));
                }

                var ids = new HashSet<string>(rows.Select(row => row[columns[idNameViewModel.Target]].ToString()));
                foreach (IdNameTableItemViewModel item in idNameViewModel.Items)
                {
                    item.IsEnabled = item.Name == "*" || ids.Contains(item.Id.ToString());
                }
            }
        }

        /// <summary>
        /// The id/name filters among the given view models, including those inside filter
        /// containers.
        /// </summary>
        private static IEnumerable<IdNameTableQueryObjectViewModel> GetIdNameTableViewModels(IEnumerable<QueryObjectViewModel> queryObjectViewModels)
        {
            return queryObjectViewModels
                .SelectMany(i => i is QueryObjectContainerViewModel container ? container.QueryObjectViewModels : new ObservableCollection<QueryObjectViewModel> { i })
                .OfType<IdNameTableQueryObjectViewModel>();
        }

        #endregion Id Name Tables

        #region Other

        /// <summary>
        /// Looks a text up in this client's resources, then in the base resources. An unknown key
        /// gives null, so callers fall back to their own text.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            return LangResources.LangResources.ResourceManager.GetString(key, LangResources.LangResources.Culture)
                ?? LangResource.ResourceManager.GetString(key, LangResource.Culture);
        }

        /// <summary>
        /// Returns the nearest parent of the given type in the visual tree, or null.
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// True when the value is of the given type or converts to it.
        /// </summary>
        public static bool CheckIfDataTypesMatch(object value, Type dataType)
        {
            if (dataType.IsInstanceOfType(value))
            {
                return true;
            }

            try
            {
                Convert.ChangeType(value, dataType, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so the text can stand inside an SQL Server string literal.
        /// </summary>
        public static string CheckString4SQLServerCompatibility(string value)
        {
            return value.Replace("'", "''");
        }

        #endregion Other
    }
}
