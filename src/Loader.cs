using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Timers;
using System.Windows.Forms;
using BriraFen.Lbw.Database.Updater;
using BriraFen.Lbw.Database.Updater.Utility;
using BriraFen.Lbw.Database.UI;
using BriraFen.Lbw.Database.Utility;

namespace BriraFen.Lbw.Database
{
	/// <summary>
	/// Enthält alle Grundfunktionen zum Ausführen des In- oder Updates der Datenbank.
	/// </summary>
	internal class Loader
	{

		/// <summary>
		/// Statuswert
		/// </summary>
		int Result_Okay = 0;

		/// <summary>
		/// Statuswert
		/// </summary>
		int Result_WrongCommand = 16;

		/// <summary>
		/// Statuswert
		/// </summary>
		int Result_GeneralError = 1;

		/// <summary>
		/// Mode
		/// </summary>
		private static readonly string Mode_Full = "full";

		/// <summary>
		/// Mode
		/// </summary>
		private static readonly string Mode_Update = "update";


		/// <summary>
		/// Programmeinstellungen
		/// </summary>
		private Setup setup;
		private DbUpdater dbupdater;



		/// <summary>
		/// Returnwert Programm
		/// </summary>
		private int errorCode;
		private ResourceManager resourceManager;

		private List<string> args = new List<string>();
		private string mode = string.Empty;
		private string connectionstring = string.Empty;
		private string databasename = string.Empty;
		private string appfolder = string.Empty;


		/// <summary>
		/// Windows Forms dialogs need a single-threaded apartment.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			Loader ldr = new Loader();

			foreach (string item in args)
			{
				ldr.Args.Add(item);
			}

			ldr.Start();
			return ldr.ErrorCode;
		}

		private ResourceManager ResourceManager
		{
			get
			{
				return resourceManager;
			}
			set
			{
				resourceManager = value;
			}
		}

		private List<string> Args
		{
			get
			{
				if(args == null)
				{
					throw new NullReferenceException("Parameter nicht initialisiert!");
				}

				return args;
			}
			set
			{
				args = value;
			}
		}
		private int ErrorCode
		{
			get
			{
				return errorCode;
			}
			set
			{
				errorCode = value;
			}
		}

