using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BriraFen.Lbw.Database.Updater.Utility;
using BriraFen.Lbw.Database.Utility;

namespace BriraFen.Lbw.Database.Updater
{
	/// <summary>
	/// Bringt eine bestehende Datenbank auf die mitgelieferte Version. Jede Version läuft in einer
	/// eigenen Transaktion; ihre Befehlsliste steht in Resources\Update_&lt;Nummer&gt;.txt.
	/// </summary>
	internal class DbUpdater
	{
		public event XEventHandler BeforeRun;
		public event XEventHandler AfterRun;
		public event XEventHandler OnError;
		public event XEventHandler Notify;
		public event DbVersionEventHandler VersionBeforeRun;
		public event DbVersionEventHandler VersionAfterRun;
		public event StepEventHandler StepBeforeRun;
		public event StepEventHandler StepAfterRun;

		private string connectionstring;
		private SqlConnection connection;
		private int istVersion = -1;
		private bool stop;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="connectionstring">Konnektionstring mit Datenbank</param>
		public DbUpdater(string connectionstring)
		{
			this.connectionstring = connectionstring;
		}

		/// <summary>
		/// Höchste Version in der Datenbank; einmal gelesen, damit die Meldungen nach dem Update
		/// die Ausgangsversion zeigen.
		/// </summary>
		public int IstVersion
		{
			get
			{
				if(istVersion < 0)
				{
					using(SqlConnection con = new SqlConnection(connectionstring))
					{
						con.Open();
						object value = new SqlCommand("SELECT MAX([Nummer]) FROM [DbVersion]", con).ExecuteScalar();
						istVersion = value == DBNull.Value ? 0 : Convert.ToInt32(value);
					}
				}
				return istVersion;
			}
		}

		/// <summary>
		/// Höchste mitgelieferte Version
		/// </summary>
		public int SollVersion
		{
			get
			{
				int version = 0;
				foreach(string name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
				{
					Match match = Regex.Match(name, @"\.Update_(\d+)\.txt$");
					if(match.Success)
					{
						version = Math.Max(version, int.Parse(match.Groups[1].Value));
					}
				}
				return version;
			}
		}

		/// <summary>
		/// Bricht die restlichen Versionen ab
		/// </summary>
		public bool Stop
		{
			get
			{
				return stop;
			}
			set
			{
				stop = value;
			}
		}

		/// <summary>
		/// Öffnet die Verbindung; PRINT-Meldungen der Skripte gehen an Notify.
		/// </summary>
		public void Connect()
		{
			connection = new SqlConnection(connectionstring);
			connection.Open();
			connection.InfoMessage += this.Connection_InfoMessage;
		}

		/// <summary>
		/// Schließt die Verbindung
		/// </summary>
		public void Disconnect()
		{
			if(connection != null)
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Führt alle Versionen über der Istversion bis zur Sollversion aufsteigend aus.
		/// </summary>
		public void Run()
		{
			Raise(BeforeRun, null);

			for(int number = IstVersion + 1; number <= SollVersion && !Stop; number++)
			{
				string commands = Setup.LoadResource(string.Format("Update_{0}.txt", number));
				if(commands != null)
				{
					this.RunVersion(new DbVersion(number), commands);
				}
			}

			if(!Stop)
			{
				Raise(AfterRun, null);
			}
		}

		/// <summary>
		/// Führt eine Version in einer eigenen Transaktion aus; ein Fehler rollt sie zurück.
		/// </summary>
		private void RunVersion(DbVersion version, string commands)
		{
			SqlTransaction transaction = connection.BeginTransaction();
			try
			{
				if(VersionBeforeRun != null)
				{
					VersionBeforeRun(this, new DbVersionEventArgs(version));
				}

				foreach(string line in commands.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Step step = new Step(line.Trim(), null);
					if(StepBeforeRun != null)
					{
						StepBeforeRun(this, new StepEventArgs(step));
					}

					// "info:" wird nur angezeigt, jede andere Zeile nennt ein SQL-Skript
					if(!step.Text.StartsWith("info:"))
					{
						this.RunScript(step.Text, transaction);
					}

					if(StepAfterRun != null)
					{
						StepAfterRun(this, new StepEventArgs(step));
					}
				}

				SqlCommand cmd = new SqlCommand("INSERT INTO [DbVersion] ([Nummer], [Datum]) VALUES (@Nummer, GETDATE())", connection, transaction);
				cmd.Parameters.Add("@Nummer", SqlDbType.Int).Value = version.Number;
				cmd.ExecuteNonQuery();
				transaction.Commit();

				if(VersionAfterRun != null)
				{
					VersionAfterRun(this, new DbVersionEventArgs(version));
				}
			}
			catch(Exception ex)
			{
				transaction.Rollback();
				Stop = true;
				Raise(OnError, ex);
			}
		}

		private void RunScript(string file, SqlTransaction transaction)
		{
			string script = Setup.LoadResource(file);
			if(script == null)
			{
				throw new FileNotFoundException("Updateskript nicht gefunden", file);
			}

			ScriptParser sparser = new ScriptParser(script);
			sparser.Parse();
			foreach(ScriptItem si in sparser.ScriptCollection)
			{
				new SqlCommand(si.Script, connection, transaction).ExecuteNonQuery();
			}
		}

		private void Connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			Raise(Notify, e.Message);
		}

		private void Raise(XEventHandler handler, object tag)
		{
			if(handler != null)
			{
				handler(this, new XEventArgs(tag));
			}
		}
	}
}
