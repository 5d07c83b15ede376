/*
 * Runs a database update from a dialog and shows its progress as a formatted log. Assigning
 * Updater subscribes the form's handlers to the updater's events and writes an opening text with
 * the current and target version. Clicking OK then connects, runs and disconnects the updater
 * synchronously on the UI thread, while the event handlers append lines to tbInfo and call
 * Application.DoEvents so the window keeps repainting. An error handler sets Updater.Stop, which
 * suppresses the success text. On success, IsSuccess turns true and a timer closes the form after
 * ten seconds.
 */
using BriraFen.Lbw.Database.Utility;
using BriraFen.Lbw.Database.Updater.Utility;
using BriraFen.Lbw.Database.Updater;
using System;
using System.Timers;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Resources;   

namespace BriraFen.Lbw.Database.UI
{
  public class DbUpdate : System.Windows.Forms.Form
	{
    /// <summary>
    /// Looks up localized strings by key, such as "txtFehler", from the resources of the DbUpdate
    /// type.
    /// </summary>
    private ResourceManager resourceManager; 

        #region Constructor
		public DbUpdate()
		{
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      //
      // Ereignishandler registrieren 
      //
      this.Load += new System.EventHandler(this.DbUpdate_Load);

      this.resourceManager = new ResourceManager(typeof(DbUpdate));
		}
    #endregion

    #region ResourceManager
    private ResourceManager ResourceManager 
    {
      get {return this.resourceManager;}
      set {this.resourceManager = value;}
    }
    #endregion       

    #region Updater
    private DbUpdater dbupdater;
    internal DbUpdater Updater
    {
      get {return this.dbupdater;}
      // Every handler is subscribed and the opening text is written right away, so IstVersion and
      // SollVersion are read at assignment time; assigning the same instance twice would subscribe
      // each handler twice and write every log line twice.
      set
      {
        this.dbupdater=value;
        this.Updater.BeforeRun     += new XEventHandler(this.Updater_BeforeRun);
        this.Updater.AfterRun      += new XEventHandler(this.Updater_AfterRun);
        this.Updater.OnError       += new XEventHandler(this.Updater_OnError);
        this.Updater.VersionBeforeRun  += new DbVersionEventHandler(this.Updater_VersionBeforeRun);
        this.Updater.VersionAfterRun   += new DbVersionEventHandler(this.Updater_VersionAfterRun);
        this.Updater.StepBeforeRun += new StepEventHandler(this.Updater_StepBeforeRun);
        this.Updater.StepAfterRun  += new StepEventHandler(this.Updater_StepAfterRun);
        this.Updater.Notify        += new XEventHandler(this.Updater_Notify);
        this.openingMessage();
      }
    }
    #endregion       

    #region Updater_Notify
    /// <summary>
    /// Anzeige des Textes im Hinweisfenster
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Updater_Notify(object sender, XEventArgs e)
    {
      // The tag is treated as a string and written as a body line with a line break.
      this.addLine(e.Tag as string, true);
    }
    #endregion

    #region  IsSuccess
    /// <summary>
    /// Only successMessage sets this to true, and nothing resets it.
    /// </summary>
    private bool success;
    internal bool IsSuccess
    {
      get {return this.success;}
    }
    #endregion       

    #region Form load
		/// <summary>
		/// SynchronizingObject = this raises Elapsed on the form's thread, so timer_Elapsed may
		/// close the form directly.
		/// </summary>
		private void DbUpdate_Load(object sender, System.EventArgs e)
		{
      this.pb_ok.Click      += new System.EventHandler(this.pb_ok_Click);
      this.pb_exit.Click    += new System.EventHandler(this.pb_exit_Click);
      this.pb_ok.Enabled     = true;
      this.tt.SetToolTip(this.pb_ok, this.ResourceManager.GetString("txtUpdatedurchfuehren"));
      this.tt.SetToolTip(this.pb_exit, this.ResourceManager.GetString("txtFensterschliessen"));
      this.tt.SetToolTip(this, this.ResourceManager.GetString("txtDatenbankupdate"));
      this.tt.SetToolTip(this.tbInfo, this.ResourceManager.GetString("txtHinweisenFenster"));
      this.tt.SetToolTip(this.lbInfo, this.ResourceManager.GetString("txtHinweiseangezeigt"));
      this.timer.SynchronizingObject = this;
      this.timer.Elapsed += new ElapsedEventHandler(this.timer_Elapsed);
    }
    #endregion
    private ToolTip tt = new ToolTip();

