/*
 * Backs a settings screen for the web API, the authentication service and the
 * request-serialization store, reading and writing their URLs and availability through the shared
 * CommonAppWorkspace. A test command calls TestApiConnection, which records the operation in
 * BgwOperation and starts the BackgroundWorker. Bgw_DoWork dispatches on that field to a wrapper
 * that blocks on the async test, and Bgw_RunWorkerCompleted unpacks the result into a success or
 * failure message window. SendConnectionTest does the probing and updates the matching
 * availability flag as a side effect. A test requested while the worker is busy is dropped.
 */
using Quavoria.Project;
using static Quavoria.Project.ConnectionStoreGeneral;
using Quavoria.UP.Base.Database;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using static Quavoria.Project.UiMessage;

namespace Quavoria.UP.Client.WPF.ViewModel
{
	////////////////////////////////////////////////////////////////////////////////
	public class WebApiSettingsViewModel : ViewModelBase
	{
		#region Constructors

		//----------------------------------------------------------------------------
		public WebApiSettingsViewModel(CommonAppWorkspace commonAppWorkspace)
		{
			AppWorkspace = commonAppWorkspace;
			messageWindowFactory = new MessageWindowFactory();

			// DoWork runs on a pool thread, while RunWorkerCompleted is raised through the
			// synchronization context captured by RunWorkerAsync, so on the UI thread when a
			// command starts the worker.
			BgWorker.DoWork += new DoWorkEventHandler(Bgw_DoWork);
			BgWorker.RunWorkerCompleted +=
				new RunWorkerCompletedEventHandler(Bgw_RunWorkerCompleted);
			BgWorker.WorkerSupportsCancellation = true;
		}
		#endregion

		#region Fields

		private RelayCommand _testWebApiCommand;
		private RelayCommand _testAuthenticationServiceCommand;
		private RelayCommand _testSerializationServiceCommand;
		private RelayCommand _toggleMenuCommand;
		private RelayCommand _editCommand;


		//----------------------------------------------------------------------------
		private readonly CommonAppWorkspace AppWorkspace;
		private readonly IWindowFactory messageWindowFactory =
			new MessageWindowFactory();
		private readonly BackgroundWorker BgWorker =
			new BackgroundWorker();
		/// <summary>
		/// Chooses which routine Bgw_DoWork runs and how Bgw_RunWorkerCompleted reads e.Result, so
		/// it must be set before RunWorkerAsync and must not change until completion.
		/// </summary>
		private BackgoundWorkerOperation BgwOperation;
		/// <summary>
		/// Results of the last test of each service; unlike WebApiAvailable, these are held only by
		/// this view model.
		/// </summary>
		private bool authenticationServiceAvailable;
		private bool serializationServiceAvailable;
		private bool startEnabled = true;
		private bool cancelEnabled;

		private bool isMenuExpanded;
		private bool isEnabled;

		#endregion

		#region Init Binding Properties
		/// <summary>
		/// The URL properties read and write the shared workspace directly, so edits are visible to
		/// every holder of that workspace; an equal value raises no change.
		/// </summary>
		public string WebApiUrl
		{
			get => AppWorkspace.WebApiServiceConnection;
			set
			{
				if (value == AppWorkspace.WebApiServiceConnection) return;

				AppWorkspace.WebApiServiceConnection = value;
				OnPropertyChanged("WebApiUrl");
			}
		}

		public string AuthenticationServiceUrl
		{
			get => AppWorkspace.AuthenticationServiceConnection;
			set
			{
				if (value == AppWorkspace.AuthenticationServiceConnection) return;

				AppWorkspace.AuthenticationServiceConnection = value;
				OnPropertyChanged("AuthenticationServiceUrl");
			}
		}

