/*
 * Provides a Windows Forms dialog that installs a database onto a SQL Server instance the user
 * picks. On load it probes local instance names to prefill the server field. When a pre.config
 * file sits beside the assembly, it also fills in fixed login values. The test link creates a
 * fresh Setup, warns if the database already exists, connects and then disconnects; it enables the
 * install button only on success, and toggling the authentication checkbox disables it again. The
 * install button creates another Setup, connects, wires progress handlers onto its steps and runs
 * it. Error handlers set Setup.Stop, which decides the final message.
 */
namespace BriraFen.Lbw.Database.UI
{
    #region using...

    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using BriraFen.Lbw.Database.Utility;
    using System.Data.SqlClient;
    using System.Data.Common;

    #endregion

    public class DatabaseInstaller : Form
    {
        #region protected Members...

        protected System.Windows.Forms.TextBox tbFeedback;
        protected System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.TabPage tabExtended;
        protected System.Windows.Forms.NumericUpDown tbTimeout;
        private System.Windows.Forms.Label label4;
        protected System.Windows.Forms.LinkLabel linkTest;
        protected System.Windows.Forms.Button pb_exit;
        protected System.Windows.Forms.TextBox tbDatabase;
        protected System.Windows.Forms.Button pb_ok;
        protected System.Windows.Forms.Label label3;
        protected System.Windows.Forms.CheckBox chkWindows;
        protected System.Windows.Forms.TextBox tbPasswort;
        protected System.Windows.Forms.Label lbPasswort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.TabControl tc;
        protected System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.TabPage tabServer;
        protected System.Windows.Forms.TextBox tbServers;

        #endregion

        #region private Members...

        /// <summary>
        /// Holds the Setup for the current test or install run. The test link and the install
        /// button each replace it with a new instance, and the Setup property throws while it is
        /// still null.
        /// </summary>
        private Setup setup = null;
        private ResourceManager resourceManager = null;
        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructor...

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public DatabaseInstaller()
        {
            this.InitializeComponent();

            // Load is wired here and not in InitializeComponent. Its handler in turn wires the
            // button and checkbox events, so those stay inactive until the form has loaded.
            this.Load += this.DatabaseInstaller_Load;

            //Resourcen laden...
            this.resourceManager = new ResourceManager(typeof(DatabaseInstaller));
        }
        #endregion

        #region Properties

        private ResourceManager ResourceManager
        {
            get { return this.resourceManager; }
            set { this.resourceManager = value; }
        }

        private bool IsWindowsAuthentication
        {
            get { return this.chkWindows.Checked; }
        }

        private string Database
        {
            get { return this.tbDatabase.Text.Trim(); }
        }

        /// <summary>
        /// No database is named in the result, because the database name goes to Setup.Connect
        /// separately. Example: server "(Local)" with Windows authentication and a timeout of 30
        /// gives "server=(Local);trusted_connection=yes;pooling=false;timeout=30".
        /// </summary>
        private string Connectionstring
        {
            get
            {
                string retval = string.Empty;

                if (IsWindowsAuthentication == false)
                {
                    // SQL authentication: the server text is used untrimmed while the user name
                    // and password are trimmed.
                    retval = string.Format("server={0};uid={1};pwd={2};pooling=false;timeout={3}",
                        this.tbServers.Text,
                        this.tbUser.Text.Trim(),
                        this.tbPasswort.Text.Trim(),
                        this.tbTimeout.Value.ToString()
                    );
                }
                else
                {
                    retval = string.Format("server={0};trusted_connection=yes;pooling=false;timeout={1}",
                        this.tbServers.Text,
                        this.tbTimeout.Value.ToString()
                    );
                }

                return retval;
            }
        }

        /// <summary>
        /// Das Setupobjekt
        /// </summary>
        internal Setup Setup
        {
            // Throws instead of creating a Setup on demand, so code that reads Setup before the
            // test link or install button has assigned one fails immediately.
            get
            {
                if (this.setup == null)
                    throw new NullReferenceException("DatabaseInstaller.Setup nicht initialisiert!");
                return this.setup;
            }
            set { this.setup = value; }
        }

        private bool IsPreconfigured
        {
            get
            {
                bool retval = false;
                // Looks for pre.config in the directory of the executing assembly. Only the file's
                // presence is checked; its content is not read here.
                DirectoryInfo dir = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
                string config = string.Format("{0}\\{1}", dir.FullName, "pre.config");
                if (File.Exists(config))
                    retval = true;
                return retval;
            }
        }

        #endregion

        #region private Methods ...