    #region Buttons
    /// <summary>
    /// The whole update runs inside this handler; disabling pb_ok first means a click pumped by a
    /// handler's DoEvents call cannot start a second run.
    /// </summary>
    private void pb_ok_Click(object sender, EventArgs e)
		{
      this.pb_ok.Enabled = false;
    	this.lbInfo.Text = ResourceManager.GetString("txtMomentbitte");
			// altes Meldung entfernen
			this.tbInfo.Text = "";
      this.Updater.Connect();
      this.Updater.Run();
      this.Updater.Disconnect();

      // Updater_OnError sets Stop to true, so after a failed run the success text and the close
      // timer are skipped.
      if (!this.Updater.Stop) 
      {
        this.successMessage();
      }
		}

    /// <summary>
    /// Klick auf Exit-Button, Fenster wird geschlossen
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void pb_exit_Click(object sender, EventArgs e)
    {
      this.Close();
    }
    #endregion

    #region Timer
    /// <summary>
    /// Interval of 10000 ms, ten seconds; it is started only by successMessage and stops itself on
    /// the first Elapsed, so it closes the form once.
    /// </summary>
    System.Timers.Timer timer = new System.Timers.Timer(10000);
    private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      this.timer.Stop();
      this.pb_exit_Click(sender, System.EventArgs.Empty);
    }
    #endregion

    #region updater events
    private void Updater_BeforeRun(object sender, XEventArgs e)
    {
      this.addMainHeader(this.ResourceManager.GetString("txtUpdatewirdgestartet"));
    }

    /// <summary>
    /// Update repaints the label at once, because the UI thread is still busy inside Run and would
    /// not paint on its own.
    /// </summary>
    private void Updater_AfterRun(object sender, BriraFen.Lbw.Database.Utility.XEventArgs e)
    {
      this.addMainHeader(this.ResourceManager.GetString("txtUpdateerfolgreichdurchgefuehrt"));
     	this.lbInfo.Text = this.ResourceManager.GetString("txtUpdateerfolgreich");
			this.lbCurrent.Text = this.ResourceManager.GetString("txtUpdateerfolgreich");
			this.lbCurrent.Update();
    }

    /// <summary>
    /// The tag is cast directly to Exception; the message goes into the header and the full
    /// ToString output, including the stack trace, follows as a body line.
    /// </summary>
    private void Updater_OnError(object sender, BriraFen.Lbw.Database.Utility.XEventArgs e)
    {
      Exception exception = (Exception)e.Tag;
      this.addHeader(this.ResourceManager.GetString("txtFehler") + exception.Message);
      this.addLine(exception.ToString());
			this.lbCurrent.Text = this.ResourceManager.GetString("txtFehler") + exception.Message;
			this.lbCurrent.Update();
      // Setting Stop makes pb_ok_Click skip successMessage; pb_ok stays disabled, so only the exit
      // button remains.
      this.Updater.Stop = true;
      this.failureMessage(exception);
    }

    private void Updater_VersionBeforeRun(object sender, DbVersionEventArgs e)
    {
      this.addHeader(string.Format(this.ResourceManager.GetString("txtStarteVersion"), e.DbVersion.Number));
      Application.DoEvents();
    }

    private void Updater_VersionAfterRun(object sender, DbVersionEventArgs e)
    {
      this.addHeader(string.Format(this.ResourceManager.GetString("txtBeendeVersion"), e.DbVersion.Number));
			this.lbCurrent.Text = string.Format(this.ResourceManager.GetString("txtBeendeVersion"), e.DbVersion.Number);
			this.lbCurrent.Update();
      Application.DoEvents();
    }

