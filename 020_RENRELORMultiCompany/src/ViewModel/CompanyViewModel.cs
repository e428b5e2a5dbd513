using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using RENRELOR.MultiCompany.Business;
using RENRELOR.MultiCompany.Data;
using RENRELOR.MultiCompany.Entities;
using RENRELOR.MultiCompany.Utils;

namespace RENRELOR.MultiCompany.ViewModel
{
	/// <summary>
	/// The companies of the main window and the company being registered or edited by the wizard.
	/// A company's database settings live in its own settings file "&lt;Vat&gt;_&lt;CompanyId&gt;.ini" and its
	/// licence in "&lt;LicenceId&gt;.lic", both in the configuration folder, which the applications it opens
	/// are given (/IniFile=, /LicFile=).
	/// </summary>
	public class CompanyViewModel : BindableBase, IDataErrorInfo
	{
		private readonly MultiCompanyProvider _provider;
		private Company _company;
		private ServerConfigData _server;
		private bool _isNew;
		private bool _isSQLiteSelected;
		private bool _isSQLiteEnabled = true;
		private bool _isMySqlSelected = true;
		private string _licenceFile;
		private string _error;

		public event EventHandler RequestRefreshUI;
		public event EventHandler RequestReload;

		/// <summary>
		/// Brings the Companies database to its last version, renames the settings and licence files
		/// of the companies to the names above, and loads the companies in their display order.
		/// </summary>
		public CompanyViewModel()
		{
			var db = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, ServerInfoHandler.DataBaseName, ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
			db.Open();
			new MigrationManager(db).ApplyPendingMigrations();
			var migrator = new ConfigurationFileMigrator(new DatabaseHelperHandler(db));
			migrator.MigrateLicFiles();
			migrator.MigrateIniFiles();
			db.Close();

			_provider = new MultiCompanyProvider();
			Companies = new ObservableCollection<Company>(_provider.GetAll());
			ResetViewModel();
		}

		public ObservableCollection<Company> Companies { get; private set; }

		public Company Company
		{
			get { return _company; }
			set { _company = value; RaisePropertyChanged(nameof(Company)); }
		}