        /// <summary>
        /// ermittelt ob ein SQL Server existiert
        /// </summary>
        /// <param name="server">der Name des Server</param>
        /// <returns>true || false</returns>
        private bool Exists(string server)
        {
            return this.Exists(server, this.IsWindowsAuthentication);
        }

        /// <summary>
        /// ermittelt ob auf diesem Server der SQL Server existiert
        /// </summary>
        /// <param name="server">der Servername</param>
        /// <param name="integrated">Windows-Authentifizierung verwenden</param>
        /// <returns>true || false</returns>
        private bool Exists(string server, bool integrated)
        {
            SqlConnectionStringBuilder cons = null;
            SqlCommand cmd = null;
            bool retval = false;

            try
            {
                cons = new SqlConnectionStringBuilder();
                // A two-second connect timeout keeps the probing in the load handler short when an
                // instance is absent. The user's timeout field is not used here.
                cons.ConnectTimeout = 2;
                if (integrated)
                {
                    cons.IntegratedSecurity = true;
                }
                else
                {
                    // Unlike in Connectionstring, the user name and password are taken untrimmed.
                    cons.UserID = this.tbUser.Text;
                    cons.Password = this.tbPasswort.Text;
                }

                cons.DataSource = server;

                using (SqlConnection con = new SqlConnection(cons.ConnectionString))
                {
                    con.Open();
                    cmd = new SqlCommand("SELECT @@VERSION", con);
                    // The command timeout reuses the connection timeout, so the version query is
                    // also limited to two seconds.
                    cmd.CommandTimeout = con.ConnectionTimeout;
                    cmd.ExecuteScalar();
                }
                retval = true;
            }
            catch (SqlException)
            {
                // Only a SqlException counts as "not found"; any other exception propagates to the
                // caller.
                retval = false;
            }
            return retval;
        }

        #endregion

        #region Eventhandler

        private void DatabaseInstaller_Load(object sender, EventArgs e)
        {
            // Probes the named instance first, then SQLExpress, and otherwise falls back to the
            // default local instance. At this point chkWindows is still checked from
            // InitializeComponent, so these probes use integrated security.
            try
            {
                //Eventuell ist bereits eine Konfiguration bekannt...
                if (this.Exists(@"(Local)\BriraFen"))
                {
                    this.tbServers.Text = @"(Local)\BriraFen";
                }
                else
                {
                    if (this.Exists(@"(Local)\SQLExpress"))
                    {
                        this.tbServers.Text = @"(Local)\SQLExpress";
                    }
                    else
                    {
                        this.tbServers.Text = @"(Local)";
                    }
                }

                if (IsPreconfigured)
                {
                    // The credentials come from the fixed values in GetPreconfiguredString, not
                    // from pre.config itself. A log line then asks the user to test the
                    // connection.
                    this.tbUser.Text = this.GetPreconfiguredString("uid");
                    this.tbPasswort.Text = this.GetPreconfiguredString("pwd");
                    this.log(this.ResourceManager.GetString("txtVerbindungTesten"));
                }

                //Events verdrahten...
                this.pb_exit.Click += this.pb_exit_Click;
                this.pb_ok.Click += this.pb_ok_Click;
                this.linkTest.LinkClicked += this.linkTest_LinkClicked;
                this.chkWindows.Click += this.chkWindows_Click;
                // Setting Checked in code does not raise Click, so the handler is called directly
                // to enable or disable the user and password fields to match the checkbox. It is
                // called again below, after the default switches to SQL authentication.
                this.chkWindows_Click(this, EventArgs.Empty);
                Uac.AddShieldToButton(this.pb_ok);
                //Vorgaben...
                this.chkWindows.Checked = false;
                this.chkWindows_Click(this, EventArgs.Empty);
            }
            catch (Exception exOccured)
            {
                throw exOccured;
            }
        }

        private void chkWindows_Click(object sender, EventArgs e)
        {
            this.tbUser.Enabled = !this.chkWindows.Checked;
            this.tbPasswort.Enabled = !this.chkWindows.Checked;
            // Any change of authentication mode disables the install button, so a new successful
            // test is needed before installing.
            this.pb_ok.Enabled = false;
        }

        /// <summary>
        /// schreibt in das Feedbacktextfield
        /// </summary>
        /// <param name="msg">die Meldung</param>
        private void log(string msg)
        {
            this.log(msg, true);
        }