    /// <summary>
    /// Ordinary steps are appended without a line break so that Updater_StepAfterRun completes the
    /// same line, e.g. "create.sql  Ok".
    /// </summary>
    private void Updater_StepBeforeRun(object sender, StepEventArgs e)
    {
      // Wenn "info:" im Anfang der Befehlszeile steht, wird der Text angezeigt und nicht
      // als SQL-Datei ausgeführt
      //
      if (!e.Step.Text.StartsWith("info:"))
      {
        this.addLine(string.Format("{0}", e.Step.Text), false);
      }
      else
			{
				// Replace removes every "info:" in the text, not only the prefix; for such steps
				// the "  Ok" from StepAfterRun lands on a line of its own.
				this.lbCurrent.Text = e.Step.Text.Replace("info:", "");
			}
			this.lbCurrent.Update();
      Application.DoEvents();
    }

    private void Updater_StepAfterRun(object sender, StepEventArgs e)
    {
      this.addLine(string.Format("  {0}", "Ok"));

      Application.DoEvents();
    }
    #endregion            
    #region Messages
    /// <summary>
    /// Clears the log, then lists the versions, the backup notes and the start instruction.
    /// </summary>
    private void openingMessage()
    {
      this.lbInfo.Text = this.ResourceManager.GetString("txtDatenbankupdate");
      // Meldung entfernen
      this.tbInfo.Text = "";
      this.addMainHeader(this.ResourceManager.GetString("txtDatenbankupdate"));
			this.addLine(string.Format(this.ResourceManager.GetString("txtDatenbankVersion"), this.Updater.IstVersion));
			this.addLine(string.Format(this.ResourceManager.GetString("txtDatenbankSollVersion"), this.Updater.SollVersion));
			this.addLine("");
			this.addLine(this.ResourceManager.GetString("txtSicherung"));
			this.addLine(this.ResourceManager.GetString("txtDatenSicherung"));
			this.addLine("");
			this.addLine(this.ResourceManager.GetString("txtStart"));
			// Strips the mnemonic marker from the button caption, so "&Start" appears as "Start".
			this.addLine(string.Format(this.ResourceManager.GetString("txtUpdate"), this.pb_ok.Text.Replace("&", "")));
			this.addLine("");
    }

    /// <summary>
    /// Only the title and status label change here; the details were already logged by
    /// Updater_OnError.
    /// </summary>
    private void failureMessage(Exception ex)
    {
      this.Text = this.ResourceManager.GetString("txtFehlerAufgetreten");
      this.lbInfo.Text = this.ResourceManager.GetString("txtFehler1");
    }

    /// <summary>
    /// Replaces the log with a success block framed by empty main-header lines, then starts the
    /// close timer, disables OK and records success.
    /// </summary>
    private void successMessage()
    {
      this.lbInfo.Text = this.ResourceManager.GetString("txtUpdateerfolgreich");
      // Meldung entfernen
      this.tbInfo.Text = "";
      this.addMainHeader("");
      this.addMainHeader(this.ResourceManager.GetString("txtUpdateerfolgreich"));
      this.addMainHeader("");
      this.addLine(this.ResourceManager.GetString("txtDatenbankErfolgreich"));
      this.addLine(this.ResourceManager.GetString("txtAktualisiert"));
			this.addLine("");
			this.addLine("");
			this.addLine(this.ResourceManager.GetString("txtFensterSchliessenFortfahren"));
			this.addLine(this.ResourceManager.GetString("txtFensterSchliesst"));
			this.addLine(this.ResourceManager.GetString("txtAutomatisch"));
			this.timer.Start();
      this.pb_ok.Enabled = false;
      this.success = true;
    }
    #endregion

    #region Text add

    private void addHeader(string s)
      {
     this.addHeader(s, true);
    }

    /// <summary>
    /// The three writers differ only in indent (5, 15, 25), font and color: main headers bold red
    /// size 10, headers bold black size 10, lines regular black size 8. Each one sets these on the
    /// box's selection and then appends the text. An empty string appends just the line break, and
    /// lf false leaves the caret on the same line for a continuation.
    /// </summary>
    private void addMainHeader(string s, bool lf)
    {
      Font font = new Font("Arial", 10, FontStyle.Bold);
			this.tbInfo.SelectionIndent = 5;
			this.tbInfo.SelectionLength = s.Length;
      this.tbInfo.SelectionFont = font;
      this.tbInfo.SelectionColor = Color.Red;
      if (s.Length != 0)
        this.tbInfo.AppendText(s);
      if (lf)
        this.tbInfo.AppendText(Environment.NewLine);
      
      // Update and DoEvents make each line visible at once while the blocking run continues.
      this.tbInfo.Update();
      Application.DoEvents();
    }

