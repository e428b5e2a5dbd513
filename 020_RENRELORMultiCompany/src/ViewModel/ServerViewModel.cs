/*
 * Backs the server settings form. It fills a ServerConfigData from the settings file or from
 * built-in defaults, validates the fields for the view, and tests a MySQL connection. On save it
 * writes the settings, runs the database setup in its own MainViewModel, and asks the view to open
 * the main form and close itself. Saving is refused until a connection test in this instance has
 * succeeded, and a waiting dialog, tracked through a shared CancellationTokenSource field, is
 * shown during testing and saving.
 */
using System;
using RENRELOR.MultiCompany.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RENRELOR.MultiCompany.Utils;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace RENRELOR.MultiCompany.ViewModel
{
	public class ServerViewModel : ViewModelBase, IDataErrorInfo
	{
		#region Atributos

		private ServerConfigData _server;
		private bool _isNew;
		/// <summary>
		/// Assigned only by TestingConnection, and SaveServerConfiguration stops while it is false;
		/// a later failed test sets it back to false.
		/// </summary>
		private bool _isConnectionTested;
		private bool _buttonTestVisible;
		private bool _isConfigFileExists;
		private bool _isConfigFileCreated;
		private CancellationTokenSource _cancelToken { get; set; }

        #endregion

        #region Atributos de Eventos

        public EventHandler<RoutedEventArgs> RequestOpenMainForm { get; set; }
		public EventHandler<RoutedEventArgs> RequestCloseForm { get; set; }
		#endregion

		#region Propriedades

		public ServerConfigData Server
		{
			get { return _server; }
			set
			{
				_server = value;
				RaisePropertyChanged(nameof(Server));

			}
		}

		public bool IsNew
		{
			get { return _isNew; }
			set
			{
				_isNew = value;
				// Setting IsNew also shows or hides the test button, and the button's notification
				// is raised first.
				IsButtonTestVisible = _isNew;
				RaisePropertyChanged(nameof(IsNew));
			}
		}

		public bool IsButtonTestVisible
		{
			get { return _buttonTestVisible; }
			set
			{
				_buttonTestVisible = value;
				RaisePropertyChanged(nameof(IsButtonTestVisible));
			}
		}

		public override Type ModelType => null;
		public override string Title => null;
		public override MenuGroups Menu => null;
		public override PresenterBase BasePresenter => null;
		public override object BaseModel => null;
		private string _error;

		public string Error => _error;

		/// <summary>
		/// The checked keys are "ServerName", "Port", "User", "Password" and "DataBase"; any other
		/// column returns null. Each call overwrites _error, so Error reports only the last column
		/// asked about.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				_error = null;

				if (columnName == "ServerName" && string.IsNullOrEmpty(_server.ServerName))
				{
					_error = $"Necessário preencher o Servidor";
				}
				if (columnName == "Port" && _server.Port == 0)
				{
					_error = $"Necessário preencher a Porta";
				}
				if (columnName == "User" && string.IsNullOrEmpty(_server.User))
				{
					_error = $"Necessário preencher o Utilizador";
				}
				if (columnName == "Password" && string.IsNullOrEmpty(_server.Password))
				{
					_error = $"Necessário preencher a Senha";
				}
				if (columnName == "DataBase" && string.IsNullOrEmpty(_server.DataBaseName))
				{
					_error = $"Necessário preencher a Base de Dados";
				}
				return _error;
			}
		}

        #endregion

        #region Metódos e Funções
        protected override bool CanExecute(CommandParameter param) => true;

        #endregion

        #region Construtores
        //Ao adicionar solicitado para criar novo Server
        public ServerViewModel(bool isNew = false)
		{
			// Assigns the field directly, so no IsNew notification is raised; the settings file is
			// read during construction.
			_isNew = isNew;
			IsButtonTestVisible = _isNew;
			_server = new ServerConfigData();
			MainViewModel = new MainViewModel();
			LoadInitialXmlConfigData();

		}		
		
		/// <summary>
		/// A call without arguments binds here rather than to the optional-parameter constructor;
		/// _isNew stays false, so the test button starts hidden.
		/// </summary>
		public ServerViewModel()
		{
			IsButtonTestVisible = _isNew;
			_server = new ServerConfigData();
			MainViewModel = new MainViewModel();
			LoadInitialXmlConfigData();			
		}

		#endregion

		#region Metódos e Funções
		/// <summary>
		/// Copies the cached settings, without IsActive, into the object being edited.
		/// </summary>
		private void LoadXmlConfigData()
		{
			_server.DataBaseName = ServerInfoHandler.DataBaseName;
			_server.ServerName = ServerInfoHandler.ServerName;
			_server.User = ServerInfoHandler.User;
			_server.Password = ServerInfoHandler.Password;
			_server.Port = ServerInfoHandler.Port;
		}
		#endregion

		public MainViewModel MainViewModel { get; set; }

        #region Metodos

		/// <summary>
		/// When no settings file exists, fixed defaults fill the form and nothing is written to
		/// disk; otherwise CheckConfigFile has just reloaded the file.
		/// </summary>
		public void LoadInitialXmlConfigData()
		{
				_isConfigFileExists = ServerInfoHandler.CheckConfigFile();
				if (!_isConfigFileExists)
				{
					_server.DataBaseName = "xd_system";
					_server.User = "root";
					_server.Password = "xd";
					_server.ServerName = "localhost";
					_server.Port = 3308;
				}
				else
				{
					LoadXmlConfigData();
				}

		}

		public void SaveServerConfiguration()
		{
			try
			{
				if (!_isConnectionTested)
				{
					MessageDispatcher.Dispatcher.Show("É necessário testar a conexão antes de prosseguir.", "Informação", MessageButton.OK, MessageImage.Warning);
					return;
				}

				_cancelToken = MessageDispatcher.ShowWaitingDialog("Testando a conexão com o servidor...", true);
				//Pág Principal não pode desativar
				_server.IsActive = true;
				// SaveToXml encrypts _server.Password in place, and LoadXmlConfigData below copies
				// the decrypted value back. A false result here means the write failed, not the
				// connection.
				if (!ServerInfoHandler.SaveServerConfigurations(_server))
                {
					MessageDispatcher.Dispatcher.Show("Erro ao efetuar ligação.", "Erro", MessageButton.OK, MessageImage.Error);
					return;
                }
				CancelAndDisposeToken();
				LoadXmlConfigData();
				// Uses the values just saved, since it reads ServerInfoHandler's static
				// properties, which SaveToXml reloaded.
				MainViewModel.InitializeDatabaseConnection();
				MainViewModel.RaiseDatabaseInitializationCompleted(MainViewModel.DatabaseEventArgs);

				// The main form opens and this one closes only when table creation reported
				// success; otherwise the form stays open.
				if (MainViewModel.DatabaseEventArgs.IsDatabaseCreated)
				{
					RequestOpenMainForm?.Invoke(null, null);
					RequestCloseForm?.Invoke(null, null);
				}
			}
			catch (Exception ex)
			{
				MessageDispatcher.Dispatcher.Show("Erro inesperado:\n" + ex.Message, "Erro", MessageButton.OK, MessageImage.Error);
			}
			finally
			{
				// Cancels and disposes whatever token source is stored.
				if (_cancelToken != null)
				{
					_cancelToken.Cancel();
					_cancelToken.Dispose();
				}
			}

		}

		/// <summary>
		/// Blocks the calling thread for four seconds before testing, then stores the result that
		/// gates saving.
		/// </summary>
		public void TestingConnection()
		{
			try
			{
				_cancelToken = MessageDispatcher.ShowWaitingDialog("Testando a conexão... ", true);
				System.Threading.Thread.Sleep(4000);
				_isConnectionTested = ServerInfoHandler.TestingConnection(_server);
				if (_isConnectionTested)
				{
					CancelAndDisposeToken();
					MessageDispatcher.Dispatcher.Show("Ligação efetuada com sucesso.", "Informação", MessageButton.OK, MessageImage.Information);
				}
				else
				{
					CancelAndDisposeToken();
					MessageDispatcher.Dispatcher.Show("Falha ao testar a conexão. Verifique as configurações do servidor e tente novamente.", "Erro", MessageButton.OK, MessageImage.Error);			
				}
			}

			catch (Exception ex)
			{
				MessageDispatcher.Dispatcher.Show(ex.Message, "Erro", MessageButton.OK, MessageImage.Error);
			}
			finally
			{
				CancelAndDisposeToken();
			}

		}

		/// <summary>
		/// Only cancels the source; disposal happens in SaveServerConfiguration's finally block.
		/// </summary>
		private void CancelAndDisposeToken()
		{
			if (_cancelToken != null)
			{
				_cancelToken?.Cancel();
			}
		}

		#endregion
	}
}