		/// <summary>
		/// Shows the database connection string when requests persist to a database, otherwise the
		/// service URL, so one field edits whichever store is active.
		/// </summary>
		public string SerializationServiceUrl
		{
			get
			{
				return AppWorkspace.WebApiRequestPersistanceType ==
					eConnectionType.Database ?
						AppWorkspace.SerializationDatabaseConnection :
						AppWorkspace.SerializationServiceConnection;
			}
			set
			{
				// A value equal to the active connection, or to the service connection in either
				// mode, is ignored without notification; otherwise only the active store's setting
				// is written.
				if (AppWorkspace.WebApiRequestPersistanceType ==
					eConnectionType.Database && value == AppWorkspace.SerializationDatabaseConnection)
					return;

				if (value == AppWorkspace.SerializationServiceConnection) return;

				if (AppWorkspace.WebApiRequestPersistanceType ==
					eConnectionType.Database)
					AppWorkspace.SerializationDatabaseConnection = value;
				else
					AppWorkspace.SerializationServiceConnection = value;

				OnPropertyChanged("SerializationServiceUrl");
			}
		}

		public bool WebApiAvailable
		{
			get => AppWorkspace.WebApiAvailable;
			// Has no equality check, so every assignment writes the workspace and raises a change,
			// even when the value is the same.
			set
			{
				AppWorkspace.WebApiAvailable = value;
				OnPropertyChanged("WebApiAvailable");
			}
		}

		public bool AuthenticationServiceAvailable
		{
			get => authenticationServiceAvailable;
			set
			{
				if (value == authenticationServiceAvailable) return;

				authenticationServiceAvailable = value;
				OnPropertyChanged("AuthenticationServiceAvailable");
			}
		}

		public bool SerializationServiceAvailable
		{
			get => serializationServiceAvailable;
			set
			{
				if (value == serializationServiceAvailable) return;

				serializationServiceAvailable = value;
				OnPropertyChanged("SerializationServiceAvailable");
			}
		}

		public bool StartEnabled
		{
			get => startEnabled;
			set
			{
				if (value == startEnabled) return;

				startEnabled = value;
				OnPropertyChanged("StartEnabled");
			}
		}

		public bool CancelEnabled
		{
			get => cancelEnabled;
			set
			{
				if (value == cancelEnabled) return;

				cancelEnabled = value;
				OnPropertyChanged("CancelEnabled");
			}
		}

		public bool IsMenuExpanded
		{
			get => isMenuExpanded;
			set
			{
				if (value == isMenuExpanded) return;

				isMenuExpanded = value;
				OnPropertyChanged("IsMenuExpanded");
			}
		}