		private string Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}

		/// <summary>
		/// Konnektionstring
		/// </summary>
		private string Connectionstring
		{
			get
			{
				// The placeholder #machine# is replaced by the local computer name.
				string returnvalue = connectionstring.Replace("#machine#", Environment.MachineName);

				// In full mode the first "database=" entry is removed, so the connection goes to
				// the server rather than to a database. The match is case-sensitive. For example,
				// "database=X;server=Y" becomes ";server=Y" and then "server=Y". Only the first
				// cleanup that matches is applied.
				if(this.IsModeFull)
				{
					string[] items = returnvalue.Split(';');
					foreach(string item in items)
					{
						if(item.StartsWith("database="))
						{
							returnvalue = returnvalue.Replace(item, "");
							break;
						}
					}
				
					if(returnvalue.StartsWith(";"))
					{
						returnvalue = returnvalue.Substring(1);
					}
					else if(returnvalue.EndsWith(";"))
					{
						returnvalue = returnvalue.Substring(0, returnvalue.Length - 1);
					}
					else if(returnvalue.Contains(";;"))
					{
						returnvalue = returnvalue.Replace(";;", ";");
					}
				}

				return returnvalue;
			}
			set
			{
				connectionstring = value;
			}
		}



		/// <summary>
		/// Databasename
		/// </summary>
		private string Databasename
		{
			get
			{
				return databasename;
			}
			set
			{
				databasename = value;
			}
		}

		/// <summary>
		/// Ist FullMode
		/// </summary>
		private bool IsModeFull
		{
			get
			{
				return Mode.Equals(Mode_Full);
			}
		}

		/// <summary>
		/// Ist UpdateMode
		/// </summary>
		private bool IsModeUpdate
		{
			get
			{
				return Mode.Equals(Mode_Update);
			}
		}


		/// <summary>
		/// Programmeinstellungen
		/// </summary>
		private Setup Setup
		{
			get
			{
				if(setup == null)
				{
					setup = new Setup();
				}
				return setup;
			}
		}

		/// <summary>
		/// Updater
		/// </summary>
		private DbUpdater DBUpdater
		{
			get
			{
				if(dbupdater == null)
				{
					// Created once, with the connection string as it is on first access; later
					// parameter changes do not reach it.
					dbupdater = new DbUpdater(Connectionstring);
				}
				return dbupdater;
			}
		}

		/// <summary>
		/// Prüft ob Datenbankinstaller gestartet werden kann
		/// </summary>
		private bool CanStartInstallerWindows
		{
			get
			{
				// prüfen ob im aktuellen Verzeichnis ein weiteres vorhanden ist
				string installerLocation	= new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
				// If lbw.exe lies in the same folder as this program, the window installer is
				// refused and the exit code is 1.
				FileInfo checkFile			= new FileInfo(string.Format(@"{0}\lbw.exe", installerLocation));
				bool canstart				= ! checkFile.Exists;

				return canstart;
			}
		}



		/// <summary>
		/// Startet die Anwendung
		/// </summary>
		private void Start()
		{
			resourceManager = new ResourceManager(typeof(BriraFen.Lbw.Database.UI.DatabaseInstaller));
			this.PrepareParameters();

			// With no argument the installer window is shown. A single help argument does nothing
			// and exits with 0. Any other single argument opens the update window. With two or
			// more arguments, /mode: decides.
			if(Args.Count == 0)
			{
				// Programm wurde ohne jeglichen Parameter gestartet -> falls die Anwendung nicht aus der Volumen Lbw.exe CD gestartet wurde dann kann der Datenbankinstaller gestartet werden
				if(CanStartInstallerWindows)
				{
					// Windows Installer Instanz anzeigen
					InstallDatabaseWindows();
				}
				else
				{
					ErrorCode = Result_GeneralError;
					MessageBox.Show(ResourceManager.GetString("txtNichtgestartet"), resourceManager.GetString("txtFehler1"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
			}
			else if(Args.Count == 1 
				&& IsHelpWanted(Args[0]))
			{
			}
			else if(Args.Count == 1)
			{
				// Programm wurde mit Parameter /mode:x gestartet -> Windows Instanz zeigen (für die Historie)
				InstallDatabaseUpdateWindows();
				return;
			}
			else if(IsModeFull)
			{
				// Datenbankinstanz mit Konsolenausgabe
				InstallDatabaseConsole();
			}
			else if(IsModeUpdate)
			{
				// Datenbankupdate für den Server und die Clients
				InstallDatabaseUpdateConsole();
			}
			else
			{
				Out(ResourceManager.GetString("Der Parameter '/mode:' konnte nicht erkannt werden."));
				ErrorCode = Result_WrongCommand;
			}
		}

		/// <summary>
		/// Datenkbankinstallation auf Fenster ausgeben
		/// </summary>
		private void InstallDatabaseWindows()
		{
			try
			{
				if(!BriraFen.Lbw.Database.Utility.Uac.IsAdmin())
				{
					DialogResult statusAdmin = MessageBox.Show(resourceManager.GetString("txtNotAsAdmin"), this.ResourceManager.GetString("txtDatenbankinstallation"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					if(statusAdmin.Equals(DialogResult.Yes))
					{
						// After the elevated restart, this instance still ends with exit code 0.
						BriraFen.Lbw.Database.Utility.Uac.RestartElevated();
					}
					else
					{
						DatabaseInstaller di = new DatabaseInstaller();
						di.Setup = Setup;
						Application.Run(di);
					}
				}
				else
				{
					DatabaseInstaller di = new DatabaseInstaller();
					di.Setup = Setup;
					Application.Run(di);
				}
				ErrorCode = Result_Okay;
			}
			catch (Exception ex)
			{
				ErrorCode = Result_GeneralError;
				MessageBox.Show(string.Format(this.resourceManager.GetString("txtExitProgram"), ex.Message), this.resourceManager.GetString("txtAllgemeinerFehler"));
			}
		}


		/// <summary>
		/// Datenbankinstallation in Konsole ausgeben
		/// </summary>
		private void InstallDatabaseConsole()
		{
			string connectionstring = Connectionstring;
			string databasename		= Databasename;

			try
			{
				// Without /d: the program stops with exit code 16 before connecting.
				if(Databasename.Length == 0)
				{
					Out(resourceManager.GetString("Der Parameter '/d:' konnte nicht erkannt werden."));
					ErrorCode = Result_WrongCommand;
					return;
				}

				Setup.OnError += new XEventHandler(Setup_OnError);

				// Handlers are attached before Run, so every step reports on the console.
				foreach(Step step in Setup)
				{
					step.BeforeRun += new XEventHandler(this.Step_BeforeRun);
					step.AfterRun		   +=new XEventHandler(this.Step_AfterRun);
					step.ErrorOccured += new XEventHandler(Step_ErrorOccured);
				}

				Setup.Connect(connectionstring, databasename);
				Setup.Run();
				Setup.Disconnect();
			}
			catch (Exception e)
			{
				Out(string.Format(resourceManager.GetString("txtFehlerAufgetreten"), e.Message));
				ErrorCode = Result_GeneralError;
				// The connection is also released when an error occurs.
				Setup.Disconnect();
			}
		}

		/// <summary>
		/// Bei Fehler ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Setup_OnError(object sender, XEventArgs e)
		{
			Exception ex = (Exception)e.Tag;
			Out(resourceManager.GetString("Ein Fehler ist aufgetreten..."));
			Out(ex.Message);
			// Setting Stop halts the remaining steps, and the exit code becomes 1.
			setup.Stop = true;
			ErrorCode = Result_GeneralError;
		}

		/// <summary>
		/// Schritt vor dem Start ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Step_BeforeRun(object sender, XEventArgs e)
		{
			Step step = (Step)e.Tag;
			Out( step.Text + " ...");
		}

		/// <summary>
		/// Schritt nach dem Start ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Step_AfterRun(object sender, XEventArgs e)
		{
			Console.Write(" OK!");
			Out("");
		}

		/// <summary>
		/// Schrittfehler ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Step_ErrorOccured(object sender, XEventArgs e)
		{
			Exception ex = (Exception)e.Tag;
			Out(string.Format("Error in {0} -> {1}", ((Step)sender).Text , ex.ToString()));
			setup.Stop = true;
			ErrorCode = Result_GeneralError;
		}


		/// <summary>
		/// Aktuallisierung der Datenbank durchführen
		/// </summary>
		private void InstallDatabaseUpdateConsole()
		{
			
			try
			{
				if (this.DBUpdater != null)
				{
					this.DBUpdater.OnError += new XEventHandler(this.UpdateStep_OnError);
					this.DBUpdater.VersionBeforeRun += new DbVersionEventHandler(this.UpdateStep_VersionBeforeRun);
					this.DBUpdater.VersionAfterRun += new DbVersionEventHandler(this.UpdateStep_VersionAfterRun);
					this.DBUpdater.StepBeforeRun += new StepEventHandler(this.UpdateStep_StepBeforeRun);
					this.DBUpdater.StepAfterRun += new StepEventHandler(this.UpdateStep_StepAfterRun);

					// A higher target version runs the update. An equal version only logs and
					// exits with 0. A lower target version is an error with exit code 1.
					if (this.DBUpdater.SollVersion > this.DBUpdater.IstVersion)
					{
						this.DBUpdater.Connect();
						this.DBUpdater.Run();

						// A failed version has set Stop and the exit code 1; no success is logged then.
						if (!this.DBUpdater.Stop)
							Log(string.Format(this.ResourceManager.GetString("txtDatenbankupdateErfolgreich"), this.DBUpdater.IstVersion.ToString(), this.DBUpdater.SollVersion.ToString()), EventLogEntryType.Information);
					}
					else if (this.DBUpdater.SollVersion == this.DBUpdater.IstVersion)
					{
						ErrorCode = Result_Okay;
						Log("Die Datenbank muss nicht aktualisiert werden!", EventLogEntryType.Information);
					}
					else if (this.DBUpdater.SollVersion < this.DBUpdater.IstVersion)
					{
						ErrorCode = Result_GeneralError;
						Log("Die Datenbank ist bereits aktueller als diese Updateroutine unterstützt.");
					}
				}
				else
				{
					ErrorCode = Result_WrongCommand;
					Log(this.ResourceManager.GetString("txtParameterFehler"));
				}
			}
			catch(Exception e)
			{
				Log(string.Format(this.ResourceManager.GetString("txtDatenbankupdateFehler"), e.ToString()));
				ErrorCode = Result_GeneralError;
			}
		}

		/// <summary>
		/// UpdateStep vor dem Start ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateStep_VersionBeforeRun(object sender, DbVersionEventArgs e)
		{
			Out(string.Format(this.ResourceManager.GetString("txtStarteVersion"), e.DbVersion.Number.ToString()));
		}

		/// <summary>
		/// UpdateStep nach dem Start ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateStep_VersionAfterRun(object sender, DbVersionEventArgs e)
		{
			Out(string.Format(this.ResourceManager.GetString("txtVersionAbgeschlossen"), e.DbVersion.Number.ToString()));
		}

		/// <summary>
		/// Step vor dem Start ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateStep_StepBeforeRun(object sender, StepEventArgs e)
		{
			Out(string.Format(this.ResourceManager.GetString("txtStart"), e.Step.Text));
		}

		/// <summary>
		/// Step nach dem Start ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateStep_StepAfterRun(object sender, StepEventArgs e)
		{
			Out(string.Format(this.ResourceManager.GetString("txtAbgeschlossen"), e.Step.Text));
		}

		/// <summary>
		/// OnError ausgeben
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateStep_OnError(object sender, XEventArgs e)
		{
			Out(((Exception)e.Tag).Message);
			Log(((Exception)e.Tag).ToString());

			ErrorCode = Result_GeneralError;
		}


		/// <summary>
		/// Datenkbankupdate auf Fenster ausgeben
		/// </summary>
		private void InstallDatabaseUpdateWindows()
		{
			try
			{
				DbUpdate dbupdate = new DbUpdate();
				dbupdate.Updater = DBUpdater;
				dbupdate.ShowDialog();
				if(dbupdate.IsSuccess)
				{
					ErrorCode = Result_Okay;
				}
				else
				{
					ErrorCode = Result_GeneralError;
				}
			}
			catch(Exception)
			{
				ErrorCode = Result_GeneralError;
			}
		}

		/// <summary>
		/// Prüft ob eine Hilfeanfrage gestartet wurde
		/// </summary>
		/// <param name="para">Suchzeichenkette</param>
		/// <returns>true or false</returns>
		private bool IsHelpWanted(string para)
		{
			bool ret = false;
			// The argument is lowercased, so "/H" and "-H" also count.
			para = para.ToLower();

			List<string> helpArguments = new List<string>();
			helpArguments.Add("/?");
			helpArguments.Add("/h");
			helpArguments.Add("-?");
			helpArguments.Add("-h");

			if(helpArguments.Contains(para))
			{
				ret = true;
			}

			return ret;

		}

		/// <summary>
		/// Prüft die Parameter ob sie einen Wert haben
		/// </summary>
		private void PrepareParameters()
		{
			Mode			= GetPara("/mode:");
			Connectionstring= GetPara("/c:");	
			Databasename	= GetPara("/d:");
			
		}

		/// <summary>
		/// Liefert den Inhalt des Parameters
		/// </summary>
		/// <param name="id">String /mode: oder /c: oder /d:</param>
		/// <returns>Der Inhalt oder "" falls der Paramter vorhanden aber leer ist.</returns>
		private string GetPara(string id)
		{
			string returnvalue = string.Empty;

			foreach(string item in Args)
			{
				// Only the prefix is lowercased; the argument is compared as given. When the
				// prefix appears several times, the last argument wins, and a missing one gives
				// "". For example, "/d:Lbw" gives "Lbw".
				if(item.StartsWith(id.ToLower()))
				{
					returnvalue = item.Replace(id.ToLower(), "");
				}
			}

			return returnvalue;
		}



		/// <summary>
		/// Trägt einen Event in der WindowsEventDatei ein
		/// </summary>
		/// <param name="msg">Aufzuzeichneter Text</param>
		private static void Log(string msg)
		{
			Log(msg, EventLogEntryType.Error);
		}

		/// <summary>
		/// Trägt einen Event in der WindowsEventDatei ein
		/// </summary>
		/// <param name="msg">Aufzuzeichneter Text</param>
		/// <param name="logtype">Typ der Meldung (Information, Warning, Error)</param>
		private static void Log(string msg, EventLogEntryType logtype)
		{
			// Creating an event source needs administrator rights. The source is registered in the
			// Application log only on first use; where that or the entry fails, the message goes to
			// the console instead.
			try
			{
				if(!EventLog.SourceExists("Liegenschaftsbewertung Datenbank Update"))
				{
					EventLog.CreateEventSource("Liegenschaftsbewertung Datenbank Update", "Application");
				}
				using(EventLog eventLog = new EventLog())
				{
					eventLog.Source = "Liegenschaftsbewertung Datenbank Update";
					eventLog.WriteEntry(msg, logtype);
				}
			}
			catch(Exception)
			{
				Out(msg);
			}
		}

		/// <summary>
		/// Schreibt einen Text aufs Bildschirm
		/// </summary>
		/// <param name="msg">Der Text</param>
		private static void Out(string msg)
		{
			Console.WriteLine(msg);
		}
	}
}