        /// <summary>
        /// schreibt in das Feedbacktextfield
        /// </summary>
        /// <param name="msg">die Meldung</param>
        /// <param name="lf">LineFeed am Ende anfügen</param>
        private void log(string msg, bool lf)
        {
            // Appends instead of replacing. With lf false the next message continues on the same
            // line, which the step handlers rely on.
            this.tbFeedback.Text += msg + (lf ? Environment.NewLine : "");
            // Update forces a repaint, so messages appear while long synchronous steps block the
            // UI thread.
            this.tbFeedback.Update();
        }

        private void Connect()
        {
            // Connect() is the install path; Connect(true) is the test path, which leaves
            // Setup.TimeOut untouched.
            this.Connect(false);
        }

        private void Connect(bool test)
        {
            StringBuilder msg = new StringBuilder();

            // All missing fields are collected first, so a single message box lists every problem.
            if (this.tbServers.Text == string.Empty)
                msg.Append(this.ResourceManager.GetString("txtServerInstanz")).Append(Environment.NewLine);

            if (!this.IsWindowsAuthentication && this.tbUser.Text.Trim() == string.Empty)
                msg.Append(this.ResourceManager.GetString("txtBenutzernamen")).Append(Environment.NewLine);

            if (this.tbDatabase.Text.Trim() == string.Empty)
                msg.Append(this.ResourceManager.GetString("txtDatenbank")).Append(Environment.NewLine);

            if (msg.Length != 0)
            {
                MessageBox.Show(this, msg.ToString(), this.ResourceManager.GetString("txtHinweis"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Returning here skips Setup.Connect, and the feedback box is not cleared by this
                // call.
                return;
            }

            this.tbFeedback.Text = "";

            // InitializeComponent limits the timeout field to 15 to 1000, with 30 as the default.
            if (test == false)
                this.Setup.TimeOut = Convert.ToInt32(this.tbTimeout.Value);

            // Removing before adding keeps one Setup_OnError subscription even if Connect runs
            // twice on the same Setup, so each error is logged once.
            this.Setup.OnError -= new XEventHandler(this.Setup_OnError);
            this.Setup.OnError += new XEventHandler(this.Setup_OnError);

            // The trimmed database name is passed separately because Connectionstring names no
            // database.
            this.Setup.Connect(this.Connectionstring, this.tbDatabase.Text.Trim());  

            // Handlers are attached to each step enumerated from Setup after Setup.Connect has
            // run.
            foreach (Step step in this.Setup)
            {
                // Steps get the same remove-then-add treatment; the before-run log writes "Text
                // ..." without a line feed, so " OK!" after the run lands on the same line.
                step.BeforeRun -= new XEventHandler(this.Step_BeforeRun);
                step.BeforeRun += new XEventHandler(this.Step_BeforeRun);
                
                step.AfterRun -= new XEventHandler(this.Step_AfterRun);
                step.AfterRun += new XEventHandler(this.Step_AfterRun);

                step.ErrorOccured -= new XEventHandler(this.Step_ErrorOccured);
                step.ErrorOccured += new XEventHandler(this.Step_ErrorOccured);
            }
        }              

        /// <summary>
        /// prüft ob es sich beim angegebenen Connectionstring um eine Cloudconnection handelt.
        /// </summary>
        /// <param name="connectionstring">der Connectionstring</param>
        /// <returns>true = ist Cloud || false = keine Cloud</returns>
        private bool IsCloud(string connectionstring)
        {
            // The lower-cased string is checked for two prefixes. Example: server text "tcp:host"
            // yields "server=tcp:host;…", which matches the first prefix, so the existence check
            // is skipped.
            return (connectionstring.ToLower().StartsWith("server=tcp") || connectionstring.ToLower().StartsWith("data source=tcp:"));
        }
        #endregion

        #region Eventhandling

        private void linkTest_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                //Teste Connection
                this.Setup = new Setup();

                // The existence check runs before Connect validates the fields, and it only warns.
                // Any exception it throws is shown in the catch block, and the outcome then rests
                // on Setup.Connected.
                CheckIfDbExists(Connectionstring, this.Database);
                this.Connect(true);
            }
            catch (Exception cex)
            {
                MessageBox.Show(this, cex.ToString(), this.ResourceManager.GetString("txtVerbindungfehlgeschlagen"));
            }
            // Success is judged from Setup.Connected, not from the absence of an exception. The
            // test connection is closed again because the install run builds its own Setup.
            if (this.Setup.Connected)
            {
                this.pb_ok.Enabled = true;
                this.log(this.ResourceManager.GetString("txtVerbindungerfolgreich"));
                this.Setup.Disconnect();
            }
            else
            {
                this.pb_ok.Enabled = false;
                this.log(this.ResourceManager.GetString("txtVerbindungfehlgeschlagen"));
            }
        }

