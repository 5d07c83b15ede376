using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using BriraFen.Lbw.Database.Updater.Utility;
using BriraFen.Lbw.Database.Utility;



namespace BriraFen.Lbw.Database.Helper
{
	
	/// <summary>
	/// Liest die Installationsdatein für die IPS Daten aus Ressourcen und schreibt
	/// sie in eine Datenbank.
	/// </summary>
	internal class IpsDataInsertScriptEngine
	{
		private SqlConnection conn;
		private SqlTransaction tran;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="conn">Aktive Datenbankverbindung</param>
		/// <param name="tran">Laufende Transaktion</param>
		internal IpsDataInsertScriptEngine(SqlConnection conn, SqlTransaction tran)
		{
			this.conn = conn;
			this.tran = tran;
		}

		/// <summary>
		/// Aktive Datenbankverbindung
		/// </summary>
		private SqlConnection Connection
		{
			get
			{
				return conn;
			}
		}

		/// <summary>
		/// Laufende Transaktion
		/// </summary>
		private SqlTransaction Transaction
		{
			get
			{
				return tran;
			}
		}

		/// <summary>
		/// Startet die Ausführung...
		/// </summary>
		internal void DoWork()
		{
			string script			= string.Empty;
			SqlCommand cmd			= null;
			ScriptParser sparser	= null;

			try
			{
				script = this.LoadScript();

				sparser = new ScriptParser(script);
				sparser.Parse();

				cmd = new SqlCommand();
				cmd.Connection	 =	this.Connection;
				cmd.Transaction  =	this.Transaction;
				cmd.CommandTimeout = cmd.Connection.ConnectionTimeout;

				// All items run one after another on one command inside the caller's transaction.
				// The first failing item stops the rest, and the exception goes to the caller.
				foreach(ScriptItem si in sparser.ScriptCollection)
				{
					cmd.CommandText = si.Script;
					cmd.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				if(cmd != null)
				{
					cmd.Dispose();
				}
			}
		}


		/// <summary>
		/// Ermittelt und lädt das Sql-File
		/// </summary>
		/// <returns>Das geladene Sql-Skript</returns>
		private string LoadScript()
		{
			string ret = string.Empty;
			Assembly myAssembly = null;

			try
			{
				myAssembly = Assembly.GetExecutingAssembly();
				// The resource is compressed text. Zip.String2Byte turns it back into bytes, which
				// are then decoded as UTF-8.
				using (StreamReader sr = new StreamReader(myAssembly.GetManifestResourceStream("BriraFen.Lbw.Database.Resources.ips_data_all_2019.zsql"), Encoding.UTF8))
				{
					string tmpZippedScript	= sr.ReadToEnd();
					byte[] tmpScript		= Zip.String2Byte(tmpZippedScript);
					ret						= Encoding.UTF8.GetString(tmpScript);
				}

				// An empty script is returned unchanged, without GO lines.
				if(ret != null && ret != string.Empty)
				{
				    ret =this.PrepareScript(ret);
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			return ret;
		}

		/// <summary>
		///  Fügt in regelmäßigen Abständen GO ein. 
		/// </summary>
		/// <param name="script">Sql-Skript</param>
		/// <returns>Sql-Skript in dem regelmäßig ein Befehl wird ausgeführt wird eingefügt wurden.</returns>
		private string PrepareScript(string script)
		{
			string str  = "start";
			int counter =0;

			StringReader sr = new StringReader(script);
			StringBuilder sb = null;

			try
			{
				sb = new StringBuilder();
				while((str = sr.ReadLine()) != null)
				{
					counter++;
					// A GO line is written before every 50th input line. For example, 120 lines
					// get a GO before line 50 and before line 100, plus the final GO, so no batch
					// is longer than 50 lines.
					if(counter.Equals(50))
					{
						sb.AppendLine("GO");
						counter = 0;
					}

					// Every line is trimmed, so leading and trailing whitespace is lost.
					sb.AppendLine(str.Trim());
				}

				sb.AppendLine("GO");
				return sb.ToString();
			}
			catch(Exception e)
			{
				throw e;
			}
		}
	}
}
