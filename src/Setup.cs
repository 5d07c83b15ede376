using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using BriraFen.Lbw.Database.Helper;
using BriraFen.Lbw.Database.Updater.Utility;
using BriraFen.Lbw.Database.Utility;

namespace BriraFen.Lbw.Database
{
	/// <summary>
	/// Installiert eine neue Datenbank. Die Schritte entstehen im Konstruktor, damit die Aufrufer
	/// ihre Handler vor Connect anhängen können.
	/// </summary>
	internal class Setup : IEnumerable<Step>
	{
		/// <summary>
		/// Bei einem Fehler, Tag = die Ausnahme
		/// </summary>
		public event XEventHandler OnError;

		private List<Step> steps = new List<Step>();
		private SqlConnection connection;
		private SqlTransaction transaction;
		private string databasename = string.Empty;
		private bool connected;
		private bool stop;
		private int timeOut = 30;

		/// <summary>
		/// Konstruktor
		/// </summary>
		public Setup()
		{
			steps.Add(new Step("Datenbank anlegen", this.CreateDatabase));
			steps.Add(new Step("Tabellen anlegen", this.CreateTables));
			steps.Add(new Step("Hilfe einfügen", () => new BuildInHelpScriptEngine(connection, transaction).DoWork()));
			steps.Add(new Step("Übersetzungen einfügen", () => new BuildInLanguagesScriptEngine(connection, transaction).DoWork()));
			steps.Add(new Step("IPS-Daten einfügen", () => new IpsDataInsertScriptEngine(connection, transaction).DoWork()));
			steps.Add(new Step("Kunden-Plugins ausführen", () => new BuildInPluginScriptEngine(connection, transaction).DoWork()));
		}

		/// <summary>
		/// Verbindung zum Server besteht
		/// </summary>
		public bool Connected
		{
			get
			{
				return connected;
			}
		}

		/// <summary>
		/// Bricht die restlichen Schritte ab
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
		/// Timeout der eigenen Befehle in Sekunden
		/// </summary>
		public int TimeOut
		{
			get
			{
				return timeOut;
			}
			set
			{
				timeOut = value;
			}
		}

		public IEnumerator<Step> GetEnumerator()
		{
			return steps.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return steps.GetEnumerator();
		}

		/// <summary>
		/// Öffnet die Verbindung zum Server
		/// </summary>
		/// <param name="connectionstring">Konnektionstring ohne Datenbank</param>
		/// <param name="databasename">Die zu installierende Datenbank</param>
		public void Connect(string connectionstring, string databasename)
		{
			this.databasename = databasename;
			try
			{
				connection = new SqlConnection(connectionstring);
				connection.Open();
				connected = true;
			}
			catch(Exception ex)
			{
				connected = false;
				this.Error(ex);
			}
		}

		/// <summary>
		/// Führt die Schritte nacheinander aus; am Ende wird bestätigt oder bei Abbruch zurückgerollt.
		/// </summary>
		public void Run()
		{
			foreach(Step step in steps)
			{
				if(Stop)
				{
					break;
				}

				Exception ex = step.Run();
				if(ex != null)
				{
					Stop = true;
					this.Error(ex);
				}
			}

			if(transaction != null)
			{
				if(Stop)
				{
					transaction.Rollback();
				}
				else
				{
					transaction.Commit();
				}
				transaction = null;
			}
		}

		/// <summary>
		/// Schließt die Verbindung
		/// </summary>
		public void Disconnect()
		{
			if(transaction != null)
			{
				transaction.Rollback();
				transaction = null;
			}
			if(connection != null)
			{
				connection.Close();
			}
			connected = false;
		}

		/// <summary>
		/// Legt die Datenbank an, falls sie fehlt (außerhalb der Transaktion), und beginnt die
		/// Transaktion der weiteren Schritte.
		/// </summary>
		private void CreateDatabase()
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM SYSDATABASES WHERE Name=@name", connection);
			cmd.CommandTimeout = TimeOut;
			cmd.Parameters.AddWithValue("@name", databasename);
			if((int)cmd.ExecuteScalar() == 0)
			{
				// Ein Datenbankname kann kein Parameter sein
				cmd = new SqlCommand(string.Format("CREATE DATABASE [{0}]", databasename.Replace("]", "]]")), connection);
				cmd.CommandTimeout = TimeOut;
				cmd.ExecuteNonQuery();
			}

			connection.ChangeDatabase(databasename);
			transaction = connection.BeginTransaction();
		}

		/// <summary>
		/// Legt die Tabellen mit dem Schema-Skript an
		/// </summary>
		private void CreateTables()
		{
			ScriptParser sparser = new ScriptParser(LoadResource("Schema.sql"));
			sparser.Parse();

			foreach(ScriptItem si in sparser.ScriptCollection)
			{
				SqlCommand cmd = new SqlCommand(si.Script, connection, transaction);
				cmd.CommandTimeout = TimeOut;
				cmd.ExecuteNonQuery();
			}
		}

		private void Error(Exception ex)
		{
			if(OnError != null)
			{
				OnError(this, new XEventArgs(ex));
			}
		}

		/// <summary>
		/// Liest ein Skript aus den Ressourcen
		/// </summary>
		/// <param name="name">Dateiname unter Resources</param>
		/// <returns>Der Text oder null, falls die Ressource fehlt</returns>
		internal static string LoadResource(string name)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BriraFen.Lbw.Database.Resources." + name);
			if(stream == null)
			{
				return null;
			}

			using(StreamReader sr = new StreamReader(stream, Encoding.UTF8))
			{
				return sr.ReadToEnd();
			}
		}
	}
}