        private void Step_BeforeRun(object sender, XEventArgs e)
        {
            // For BeforeRun the event's Tag carries the Step. The text is logged without a line
            // feed so the matching " OK!" or error follows on the same line.
            Step step = (Step)e.Tag;
            this.log(step.Text + " ...", false);
        }

        private void Step_AfterRun(object sender, XEventArgs e)
        {
            this.log(" OK!");
        }

        private void Step_ErrorOccured(object sender, XEventArgs e)
        {
            // For ErrorOccured the Tag carries the exception and the sender is the Step. Setting
            // Stop is what pb_ok_Click reads after Run to report failure.
            Exception ex = (Exception)e.Tag;
            this.log(string.Format("Error in {0} -> {1}", ((Step)sender).Text, ex.ToString()));
            this.Setup.Stop = true;
        }

        private void pb_exit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void pb_ok_Click(object sender, EventArgs e)
        {
            // A fresh Setup per install run means a Stop flag set during an earlier test or run
            // does not carry over.
            this.Setup = new Setup();//Neues Setup...
            this.Connect();

            // If validation failed or the connection did not open, nothing further is logged here.
            if (this.Setup.Connected)
            {
                this.Setup.Run();
                if (!this.Setup.Stop)
                {
                    this.log(this.ResourceManager.GetString("txtDatenbankerfolgreichinstalliert"), false);
                    // The install button is disabled only after a successful run; after a stopped
                    // run it stays enabled for another attempt.
                    this.pb_ok.Enabled = false;
                }
                else
                {
                    this.log(this.ResourceManager.GetString("txtDatenbanknichtinstalliert"), false);
                }
            }
        }

        private void Setup_OnError(object sender, BriraFen.Lbw.Database.Utility.XEventArgs e)
        {
            // Unlike step errors, which log the full exception text, this handler logs only the
            // message.
            Exception ex = (Exception)e.Tag;
            this.log(this.ResourceManager.GetString("txtFehler"));
            this.log(ex.Message);
            this.Setup.Stop = true;
        }

        #endregion

        #region private Methods ...

