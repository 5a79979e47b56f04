using System.Drawing;
using System.Windows.Forms;

namespace DBEncryptTool
{
    partial class fMain
    {
        private void InitializeComponent()
        {
            lblServer = new Label();
            cbServer = new ComboBox();
            btnFindServers = new Button();
            chkWindowsAuth = new CheckBox();
            lblUser = new Label();
            txtUser = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            btnConnect = new Button();
            clbDatabases = new CheckedListBox();
            lblMasterKey = new Label();
            txtMasterKey = new TextBox();
            btnSetMasterKey = new Button();
            lblDecryptSchema = new Label();
            txtDecryptSchema = new TextBox();
            btnEncrypt = new Button();
            btnDecryptedBackup = new Button();
            lblSerial = new Label();
            txtSerial = new TextBox();
            lblEmail = new Label();
            txtEmail = new TextBox();
            btnCheckUpdates = new Button();
            btnUpload = new Button();
            lblStatus = new Label();
            txtLog = new TextBox();
            SuspendLayout();
            lblServer.Bounds = new Rectangle(12, 15, 90, 20);
            lblServer.Text = "Server";
            cbServer.Bounds = new Rectangle(110, 12, 300, 21);
            btnFindServers.Bounds = new Rectangle(420, 10, 150, 25);
            btnFindServers.Text = "Find on network";
            btnFindServers.Click += btnFindServers_Click;
            chkWindowsAuth.Bounds = new Rectangle(110, 40, 200, 20);
            chkWindowsAuth.Text = "Windows authentication";
            lblUser.Bounds = new Rectangle(12, 69, 90, 20);
            lblUser.Text = "User";
            txtUser.Bounds = new Rectangle(110, 66, 150, 20);
            lblPassword.Bounds = new Rectangle(270, 69, 75, 20);
            lblPassword.Text = "Password";
            txtPassword.Bounds = new Rectangle(350, 66, 150, 20);
            txtPassword.PasswordChar = '*';
            btnConnect.Bounds = new Rectangle(510, 64, 120, 25);
            btnConnect.Text = "Connect";
            btnConnect.Click += btnConnect_Click;
            clbDatabases.Bounds = new Rectangle(12, 96, 618, 124);
            clbDatabases.CheckOnClick = true;
            lblMasterKey.Bounds = new Rectangle(12, 229, 90, 20);
            lblMasterKey.Text = "Master key";
            txtMasterKey.Bounds = new Rectangle(110, 226, 200, 20);
            txtMasterKey.PasswordChar = '*';
            btnSetMasterKey.Bounds = new Rectangle(320, 224, 80, 25);
            btnSetMasterKey.Text = "Set";
            btnSetMasterKey.Click += btnSetMasterKey_Click;
            lblDecryptSchema.Bounds = new Rectangle(12, 259, 95, 20);
            lblDecryptSchema.Text = "Decrypt schema";
            txtDecryptSchema.Bounds = new Rectangle(110, 256, 200, 20);
            btnEncrypt.Bounds = new Rectangle(320, 254, 80, 25);
            btnEncrypt.Text = "Encrypt";
            btnEncrypt.Click += btnEncrypt_Click;
            btnDecryptedBackup.Bounds = new Rectangle(410, 254, 140, 25);
            btnDecryptedBackup.Text = "Decrypted backup";
            btnDecryptedBackup.Click += btnDecryptedBackup_Click;
            lblSerial.Bounds = new Rectangle(12, 289, 90, 20);
            lblSerial.Text = "Serial";
            txtSerial.Bounds = new Rectangle(110, 286, 150, 20);
            txtSerial.Validated += txtSerial_Validated;
            lblEmail.Bounds = new Rectangle(270, 289, 75, 20);
            lblEmail.Text = "E-mail";
            txtEmail.Bounds = new Rectangle(350, 286, 150, 20);
            btnCheckUpdates.Bounds = new Rectangle(510, 284, 120, 25);
            btnCheckUpdates.Text = "Check for updates";
            btnCheckUpdates.Click += btnCheckUpdates_Click;
            btnUpload.Bounds = new Rectangle(12, 314, 120, 25);
            btnUpload.Text = "Upload file";
            btnUpload.Click += btnUpload_Click;
            lblStatus.Bounds = new Rectangle(140, 319, 490, 20);
            lblStatus.Text = "";
            txtLog.Bounds = new Rectangle(12, 346, 618, 160);
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            ClientSize = new Size(644, 518);
            Controls.AddRange(new Control[]
            {
                lblServer, cbServer, btnFindServers, chkWindowsAuth, lblUser, txtUser, lblPassword,
                txtPassword, btnConnect, clbDatabases, lblMasterKey, txtMasterKey, btnSetMasterKey,
                lblDecryptSchema, txtDecryptSchema, btnEncrypt, btnDecryptedBackup, lblSerial,
                txtSerial, lblEmail, txtEmail, btnCheckUpdates, btnUpload, lblStatus, txtLog
            });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Text = "DBEncryptTool";
            Load += fMain_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        private Label lblServer;
        private ComboBox cbServer;
        private Button btnFindServers;
        private CheckBox chkWindowsAuth;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnConnect;
        private CheckedListBox clbDatabases;
        private Label lblMasterKey;
        private TextBox txtMasterKey;
        private Button btnSetMasterKey;
        private Label lblDecryptSchema;
        private TextBox txtDecryptSchema;
        private Button btnEncrypt;
        private Button btnDecryptedBackup;
        private Label lblSerial;
        private TextBox txtSerial;
        private Label lblEmail;
        private TextBox txtEmail;
        private Button btnCheckUpdates;
        private Button btnUpload;
        private Label lblStatus;
        private TextBox txtLog;
    }
}
