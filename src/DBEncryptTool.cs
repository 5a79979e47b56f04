/*
 * Holds the program's entry point and process-wide settings, along with the workers that run an
 * encryption job or a decrypted-backup job over a list of databases. Main loads or creates the
 * settings file next to the executable before the form opens, so Startup.Config is set before any
 * handler reads it. EncryptionRunner checks, backs up and then encrypts each database by starting
 * the external executable that LocateEncryptTool found. DecryptionRunner opens each database's key
 * and writes an unencrypted backup. Both runners collect a report in Output and Errors and log it
 * when their loop ends, and UpdateChecker asks the update service whether a newer file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using NLog;
using DBEncryptTool;

internal static class Startup
{
	private static Logger logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Shared by the form, the runners and DatabaseManager. LoadSettings always leaves it non-null,
	/// even when reading or saving the file throws.
	/// </summary>
	internal static ApplicationSettings Config;

	private static string baseDirectory;

	private static string installationCommand;

	private static string installationParameters;

	private static string dbDefencePath;

	private static string dbDefenceEncryptCommand;

	public static string BaseDirectory
	{
		get
		{
			return baseDirectory;
		}
		set
		{
			baseDirectory = value;
		}
	}

	public static string InstallationCommand
	{
		get
		{
			return installationCommand;
		}
		set
		{
			installationCommand = value;
		}
	}

	public static string InstallationParameters
	{
		get
		{
			return installationParameters;
		}
		set
		{
			installationParameters = value;
		}
	}

	public static string DBDefencePath
	{
		get
		{
			return dbDefencePath;
		}
		set
		{
			dbDefencePath = value;
		}
	}

	public static string DBDefenceEncryptCommand
	{
		get
		{
			return dbDefenceEncryptCommand;
		}
		set
		{
			dbDefenceEncryptCommand = value;
		}
	}

	/// <summary>
	/// Built by plain concatenation, so BaseDirectory must end with a path separator. The AppDomain
	/// base directory does, and the tests append "/" themselves.
	/// </summary>
	internal static string SettingsFile => BaseDirectory + "settings.json";

	[STAThread]
	private static void Main(string[] args)
	{
		// The /eps switch turns on verbose mode, which makes EncryptAll run an integrity check on
		// each database before backing it up. The switch is matched case-insensitively and only as
		// the first argument.
		bool verbose = false;
		if (args.Length > 0 && args[0].ToLower() == "/eps")
		{
			verbose = true;
		}
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		// Settings must be loaded before the form is created, because fMain_Load reads
		// Startup.Config.DbSettings.
		LoadSettings(verbose);
		Application.Run(new DBEncryptTool.fMain());
	}

	private static void LoadSettings(bool verbose)
	{
		BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
		// The Encrypt button runs this installer when LocateEncryptTool finds nothing.
		InstallationCommand = BaseDirectory + "dbdefence.exe";
		try
		{
			if (File.Exists(SettingsFile))
			{
				Config = DBEncryptTool.AppSettings<ApplicationSettings>.Load(SettingsFile);
				// A file without a DbSettings section deserializes it as null, and later code
				// reads Server and User from it without checking.
				if (Config.DbSettings == null)
				{
					Config.DbSettings = new ConnectionSettings();
				}
			}
			else
			{
				Config = new ApplicationSettings();
			}
			// The version and verbose flag are overwritten and saved on every start. If the save
			// throws, control reaches the catch with Config already loaded.
			Config.Version = "25.11.1";
			Config.Verbose = verbose;
			Config.Save(SettingsFile);
			if (verbose)
			{
				logger.Debug("Entering verbose mode");
			}
		}
		catch (Exception ex)
		{
			logger.Error(ex);
			// Config is null here only when the load itself threw. An object that was already
			// loaded is kept rather than replaced.
			if (Config == null)
			{
				Config = new ApplicationSettings
				{
					Version = "25.11.1",
					Verbose = verbose
				};
			}
		}
	}

	/// <summary>
	/// Looks for the tool's DLL first under the 64-bit Program Files folder, then under the folder
	/// named by %ProgramFiles%. It points DBDefenceEncryptCommand at the x64 or x86 executable
	/// matching the folder where the DLL was found. It returns false, leaving the command
	/// unchanged, when neither folder has the DLL or when anything throws.
	/// </summary>
	internal static bool LocateEncryptTool()
	{
		bool result = false;
		try
		{
			// When the variable is undefined, ExpandEnvironmentVariables leaves the text
			// unexpanded, so the File.Exists check below simply returns false.
			string programFiles64 = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
			if (File.Exists(programFiles64 + "\\DbDefence for SQL Server\\dbdefence.dll"))
			{
				DBDefenceEncryptCommand = programFiles64 + "\\DbDefence for SQL Server\\API\\x64\\dbencrypt64.exe";
				result = true;
			}
			string programFiles = Environment.ExpandEnvironmentVariables("%ProgramFiles%");
			// The !result test keeps a 64-bit find from being replaced by the x86 path when both
			// variables name the same folder.
			if (!result && File.Exists(programFiles + "\\DbDefence for SQL Server\\dbdefence.dll"))
			{
				DBDefenceEncryptCommand = programFiles + "\\DbDefence for SQL Server\\API\\x86\\dbencrypt.exe";
				result = true;
			}
		}
		catch
		{
		}
		return result;
	}
}
/// <summary>
/// Asks the update service about a newer file for one e-mail and serial number, and keeps the
/// parsed reply in Response.
/// </summary>
internal class UpdateChecker
{
	private readonly string email;

	private readonly string serialNumber;

	private DBEncryptTool.Models.UpdateResponse response;

	public DBEncryptTool.Models.UpdateResponse Response
	{
		get
		{
			return response;
		}
		set
		{
			response = value;
		}
	}

	public UpdateChecker(string email, string serNum)
	{
		serialNumber = serNum;
		this.email = email;
	}

	public bool CheckForUpdate()
	{
		try
		{
			using (WebClient webClient = new WebClient())
			{
				// Joins ServiceUrl directly with "updatefile/", so the configured URL must end
				// with a slash.
				string address = $"{DBEncryptTool.Properties.Settings.Default.ServiceUrl}updatefile/{email}/{serialNumber}/101";
				string json = webClient.DownloadString(address);
				Response = JsonConvert.DeserializeObject<DBEncryptTool.Models.UpdateResponse>(json);
				// Only status 1 counts as an available update. A network, parsing or null-reply
				// exception ends in the empty catch and yields false, so callers read Response
				// only after a true result.
				return Response.Status == 1;
			}
		}
		catch
		{
		}
		return false;
	}
}
/// <summary>
/// Runs the encryption job for a list of databases. It appends a running report to output, copies
/// failures to errors, and announces each step through MessageLogged.
/// </summary>
internal class EncryptionRunner
{
	private static Logger logger = LogManager.GetCurrentClassLogger();

	private readonly DatabaseManager database;

	private StringBuilder output;

	private StringBuilder errors;

	private readonly bool integratedSecurity;

	private readonly string decryptSchema;

	/// <summary>
	/// Set once any database encrypts and never reset, so it is true if at least one database in
	/// the batch succeeded.
	/// </summary>
	private bool didEncrypt;

	/// <summary>
	/// Raised on whatever thread runs EncryptAll; the form marshals it to the UI thread itself.
	/// </summary>
	internal event EventHandler<StatusEventArgs> MessageLogged;

	internal bool DidEncrypt
	{
		get
		{
			return didEncrypt;
		}
		set
		{
			didEncrypt = value;
		}
	}

	internal string Errors => errors.ToString();

	internal string Output => output.ToString();

	public EncryptionRunner(DatabaseManager manager, bool integratedSecurity, string decryptSchema)
	{
		this.decryptSchema = decryptSchema;
		this.integratedSecurity = integratedSecurity;
		database = manager;
		output = new StringBuilder();
		errors = new StringBuilder();
	}

	/// <summary>
	/// Each database gets an integrity check (in verbose mode only), then a backup with the .decr
	/// extension, then encryption only if that backup succeeded. A failure at any step skips the
	/// rest of that database and the loop continues with the next one.
	/// </summary>
	internal void EncryptAll(List<string> catalogs, bool verbose)
	{
		output.AppendLine("Encrypting of " + catalogs.Count + " catalogs");
		foreach (string catalog in catalogs)
		{
			output.AppendLine("");
			if (verbose && !CheckCatalog(catalog))
			{
				continue;
			}
			if (BackupCatalog(catalog, verbose, "decr"))
			{
				EncryptCatalog(catalog);
			}
		}
		// The whole report is logged once at the end, and errors are logged again separately when
		// there are any. Output and Errors stay readable afterwards.
		logger.Info(output.ToString());
		string errorText = errors.ToString();
		if (!string.IsNullOrEmpty(errorText))
		{
			logger.Error(errorText);
		}
		RaiseMessage("Finished!");
	}

	private bool CheckCatalog(string catalog)
	{
		RaiseMessage("Checking db " + catalog);
		if (!database.CheckDatabase(catalog))
		{
			output.AppendLine("CheckDb of " + catalog + " failed");
			errors.AppendLine("CheckDb of " + catalog + " failed");
			RaiseMessage("CheckDb of " + catalog + " failed");
			return false;
		}
		RaiseMessage("CheckDb of " + catalog + " finished");
		output.AppendLine("CheckDb of " + catalog + " finished");
		return true;
	}

	/// <summary>
	/// DatabaseManager names the backup file catalog.backUpExt, e.g. Sales.decr for Sales with
	/// "decr".
	/// </summary>
	private bool BackupCatalog(string catalog, bool verbose, string backUpExt)
	{
		RaiseMessage("Backing up " + catalog + " ...");
		if (!database.BackupDatabase(catalog, backUpExt))
		{
			output.AppendLine("Back up of " + catalog + " failed");
			errors.AppendLine("Back up of " + catalog + " failed");
			RaiseMessage("Back up of " + catalog + " failed!");
			return false;
		}
		output.AppendLine("Back up of " + catalog + " finished");
		return true;
	}

	/// <summary>
	/// Builds the command line from the saved server, the master key and, without integrated
	/// security, the SQL login. Stored secrets are decrypted only just before use.
	/// </summary>
	private bool EncryptCatalog(string catalog)
	{
		RaiseMessage("Encrypting " + catalog + " ...");
		string server = QuoteArgument(Startup.Config.DbSettings.Server);
		string catalogArgument = QuoteArgument(catalog);
		string masterKey = QuoteArgument(Encryptor.Decrypt(Startup.Config.MasterKey));
		// There are four variants. A non-empty decrypt schema puts -N -C and the schema in place
		// of -L, and SQL authentication appends -U and -P. Every value goes through QuoteArgument,
		// while *.* is a fixed literal.
		string arguments = ((!string.IsNullOrEmpty(decryptSchema)) ? (integratedSecurity ? $"-A -F -T -N -C {QuoteArgument(decryptSchema)} -S {server} -d {catalogArgument} -p {masterKey} -E \"*.*\"" : $"-A -F -T -N -C {QuoteArgument(decryptSchema)} -S {server} -d {catalogArgument} -p {masterKey} -E \"*.*\" -U {QuoteArgument(Startup.Config.DbSettings.User)} -P {QuoteArgument(Encryptor.Decrypt(Startup.Config.DbSettings.Password))}") : (integratedSecurity ? $"-L -A -F -T -S {server} -d {catalogArgument} -p {masterKey} -E \"*.*\"" : $"-L -A -F -T -S {server} -d {catalogArgument} -p {masterKey} -E \"*.*\" -U {QuoteArgument(Startup.Config.DbSettings.User)} -P {QuoteArgument(Encryptor.Decrypt(Startup.Config.DbSettings.Password))}"));
		// Only exit code 0 counts as success. The key files are copied before the success is
		// recorded.
		if (CommandRunner.RunCommand(Startup.DBDefenceEncryptCommand, arguments).ExitCode == 0)
		{
			BackupKeys(catalog);
			output.AppendLine("Encrypting " + catalog + " finished");
			DidEncrypt = true;
			return true;
		}
		output.AppendLine("Encrypt of " + catalog + " failed");
		errors.AppendLine("Encrypt of " + catalog + " failed");
		return false;
	}

	/// <summary>
	/// Quotes one argument so that the Windows command-line parser reads it back unchanged, and
	/// null becomes "". Backslashes are counted and only doubled when a quote follows them.
	/// Example: C:\dir\ becomes "C:\dir\\" and a"b becomes "a\"b".
	/// </summary>
	private static string QuoteArgument(string value)
	{
		if (value == null)
		{
			return "\"\"";
		}
		StringBuilder builder = new StringBuilder("\"");
		int backslashes = 0;
		foreach (char ch in value)
		{
			if (ch == '\\')
			{
				backslashes++;
				continue;
			}
			if (ch == '"')
			{
				// A run of n backslashes before a quote becomes 2n+1: n escaped backslashes plus
				// one escaping the quote. For example, x\" becomes x\\\".
				builder.Append('\\', backslashes * 2 + 1);
			}
			else
			{
				builder.Append('\\', backslashes);
			}
			builder.Append(ch);
			backslashes = 0;
		}
		// Trailing backslashes are doubled so that the last one does not escape the closing quote.
		builder.Append('\\', backslashes * 2);
		builder.Append('"');
		return builder.ToString();
	}

	/// <summary>
	/// Copies files matching catalog*_key from the server's default data folder into a Keys folder
	/// beside the executable. The folder reported by the server is read here as a local path. A
	/// failure is only announced and logged, so the database still counts as encrypted.
	/// </summary>
	private bool BackupKeys(string catalog)
	{
		try
		{
			string folderPath = database.GetDataDirectory();
			string keysFolder = Startup.BaseDirectory + "Keys";
			if (!Directory.Exists(keysFolder))
			{
				Directory.CreateDirectory(keysFolder);
			}
			FileCopier.CopyFiles(folderPath, keysFolder, true, catalog + "*_key");
		}
		catch (Exception ex)
		{
			RaiseMessage("Backup of key files for " + catalog + " failed!");
			logger.Error(ex);
		}
		return false;
	}

	internal void RaiseMessage(string Message)
	{
		// With no subscriber the message is dropped.
		MessageLogged?.Invoke(this, new StatusEventArgs(Message));
	}
}
/// <summary>
/// Writes unencrypted backups of the selected databases, skipping any database whose key does not
/// open with the saved master key.
/// </summary>
internal class DecryptionRunner
{
	private static Logger logger = LogManager.GetCurrentClassLogger();

	private readonly DatabaseManager database;

	private StringBuilder output;

	private StringBuilder errors;

	internal string Errors => errors.ToString();

	internal string Output => output.ToString();

	public DecryptionRunner(DatabaseManager manager)
	{
		database = manager;
		output = new StringBuilder();
		errors = new StringBuilder();
	}

	internal bool DecryptAll(List<string> catalogs, string masterKey)
	{
		output.AppendLine("Decrypted Backup of " + catalogs.Count + " catalogs");
		foreach (string catalog in catalogs)
		{
			output.AppendLine("");
			// The probe uses the key stored in the settings, while the backup uses the masterKey
			// argument, which the form fills from that same setting.
			if (!database.TryOpenSymmetricKey(catalog, Startup.Config.MasterKey))
			{
				output.AppendLine("Catalog " + catalog + " is encrypted with another Master Key and is ignored");
			}
			else if (CheckCatalog(catalog))
			{
				// The integrity check always runs here, unlike EncryptAll where it runs only in
				// verbose mode. The backup goes to catalog.bak.
				BackupCatalog(catalog, masterKey);
			}
		}
		logger.Info(output.ToString());
		string errorText = errors.ToString();
		if (!string.IsNullOrEmpty(errorText))
		{
			logger.Error(errorText);
		}
		return false;
	}

	private bool CheckCatalog(string catalog)
	{
		if (!database.CheckDatabase(catalog))
		{
			output.AppendLine("CheckDb of " + catalog + " failed");
			errors.AppendLine("CheckDb of " + catalog + " failed");
			return false;
		}
		output.AppendLine("CheckDb of " + catalog + " finished");
		return true;
	}

	private bool BackupCatalog(string catalog, string masterKey)
	{
		if (database.BackupDecryptedDatabase(catalog, masterKey))
		{
			output.AppendLine("Back up of " + catalog + " finished");
			return true;
		}
		output.AppendLine("Back up of " + catalog + " failed");
		errors.AppendLine("Back up of " + catalog + " failed");
		return false;
	}
}
/// <summary>
/// Holds a serial number, version, time stamp and activation code as plain settable properties.
/// </summary>
internal class LicenseInfo
{
	private string serialNumber;

	private string version;

	private DateTime dateTime;

	private string activationCode;

	public string SerialNumber
	{
		get
		{
			return serialNumber;
		}
		set
		{
			serialNumber = value;
		}
	}

	public string Version
	{
		get
		{
			return version;
		}
		set
		{
			version = value;
		}
	}

	public DateTime DateTime
	{
		get
		{
			return dateTime;
		}
		set
		{
			dateTime = value;
		}
	}

	public string ActivationCode
	{
		get
		{
			return activationCode;
		}
		set
		{
			activationCode = value;
		}
	}
}