        private void CheckIfDbExists(string connectionstring, string database)
        {
            SqlCommand cmd = null;
            int count = 0;
            SqlConnectionStringBuilder ConStr = null;

            // Cloud connection strings skip the check entirely.
            if (!this.IsCloud(connectionstring))
            {
                ConStr = new SqlConnectionStringBuilder(connectionstring);
                // SYSDATABASES in Master lists the server's databases, so the query works whether
                // or not the target database exists yet.
                ConStr.InitialCatalog = "Master";
                ConStr.Pooling = false;

                using (SqlConnection con = new SqlConnection(ConStr.ConnectionString))
                {
                    con.Open();
                    cmd = new SqlCommand("SELECT Count(*) FROM SYSDATABASES WHERE Name=@name", con);
                    // The name is sent as a parameter; a null name is mapped to DBNull.
                    cmd.Parameters.AddWithValue("@name", (object)database ?? DBNull.Value);
                    cmd.CommandTimeout = con.ConnectionTimeout;
                    count = (int)cmd.ExecuteScalar();

                    // An existing database only raises a warning, and the caller goes on to
                    // connect.
                    if (count > 0)
                        MessageBox.Show(this, string.Format(this.ResourceManager.GetString("txtDatenbankexistiert"), database), this.ResourceManager.GetString("txtWarnung"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        /// <summary>
        /// liefert den vorkonfigurierten Wert zum gewünschten Schlüssel
        /// </summary>
        /// <param name="key">der Schlüssel</param>
        /// <returns>der Wert oder string.Empty</returns>
        private string GetPreconfiguredString(string key)
        {
            string retval =  string.Empty;
            
            // Only "uid" and "pwd" have values; any other key yields string.Empty.
            switch (key)
	        {
                case "uid":
                    retval = "sa";
                    break;
                case "pwd":
                    retval = "<PRECONFIGURED_PASSWORD>";
                    break;
	        }

            return retval;
        }

        #endregion

        #region CodeFragments

        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created non-control components, while child controls
            // are disposed through base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialisiert Komponenten
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseInstaller));
            this.tbFeedback = new System.Windows.Forms.TextBox();
            this.lbTitle = new System.Windows.Forms.Label();
            this.tabExtended = new System.Windows.Forms.TabPage();
            this.tbTimeout = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.linkTest = new System.Windows.Forms.LinkLabel();
            this.pb_exit = new System.Windows.Forms.Button();
            this.tbDatabase = new System.Windows.Forms.TextBox();
            this.pb_ok = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.chkWindows = new System.Windows.Forms.CheckBox();
            this.tbPasswort = new System.Windows.Forms.TextBox();
            this.lbPasswort = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tc = new System.Windows.Forms.TabControl();
            this.tabServer = new System.Windows.Forms.TabPage();
            this.tbServers = new System.Windows.Forms.TextBox();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.tabExtended.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbTimeout)).BeginInit();
            this.tc.SuspendLayout();
            this.tabServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbFeedback
            // 
            resources.ApplyResources(this.tbFeedback, "tbFeedback");
            this.tbFeedback.BackColor = System.Drawing.SystemColors.Control;
            this.tbFeedback.Name = "tbFeedback";
            this.tbFeedback.ReadOnly = true;
            // 
            // lbTitle
            // 
            resources.ApplyResources(this.lbTitle, "lbTitle");
            this.lbTitle.BackColor = System.Drawing.Color.White;
            this.lbTitle.Name = "lbTitle";
            // 
            // tabExtended
            // 
            resources.ApplyResources(this.tabExtended, "tabExtended");
            this.tabExtended.Controls.Add(this.tbTimeout);
            this.tabExtended.Controls.Add(this.label4);
            this.tabExtended.Name = "tabExtended";
            // 
            // tbTimeout
            // 
            resources.ApplyResources(this.tbTimeout, "tbTimeout");
            this.tbTimeout.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.tbTimeout.Minimum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.tbTimeout.Name = "tbTimeout";
            this.tbTimeout.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // linkTest
            // 
            resources.ApplyResources(this.linkTest, "linkTest");
            this.linkTest.Name = "linkTest";
            this.linkTest.TabStop = true;
            // 
            // pb_exit
            // 
            resources.ApplyResources(this.pb_exit, "pb_exit");
            this.pb_exit.Name = "pb_exit";
            // 
            // tbDatabase
            // 
            resources.ApplyResources(this.tbDatabase, "tbDatabase");
            this.tbDatabase.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.tbDatabase.Name = "tbDatabase";
            // 
            // pb_ok
            // 
            resources.ApplyResources(this.pb_ok, "pb_ok");
            this.pb_ok.Name = "pb_ok";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // chkWindows
            // 
            resources.ApplyResources(this.chkWindows, "chkWindows");
            this.chkWindows.Checked = true;
            this.chkWindows.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkWindows.Name = "chkWindows";
            // 
            // tbPasswort
            // 
            resources.ApplyResources(this.tbPasswort, "tbPasswort");
            this.tbPasswort.Name = "tbPasswort";
            // 
            // lbPasswort
            // 
            resources.ApplyResources(this.lbPasswort, "lbPasswort");
            this.lbPasswort.Name = "lbPasswort";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tc
            // 
            resources.ApplyResources(this.tc, "tc");
            this.tc.Controls.Add(this.tabServer);
            this.tc.Controls.Add(this.tabExtended);
            this.tc.Name = "tc";
            this.tc.SelectedIndex = 0;
            // 
            // tabServer
            // 
            resources.ApplyResources(this.tabServer, "tabServer");
            this.tabServer.Controls.Add(this.tbServers);
            this.tabServer.Controls.Add(this.tbFeedback);
            this.tabServer.Controls.Add(this.linkTest);
            this.tabServer.Controls.Add(this.tbDatabase);
            this.tabServer.Controls.Add(this.label3);
            this.tabServer.Controls.Add(this.tbPasswort);
            this.tabServer.Controls.Add(this.tbUser);
            this.tabServer.Controls.Add(this.lbPasswort);
            this.tabServer.Controls.Add(this.label2);
            this.tabServer.Controls.Add(this.label1);
            this.tabServer.Name = "tabServer";
            // 
            // tbServers
            // 
            resources.ApplyResources(this.tbServers, "tbServers");
            this.tbServers.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.tbServers.Name = "tbServers";
            // 
            // tbUser
            // 
            resources.ApplyResources(this.tbUser, "tbUser");
            this.tbUser.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.tbUser.Name = "tbUser";
            // 
            // DatabaseInstaller
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.pb_exit);
            this.Controls.Add(this.pb_ok);
            this.Controls.Add(this.chkWindows);
            this.Controls.Add(this.tc);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatabaseInstaller";
            this.tabExtended.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tbTimeout)).EndInit();
            this.tc.ResumeLayout(false);
            this.tabServer.ResumeLayout(false);
            this.tabServer.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