		public bool IsEnabled
		{
			get => isEnabled;
			set
			{
				if (value == isEnabled) return;

				isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Computed from the workspace on each read, and no change notification is raised for it.
		/// </summary>
		public bool IsAuthenticationServiceUsed =>
			AppWorkspace.AuthenticatedByService();

		#endregion Init Binding Properties

		#region Commands

		/// <summary>
		/// Each command is created on first read and cached; the three test commands differ only in
		/// the service type they pass to TestApiConnection.
		/// </summary>
		public ICommand TestWebApiCommand
		{
			get
			{
				if (_testWebApiCommand == null)
				{
					_testWebApiCommand = new RelayCommand(
						param =>
						{
							TestApiConnection(WebServiceType.WebApi);
						}
						);
				}
				return _testWebApiCommand;
			}
		}

		public ICommand TestAuthenticationServiceCommand
		{
			get
			{
				if (_testAuthenticationServiceCommand == null)
				{
					_testAuthenticationServiceCommand =
						new RelayCommand(
							param =>
							{
								TestApiConnection(WebServiceType.AuthenticationService);
							}
							);
				}
				return _testAuthenticationServiceCommand;
			}
		}

		public ICommand TestSerializationServiceCommand
		{
			get
			{
				if (_testSerializationServiceCommand == null)
				{
					_testSerializationServiceCommand =
						new RelayCommand(
							param =>
							{
								TestApiConnection(WebServiceType.SerializationService);
							}
							);
				}
				return _testSerializationServiceCommand;
			}
		}

		public ICommand ToggleMenuCommand
		{
			get
			{
				if (_toggleMenuCommand == null)
				{
					_toggleMenuCommand =
						new RelayCommand(
							param =>
							{
								ToggleMenu();
							}
							);
				}
				return _toggleMenuCommand;
			}
		}

		public ICommand EditCommand
		{
			get
			{
				if (_editCommand == null)
				{
					_editCommand =
						new RelayCommand(
							param =>
							{
								EnableEdit();
							}
							);
				}
				return _editCommand;
			}
		}
		#endregion

		/// <summary>
		/// Every test runs even after a failure, but the result returned is the first failing one,
		/// or the last run when all succeed. If the web API fails, its error is returned and the
		/// later results are discarded; if it succeeds and serialization fails, the serialization
		/// error is returned.
		/// </summary>
		public async Task<CmdDelReturn> TestAllServiceConnections()
		{
			CmdDelReturn trackingVersionReturn =
				await SendConnectionTest(WebServiceType.WebApi);

			if (!trackingVersionReturn.IsException)
			{
				if (trackingVersionReturn.Value is XmlTransferObject xto)
				{
					// Only a successful web API answer that carries an XmlTransferObject publishes
					// its XML document to "WebApiVersion" subscribers.
					ApplicationCallback.CallDelegates("WebApiVersion", xto.XDoc);
				}

				trackingVersionReturn =
					await SendConnectionTest(WebServiceType.SerializationService);
			}
			else
			{
				await SendConnectionTest(WebServiceType.SerializationService);
			}

			// The authentication test runs only when authentication goes through the service and
			// its address differs from the serialization service URL, which is compared even when
			// requests persist to a database.
			if (AppWorkspace.AuthenticatedByService() &&
				AppWorkspace.SerializationServiceConnection !=
				AppWorkspace.AuthenticationServiceConnection)
			{
				if (!trackingVersionReturn.IsException)
				{
					trackingVersionReturn =
						await SendConnectionTest(WebServiceType.AuthenticationService);
				}
				else
				{
					await SendConnectionTest(WebServiceType.AuthenticationService);
				}
			}
			return trackingVersionReturn;
		}

		/// <summary>
		/// The exception flag is not checked here, so the version is published whenever the value
		/// is an XmlTransferObject. With the default Undefined, the communicator is still called
		/// but no availability flag changes.
		/// </summary>
		public async Task<CmdDelReturn> TestSingleServiceConnection
			(WebServiceType webServiceType = WebServiceType.Undefined)
		{
			CmdDelReturn resultReturn =
				await SendConnectionTest(webServiceType);

			if (webServiceType == WebServiceType.WebApi)
			{
				if (resultReturn.Value is XmlTransferObject xto)
				{
					ApplicationCallback.CallDelegates("WebApiVersion", xto.XDoc);
				}
			}
			return resultReturn;
		}

		/// <summary>
		/// Reads the last recorded WebApiAvailable flag without running a test and shows an error
		/// box only when it is false.
		/// </summary>
		public void TestConnectionMessageBox()
		{
			if (!WebApiAvailable)
			{
				SortedList<string, object> parameters =
					new SortedList<string, object>
					{
						{"Msg",
							LangResources.LangResources.General_WebServicesNotAvailable},
						{"MsgType",
							eType.Error},
						{"MsgBoxType",
							MessageBoxType.Ok}
					};

				messageWindowFactory.CreateNewWindow(parameters);
			}
		}
		#region Methods

		/// <summary>
		/// Callers get the raw CmdDelReturn, whose Value is an XmlTransferObject from a service or
		/// a DbLogin from a database test.
		/// </summary>
		private async Task<CmdDelReturn> SendConnectionTest
			(WebServiceType webServiceType = WebServiceType.Undefined)
		{
			CmdDelReturn cmdDelReturn =
				new CmdDelReturn();

			// With a Service persistence type the request store is tested as a web service, and
			// with Database it is tested as a database. For any other type nothing is tested and
			// an empty result comes back.
			if (webServiceType == WebServiceType.SerializationService)
			{
				if (AppWorkspace.WebApiRequestPersistanceType ==
					eConnectionType.Service)
				{
					cmdDelReturn =
						await WebApiCommunicator.SendConnectionTest(
								AppWorkspace,
								webServiceType);
					if (cmdDelReturn != null &&
						!cmdDelReturn.IsException &&
						cmdDelReturn.Value is XmlTransferObject)
					{
						SerializationServiceAvailable = true;
					}
					else
					{
						SerializationServiceAvailable = false;
					}
				}
				else if (AppWorkspace.WebApiRequestPersistanceType ==
					eConnectionType.Database)
				{
					// Points the workspace's shared DbManager at the serialization database, and
					// the manager keeps that connection string after the test.
					AppWorkspace.DbManager.SetConnectionString(
						AppWorkspace.SerializationDatabaseConnection);

					DbLogin dbLogin =
						AppWorkspace.DbManager.TestDatabaseConnection(3);

					// On success the DbLogin becomes the result value, which is why the completion
					// handler casts result[1] to DbLogin in Database mode.
					if (dbLogin.Success)
					{
						cmdDelReturn.Value =
							dbLogin;
						SerializationServiceAvailable = true;
					}
					else
					{
						SerializationServiceAvailable = false;
						// A failed database login is reported as a warning-level error in the
						// result rather than as an exception.
						cmdDelReturn.SetError(
							LangResource.WebApiCommunicator_SerializationDbConnectFailure,
							eType.Warning);
					}
				}
			}
			else
			{
				cmdDelReturn =
					await WebApiCommunicator.SendConnectionTest(
							AppWorkspace,
							webServiceType);

				// A service counts as available only when a result came back with no exception and
				// an XmlTransferObject value.
				bool available = false;
				if (cmdDelReturn != null &&
					!cmdDelReturn.IsException &&
					cmdDelReturn.Value is XmlTransferObject)
				{
					available = true;
				}

				if (webServiceType == WebServiceType.WebApi)
				{
					WebApiAvailable = available;
				}
				else if (webServiceType == WebServiceType.SerializationService)
				{
					SerializationServiceAvailable =
						available;
				}
				else if (webServiceType == WebServiceType.AuthenticationService)
				{
					AuthenticationServiceAvailable = available;
				}
			}
			return cmdDelReturn;
		}


		/// <summary>
		/// Only turns editing on, and repeated calls leave IsEnabled true.
		/// </summary>
		private void EnableEdit()
		{
			if (!IsEnabled)
			{
				IsEnabled = true;
			}
		}

		private void ToggleMenu()
		{
			IsMenuExpanded = !IsMenuExpanded;
		}

		/// <summary>
		/// The requested service type reaches Bgw_DoWork as e.Argument.
		/// </summary>
		private void TestApiConnection(WebServiceType webServiceType)
		{
			if (!BgWorker.IsBusy)
			{
				BgwOperation = BackgoundWorkerOperation.TestSingleServiceConnection;
				BgWorker.RunWorkerAsync(webServiceType);
			}
		}

		#region BackgroundWorker

		private void Bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			// IsBusy is true while the worker runs, so Start is disabled and Cancel enabled; these
			// setters raise their notifications from the worker thread.
			StartEnabled = !BgWorker.IsBusy;
			CancelEnabled = BgWorker.IsBusy;

			if (BgwOperation == BackgoundWorkerOperation.TestAllServiceConnections)
			{
				TestAllServiceConnectionsBGW(e);
			}
			if (BgwOperation == BackgoundWorkerOperation.TestSingleServiceConnection)
			{
				TestSingleServiceConnectionBGW(e);
			}
		}

		private void Bgw_RunWorkerCompleted(object sender,
			RunWorkerCompletedEventArgs e)
		{
			// An exception from the test arrives as the AggregateException thrown by .Result. It
			// is passed to UiMessage.Display and also shown in a window whose text and severity
			// come from Utility.CheckErrorMessage.
			if (e.Error != null)
			{
				UiMessage.Display(e.Error.Message,
					e.Error.Message, eType.Error);

				String errMsg = Utility.CheckErrorMessage(BgwOperation.ToString(),
					e.Error.Message, out eType msgType);

				SortedList<string, object> parameters =
					new SortedList<string, object>
					{
						{"Msg", errMsg},
						{"MsgType", msgType },
						{"MsgBoxType",
							MessageBoxType.Ok}
					};

				messageWindowFactory.CreateNewWindow(parameters);
			}
			else if (!e.Cancelled)
			{
				// Only single-service tests produce a message here, and a cancelled run goes
				// straight to resetting the buttons.
				if (BgwOperation == BackgoundWorkerOperation.TestSingleServiceConnection)
				{
					// Holds the [service type, value] pair packed by
					// TestSingleServiceConnectionBGW.
					object[] result = e.Result as object[];
					if (result != null)
					{
						bool serverResult = false;
						WebServiceType webServiceType = (WebServiceType)result[0];

						if (webServiceType == WebServiceType.WebApi)
						{
							if ((XmlTransferObject)result[1] != null)
							{
								serverResult = true;
							}
							else
							{
								serverResult = false;
							}
						}
						else if (webServiceType == WebServiceType.SerializationService)
						{
							if (AppWorkspace.WebApiRequestPersistanceType ==
								eConnectionType.Database)
							{
								// In Database mode the value is a DbLogin, and a null one leaves
								// serverResult false.
								DbLogin dbLogin = (DbLogin)result[1];

								if (dbLogin != null)
								{
									if (dbLogin.Success)
									{
										serverResult = true;
									}
									else
									{
										serverResult = false;
									}
								}
							}
							else if ((XmlTransferObject)result[1] != null)
							{
								serverResult = true;
							}
							else
							{
								serverResult = false;
							}
						}
						else if (webServiceType == WebServiceType.AuthenticationService)
						{
							// A value of any type other than XmlTransferObject counts as a
							// failure.
							serverResult = result[1] is XmlTransferObject;
						}

						if (serverResult)
						{
							SortedList<string, object> parameters =
								new SortedList<string, object>
								{
									{"Msg",
										LangResources.LangResources.WebApiSettings_ConnectSucess},
									{"MsgType",
										eType.Info},
									{"MsgBoxType",
										MessageBoxType.Ok}
								};

							messageWindowFactory.CreateNewWindow(parameters);
						}
						else
						{
							SortedList<string, object> parameters =
								new SortedList<string, object>
								{
										{"Msg",
											LangResources.LangResources.WebApiSettings_ConnectFailure},
										{"MsgType",
											eType.Error},
										{"MsgBoxType",
											MessageBoxType.Ok}
								};

							messageWindowFactory.CreateNewWindow(parameters);
						}

						if (webServiceType == WebServiceType.WebApi)
						{
							if ((XmlTransferObject)result[1] != null)
							{
								// Subscribers are notified with no payload, after the message
								// window has been created.
								ApplicationCallback.CallDelegates("TestWebApiConnection", null);
							}
						}
					}
				}
			}
			// IsBusy is already false when this event is raised, so Start is re-enabled and Cancel
			// disabled whatever the outcome.
			StartEnabled = !BgWorker.IsBusy;
			CancelEnabled = BgWorker.IsBusy;
		}

		private void TestAllServiceConnectionsBGW(DoWorkEventArgs e)
		{
			// Blocks the worker thread until the async tests finish, and stores the value unpacked
			// rather than as the pair the completion handler reads.
			CmdDelReturn resultReturn = TestAllServiceConnections().Result;
			e.Result = resultReturn.GetValue();
		}

		private void TestSingleServiceConnectionBGW(DoWorkEventArgs e)
		{
			WebServiceType webServiceType = (WebServiceType)e.Argument;
			CmdDelReturn resultReturn = TestSingleServiceConnection(webServiceType).Result;
			// Element 0 is the service type and element 1 the value, the layout that
			// Bgw_RunWorkerCompleted casts back.
			e.Result = new object[] { webServiceType, resultReturn.GetValue() };
		}
		#endregion
		#endregion
	}
}
