/*
 * Connects to a server, lists its user databases, and runs the encryption, decrypted-backup,
 * update and upload jobs against the databases that are checked. Each slow step runs in Task.Run
 * and is awaited, so the window stays responsive and results reach the log box back on the UI
 * thread. Values edited here go straight into Startup.Config and are saved at once, and the
 * runners read them from there rather than from the controls. Button handlers go through Run,
 * which turns any exception that escapes into a log line.
 */
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DBEncryptTool.Helpers;

namespace DBEncryptTool
{
    public partial class fMain : Form
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public fMain()
        {
            InitializeComponent();
        }

        private void fMain_Load(object sender, EventArgs e)
        {
            var settings = Startup.Config.DbSettings;
            // Only instances registered on this machine are listed at load time; the network
            // search waits for the Find button.
            cbServer.Items.AddRange(new SQLEnumerator().GetRegisteredInstances().ToArray());
            cbServer.Text = settings.Server;
            chkWindowsAuth.Checked = settings.IntegratedSecurity;
            txtUser.Text = settings.User;
            txtSerial.Text = Startup.Config.Serial;
        }

        private void btnFindServers_Click(object sender, EventArgs e) => Run(async () =>
        {
            // The network search runs off the UI thread, and any exception it throws reaches the
            // log through Run.
            var instances = await Task.Run(() => new SQLEnumerator().GetInstances());
            cbServer.Items.AddRange(instances.ToArray());
            Log(instances.Count + " servers found on the network");
        });

        private void btnConnect_Click(object sender, EventArgs e) => Run(async () =>
        {
            // Settings are saved before the connection is tried, so a server or login that fails
            // is still remembered. The password is stored only in encrypted form.
            var settings = Startup.Config.DbSettings;
            settings.Server = cbServer.Text;
            settings.IntegratedSecurity = chkWindowsAuth.Checked;
            settings.User = txtUser.Text;
            settings.Password = Encryptor.Encrypt(txtPassword.Text);
            Startup.Config.Save(Startup.SettingsFile);
            // A wrong login gives an empty list instead of an error, because GetDatabases catches
            // SqlException.
            var databases = await Task.Run(() => new DatabaseManager(settings).GetDatabases());
            clbDatabases.Items.Clear();
            clbDatabases.Items.AddRange(databases.ToArray());
            Log(databases.Count + " databases on " + settings.Server);
        });

        private void btnSetMasterKey_Click(object sender, EventArgs e)
        {
            if (!PasswordValidator.IsStrongPassword(txtMasterKey.Text))
            {
                Log("The master key needs 8 characters or more, with a digit, an upper-case and a lower-case letter and a symbol");
                return;
            }
            // btnEncrypt checks MasterKeySet. The plain key is removed from the box once its
            // encrypted form is stored.
            Startup.Config.MasterKey = Encryptor.Encrypt(txtMasterKey.Text);
            Startup.Config.MasterKeySet = true;
            Startup.Config.Save(Startup.SettingsFile);
            txtMasterKey.Clear();
            Log("Master key set");
        }

        private void btnEncrypt_Click(object sender, EventArgs e) => Run(async () =>
        {
            if (!Startup.Config.MasterKeySet)
            {
                Log("Set the master key first");
                txtMasterKey.Focus();
                return;
            }
            // When the tool is missing, the installer runs once and the search is repeated. The
            // installer's output is logged either way.
            if (!Startup.LocateEncryptTool())
            {
                Log("Installing DbDefence ...");
                var result = await Task.Run(() => CommandRunner.RunCommand(Startup.InstallationCommand, Startup.InstallationParameters));
                Log(result.Output + result.Errors);
                if (!Startup.LocateEncryptTool())
                {
                    Log("DbDefence is not installed");
                    return;
                }
            }
            // Checked items are copied on the UI thread, because the background task must not
            // touch controls.
            var catalogs = clbDatabases.CheckedItems.Cast<string>().ToList();
            var runner = new EncryptionRunner(new DatabaseManager(Startup.Config.DbSettings), Startup.Config.DbSettings.IntegratedSecurity, txtDecryptSchema.Text);
            // MessageLogged fires on the worker thread, so the label is updated through
            // BeginInvoke.
            runner.MessageLogged += (s, args) => BeginInvoke((Action)(() => lblStatus.Text = args.Message));
            await Task.Run(() => runner.EncryptAll(catalogs, Startup.Config.Verbose));
            Log(runner.Output + runner.Errors);
        });

        private void btnDecryptedBackup_Click(object sender, EventArgs e) => Run(async () =>
        {
            var catalogs = clbDatabases.CheckedItems.Cast<string>().ToList();
            var runner = new DecryptionRunner(new DatabaseManager(Startup.Config.DbSettings));
            // Passes the stored, encrypted master key; DatabaseManager decrypts it when it opens
            // the database key.
            await Task.Run(() => runner.DecryptAll(catalogs, Startup.Config.MasterKey));
            Log(runner.Output + runner.Errors);
        });

        private void txtSerial_Validated(object sender, EventArgs e)
        {
            // The update check and upload read the serial from the settings, so it is saved when
            // the box is validated after losing focus.
            Startup.Config.Serial = txtSerial.Text;
            Startup.Config.Save(Startup.SettingsFile);
        }

        private void btnCheckUpdates_Click(object sender, EventArgs e) => Run(async () =>
        {
            var checker = new UpdateChecker(txtEmail.Text, Startup.Config.Serial);
            if (await Task.Run(() => checker.CheckForUpdate()))
            {
                Log("Version " + checker.Response.Version + " is available: " + checker.Response.FileUrl);
            }
            else
            {
                Log("No update is available");
            }
        });

        private void btnUpload_Click(object sender, EventArgs e) => Run(async () =>
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                var uploader = new RemoteFileUploader(Properties.Settings.Default.ServiceUrl, Startup.Config.Version);
                bool uploaded = await Task.Run(() => uploader.ProcessAndUpload(dialog.FileName, Startup.Config.Serial));
                Log((uploaded ? "Uploaded " : "Upload failed: ") + dialog.FileName);
            }
        });

        /// <summary>
        /// Runs a job's handler; an error that escapes it is logged and shown.
        /// </summary>
        private async void Run(Func<Task> job)
        {
            // Run is async void, so an exception not caught here would be rethrown on the UI
            // thread outside any handler.
            try
            {
                await job();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Log(ex.GetType().Name + ": " + ex.Message);
            }
        }

        private void Log(string text)
        {
            // Trimming removes a report's final newline, so each entry ends with exactly one line
            // break.
            txtLog.AppendText(text.TrimEnd() + Environment.NewLine);
        }
    }
}