		public ServerConfigData Server
		{
			get { return _server; }
			set { _server = value; RaisePropertyChanged(nameof(Server)); }
		}

		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; RaisePropertyChanged(nameof(IsNew)); }
		}

		public bool IsSQLiteSelected
		{
			get { return _isSQLiteSelected; }
			set
			{
				_isSQLiteSelected = value;
				if (value)
					_isMySqlSelected = false;
				IsSqlConnectinTested = false;
				RaisePropertyChanged(nameof(IsSQLiteSelected));
				RaisePropertyChanged(nameof(IsMySqlSelected));
			}
		}

		public bool IsMySqlSelected
		{
			get { return _isMySqlSelected; }
			set
			{
				_isMySqlSelected = value;
				if (value)
					_isSQLiteSelected = false;
				IsSqlConnectinTested = false;
				RaisePropertyChanged(nameof(IsMySqlSelected));
				RaisePropertyChanged(nameof(IsSQLiteSelected));
			}
		}

		public bool IsSQLiteEnabled
		{
			get { return _isSQLiteEnabled; }
			set { _isSQLiteEnabled = value; RaisePropertyChanged(nameof(IsSQLiteEnabled)); }
		}

		/// <summary>Set by TestDatabaseConnection; a change of server type asks for a new test.</summary>
		public bool IsSqlConnectinTested { get; private set; }

		/// <summary>A new company: empty, with the product's default database settings.</summary>
		public void ResetViewModel()
		{
			IsNew = true;
			_licenceFile = null;
			Company = new Company();
			LoadDefaultServeInfo();
		}

		public void LoadDefaultServeInfo()
		{
			IniFile.LoadDefaultValues();
			SetServer(ReadIniFile());
		}

		/// <summary>The edited company's database settings, from its settings file (the defaults when it has none).</summary>
		public void LoadServerConfigFromIniFile()
		{
			if (!File.Exists(Constant.PathConfig + GetIniFileName(Company)))
			{
				LoadDefaultServeInfo();
				return;
			}
			SetServer(WithIniFile(Company, () => { IniFile.Load(); return ReadIniFile(); }));
		}

		/// <summary>
		/// Reads the chosen licence into a new company; the file is copied to the configuration folder
		/// when the company is saved. A licence that is not valid is refused.
		/// </summary>
		public void LoadCompanyInfoFromLicense(string file)
		{
			LicenceData licence = SolroMex.LoadToPreview(file);
			if (licence == null || !licence.ValidLicense)
			{
				MessageDispatcher.Show("A licença escolhida não é válida.", "Aviso", MessageButton.OK, MessageImage.Warning);
				return;
			}
			_licenceFile = file;
			Company = new Company(licence);
		}

		public void Reload()
		{
			RaisePropertyChanged(nameof(Server));
			RaisePropertyChanged(nameof(Company));
			RaisePropertyChanged(nameof(IsMySqlSelected));
			RaisePropertyChanged(nameof(IsSQLiteSelected));
		}

		/// <summary>Another company of the same licence on the same terminal number.</summary>
		public bool IsTerminalInUse(Company company)
		{
			return _provider.GetAll().Any(x => x.CompanyId != company.CompanyId && x.LicenseId == company.LicenseId && x.Terminal == company.Terminal);
		}

		public bool ValidateMySqliteConfiguration()
		{
			return new[] { "ServerName", "Port", "User", "Password", "DataBaseName", "Terminal" }.All(x => string.IsNullOrEmpty(this[x]));
		}

		public bool ValidateSqliteConfiguration()
		{
			return new[] { "DataBaseNameSQlLite", "Terminal" }.All(x => string.IsNullOrEmpty(this[x]));
		}

		public void TestDatabaseConnection()
		{
			if (IsSQLiteSelected)
				IsSqlConnectinTested = File.Exists(Server.DataBaseName);
			else
				IsSqlConnectinTested = ServerInfoHandler.TestingConnection(Server);

			if (IsSqlConnectinTested)
				MessageDispatcher.Show("Ligação efetuada com sucesso.", "Informação", MessageButton.OK, MessageImage.Information);
			else
				MessageDispatcher.Show("Falha ao testar a conexão. Verifique as configurações do servidor e tente novamente.", "Erro", MessageButton.OK, MessageImage.Error);
		}

		/// <summary>
		/// Stores the company, writes its settings file (and its licence, for a new one) and shows it
		/// among the companies. Refused when its terminal is taken.
		/// </summary>
		public bool Save()
		{
			try
			{
				if (IsTerminalInUse(Company))
				{
					MessageDispatcher.Show("O terminal inserido já está em uso.", "Aviso", MessageButton.OK, MessageImage.Warning);
					return false;
				}
				_provider.Save(Company, IsNew);

				WithIniFile(Company, () =>
				{
					IniFile.Load();
					IniFile.DbType = IsSQLiteSelected ? DatabaseType.SQLite : DatabaseType.MySql;
					IniFile.DbServer = Server.ServerName;
					IniFile.DbPort = Server.Port;
					IniFile.DbUser = Server.User;
					IniFile.DbPassword = Server.Password;
					IniFile.DbName = Server.DataBaseName;
					IniFile.Terminal = Company.Terminal;
					IniFile.Save();
					return true;
				});

				string licence = Constant.PathConfig + Company.LicenseId + ".lic";
				if (_licenceFile != null && !File.Exists(licence))
					File.Copy(_licenceFile, licence);

				if (IsNew)
					Companies.Add(Company);
				IsNew = false;
				RequestRefreshUI?.Invoke(this, EventArgs.Empty);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDispatcher.Show("Erro ao gravar a empresa: " + ex.Message, "Erro", MessageButton.OK, MessageImage.Error);
				return false;
			}
		}

		public bool DeleteCompany()
		{
			if (!_provider.Delete(Company))
				return false;
			if (File.Exists(Constant.PathConfig + GetIniFileName(Company)))
				File.Delete(Constant.PathConfig + GetIniFileName(Company));
			return true;
		}

		public void SaveCompanyDisplayOrder(Company company)
		{
			_provider.UpdateCompanyOrderInDb(company);
		}

		/// <summary>
		/// Runs the action of a company card's button on its company when the company uses that
		/// application.
		/// </summary>
		public void ExecuteCompanyAction(object sender, Func<Company, bool> isUsed, Action<Company> action)
		{
			var company = (sender as System.Windows.FrameworkElement)?.DataContext as Company;
			if (company == null)
				MessageDispatcher.Show("Nenhuma empresa selecionada", "Aviso", MessageButton.OK, MessageImage.Warning);
			else if (!isUsed(company))
				MessageDispatcher.Show("A aplicação não está ativa para esta empresa.", "Aviso", MessageButton.OK, MessageImage.Warning);
			else
				action(company);
		}

		public void ExecuteUseBackOffice(Company company)
		{
			StartApplication("RalnoRa.GC.exe", company, string.Empty);
		}

		/// <summary>Retail is the back office opened on its point-of-sale view.</summary>
		public void ExecuteUseRetail(Company company)
		{
			StartApplication("RalnoRa.GC.exe", company, " /pos");
		}

		public void ExecuteUseTouch(Company company)
		{
			StartApplication("xd.exe", company, string.Empty);
		}

		public string Error => _error;

		/// <summary>The checks of the wizard's editors, by their names.</summary>
		public string this[string columnName]
		{
			get
			{
				_error = null;
				switch (columnName)
				{
					case "fileLicense":
						if (string.IsNullOrEmpty(Company.LicenseId)) _error = "Necessário carregar a licença";
						break;
					case "ComercialName":
						if (string.IsNullOrEmpty(Company.CommercialName)) _error = "Necessário preencher o nome comercial";
						break;
					case "TaxNumer":
					case "Nif":
						if (string.IsNullOrEmpty(Company.Vat)) _error = "Necessário preencher o número de contribuinte";
						break;
					case "Email":
						if (!string.IsNullOrEmpty(Company.Email) && !Company.Email.Contains("@")) _error = "Email inválido";
						break;
					case "ServerName":
						if (string.IsNullOrEmpty(Server.ServerName)) _error = "Necessário preencher o Servidor";
						break;
					case "Port":
						if (Server.Port == 0) _error = "Necessário preencher a Porta";
						break;
					case "User":
						if (string.IsNullOrEmpty(Server.User)) _error = "Necessário preencher o Utilizador";
						break;
					case "Password":
						if (string.IsNullOrEmpty(Server.Password)) _error = "Necessário preencher a Senha";
						break;
					case "DataBaseName":
					case "DataBaseNameSQlLite":
						if (string.IsNullOrEmpty(Server.DataBaseName)) _error = "Necessário preencher a Base de Dados";
						break;
					case "Terminal":
						if (Company.Terminal < 1 || (Company.MaxTerminalNumber > 0 && Company.Terminal > Company.MaxTerminalNumber))
							_error = "O terminal deve estar entre 1 e " + Company.MaxTerminalNumber;
						break;
				}
				return _error;
			}
		}

		private void StartApplication(string exe, Company company, string extraArguments)
		{
			Process.Start(new ProcessStartInfo
			{
				FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe),
				Arguments = "/IniFile=" + GetIniFileName(company) + " /LicFile=" + company.LicenseId + ".lic" + extraArguments,
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
			});
		}

		private void SetServer(ServerConfigData server)
		{
			Server = server;
			if (server.ServerType == DatabaseType.SQLite)
				IsSQLiteSelected = true;
			else
				IsMySqlSelected = true;
			RequestReload?.Invoke(this, EventArgs.Empty);
		}

		private static ServerConfigData ReadIniFile()
		{
			return new ServerConfigData
			{
				ServerName = IniFile.DbServer,
				Port = IniFile.DbPort,
				User = IniFile.DbUser,
				Password = IniFile.DbPassword,
				DataBaseName = IniFile.DbName,
				Terminal = IniFile.Terminal,
				ServerType = IniFile.DbType
			};
		}

		private static string GetIniFileName(Company company)
		{
			return company.Vat + "_" + company.CompanyId + ".ini";
		}

		/// <summary>Runs a read or write of the settings with the company's file as the settings file.</summary>
		private static T WithIniFile<T>(Company company, Func<T> action)
		{
			string iniFile = Constant.IniFile;
			Constant.IniFile = GetIniFileName(company);
			try
			{
				return action();
			}
			finally
			{
				Constant.IniFile = iniFile;
			}
		}
	}
}