    private void addMainHeader(string s)
    {
      this.addMainHeader(s, true);
    }

    private void addHeader(string s, bool lf)
    {
      Font font = new Font("Arial", 10, FontStyle.Bold);
			this.tbInfo.SelectionIndent = 15;
			this.tbInfo.SelectionLength = s.Length;
      this.tbInfo.SelectionFont = font;
      this.tbInfo.SelectionColor = Color.Black;
      if (s.Length != 0)
        this.tbInfo.AppendText(s);
      if (lf)
        this.tbInfo.AppendText(Environment.NewLine);
      this.tbInfo.Update();
      Application.DoEvents();
    }

    private void addLine(string s)
    {
      this.addLine(s, true);
    }

    private void addLine(string s, bool lf)
    {
      Font font = new Font("Arial", 8, FontStyle.Regular);
			this.tbInfo.SelectionIndent = 25;
			this.tbInfo.SelectionLength = s.Length;
      this.tbInfo.SelectionFont = font;
      this.tbInfo.SelectionColor = Color.Black;
      if (s.Length != 0)
        this.tbInfo.AppendText(s);
      if (lf)
        this.tbInfo.AppendText(Environment.NewLine);
      this.tbInfo.Update();
      Application.DoEvents();
    }
    #endregion

    #region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The timer is not in the components container, so it is disposed here by hand.
				this.timer.Dispose();
			}
			base.Dispose( disposing );
		}
    #endregion

    #region ComponentDesignerGeneratedCode
		protected System.Windows.Forms.Button pb_exit;
		protected System.Windows.Forms.Button pb_ok;
		protected System.Windows.Forms.RichTextBox tbInfo;
    protected System.Windows.Forms.Label lbInfo;		
    protected System.Windows.Forms.GroupBox groupStatus;
    private System.Windows.Forms.Label lbCurrent;
		private System.ComponentModel.IContainer components;

		/// <summary>
    /// Methode zur Unterstützung des Designers
		///  
		/// verwendet wird der Codegenerator des Formular-Editors
		/// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbUpdate));
      this.groupStatus = new System.Windows.Forms.GroupBox();
      this.tbInfo = new System.Windows.Forms.RichTextBox();
      this.lbInfo = new System.Windows.Forms.Label();
      this.pb_exit = new System.Windows.Forms.Button();
      this.pb_ok = new System.Windows.Forms.Button();
      this.lbCurrent = new System.Windows.Forms.Label();
      this.groupStatus.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupStatus
      // 
      resources.ApplyResources(this.groupStatus, "groupStatus");
      this.groupStatus.Controls.Add(this.tbInfo);
      this.groupStatus.Name = "groupStatus";
      this.groupStatus.TabStop = false;
      // 
      // tbInfo
      // 
      resources.ApplyResources(this.tbInfo, "tbInfo");
      this.tbInfo.BackColor = System.Drawing.SystemColors.Control;
      this.tbInfo.Name = "tbInfo";
      this.tbInfo.ReadOnly = true;
      // 
      // lbInfo
      // 
      resources.ApplyResources(this.lbInfo, "lbInfo");
      this.lbInfo.BackColor = System.Drawing.SystemColors.Window;
      this.lbInfo.Name = "lbInfo";
      // 
      // pb_exit
      // 
      resources.ApplyResources(this.pb_exit, "pb_exit");
      this.pb_exit.Name = "pb_exit";
      // 
      // pb_ok
      // 
      resources.ApplyResources(this.pb_ok, "pb_ok");
      this.pb_ok.Name = "pb_ok";
      // 
      // lbCurrent
      // 
      resources.ApplyResources(this.lbCurrent, "lbCurrent");
      this.lbCurrent.Name = "lbCurrent";
      // 
      // DbUpdate
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ControlBox = false;
      this.Controls.Add(this.lbCurrent);
      this.Controls.Add(this.groupStatus);
      this.Controls.Add(this.lbInfo);
      this.Controls.Add(this.pb_exit);
      this.Controls.Add(this.pb_ok);
      this.Name = "DbUpdate";
      this.groupStatus.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
	}
}
