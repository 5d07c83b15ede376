using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Resources;

namespace BriraFen.Lbw.Database.Helper
{
	/// <summary>
	///  Enthält alle erforderlichen Anweisungen um Basishilfe in die Datenbank einzufügen. 
	/// </summary>
	internal class BuildInHelpScriptEngine
	{
		private SqlConnection conn;
		private SqlTransaction tran;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="conn">Aktive Datenbankverbindung</param>
		/// <param name="tran">Laufende Transaktion</param>
		internal BuildInHelpScriptEngine(SqlConnection conn, SqlTransaction tran)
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
		/// Startet die Ausführung
		/// </summary>
		internal void DoWork()
		{
			DataTable dt = null;

			try
			{
				dt = this.GetDataTableFromXmlRessource();
				
				// If the XML does not give exactly one table, nothing is imported and no error is
				// raised.
				if(dt != null)
				{
					foreach(DataRow dr in dt.Rows)
					{
						// The row must exist before the update runs, because the UPDATE only
						// changes rows that already exist. A missing Key/Sprache pair is first
						// inserted without HelpBinary, and the update then fills it in.
						this.CheckRowExists(dr);
						this.UpdateRow(dr);
					}

				}
					
			
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Aktualisiert einen ganz bestimmten Hilfseintrag
		/// </summary>
		/// <param name="row">Eine Datenzeile aus einer DataTable</param>
		private void UpdateRow(DataRow row)
		{
			SqlCommand cmd = null;

			try
			{
				cmd = new SqlCommand("UPDATE [Help] SET [HelpBinary]=@HelpBinary WHERE [Key]=@Key AND [Sprache]=@Sprache");
				cmd.Connection	 =	this.Connection;
				cmd.Transaction  =	this.Transaction;
				// The command timeout reuses the connection's timeout in seconds, so slow
				// statements get the same limit as opening the connection.
				cmd.CommandTimeout = Connection.ConnectionTimeout;
				cmd.Parameters.Add("@Key", SqlDbType.NVarChar, 255).Value			= row["Key"].ToString();
				// Sprache is sent as NVarChar(2), so language codes are expected as two
				// characters, for example "de".
				cmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2).Value		= row["Sprache"].ToString();
				cmd.Parameters.Add("@HelpBinary", SqlDbType.Image).Value	= row["HelpBinary"];
				cmd.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Prüft ob die zu importierende Zeile bereits vorhanden ist 
		/// falls nicht wird die Zeile angelegt
		/// </summary>
		/// <param name="row">Die zu übergebende Datenzeile aus einer DataTable</param>
		private void CheckRowExists(DataRow row)
		{
			string key	= string.Empty;
			string desc = string.Empty;
			string lang = string.Empty;
			SqlCommand cmd = null;
			SqlDataReader dr = null;

			try
			{
				try
				{
					key		= row["Key"].ToString();
					desc	= row["Description"].ToString();
					lang	= row["Sprache"].ToString();
				
					cmd = new SqlCommand("SELECT * FROM [Help] WHERE [Key]=@Key AND [Sprache]=@Sprache");
					cmd.Connection	 =	this.Connection;
					cmd.Transaction  =	this.Transaction;
					cmd.CommandTimeout = Connection.ConnectionTimeout;
					cmd.Parameters.Add("@Key", SqlDbType.NVarChar, 255).Value		= key;
					cmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2).Value		= lang;
					dr = cmd.ExecuteReader(CommandBehavior.SingleResult);
				
					// The reader is closed before the INSERT because it is still open on the same
					// connection and transaction.
					if(!dr.HasRows)
					{
						if(!dr.IsClosed)
						{
							dr.Close();
						}

						cmd = new SqlCommand("INSERT INTO [Help] ([Key], [Description], [Sprache]) VALUES (@Key, @Description, @Sprache)");
						cmd.Connection	 =	this.Connection;
						cmd.Transaction  =	this.Transaction;
						cmd.CommandTimeout = Connection.ConnectionTimeout;
						cmd.Parameters.Add("@Key", SqlDbType.NVarChar, 255).Value			= key;
						// Description is sent as NVarChar(50).
						cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 50).Value	= desc;
						cmd.Parameters.Add("@Sprache", SqlDbType.NVarChar, 2).Value			= lang;
						cmd.ExecuteNonQuery();
					}
				}
				catch(Exception e)
				{
					throw e;
				}
			}
			finally
			{
				// The reader is also closed here when the select or the insert throws.
				if(dr != null && !dr.IsClosed)
				{
					dr.Close();
				}
			}
		}



		/// <summary>
		/// Erstellt aus dem Inhalt der einzelen XML Ressourcen die Datetabelle
		/// </summary>
		/// <returns>Datatabelle mit allen zu bearbeitenden Zeilen</returns>
		private DataTable GetDataTableFromXmlRessource()
		{
			DataTable dt = null;
			DataSet ds = null;

			ds = new DataSet();
			ds.ReadXml(this.LoadStream());
			// Only a dataset with a single table is used; any other count gives null.
			if(ds.Tables.Count == 1)
			{
				dt = ds.Tables[0];
			}

			return dt;
		}

		/// <summary>
		/// Ruft den Ressource Manager auf und holt die Textkonstante. Sie wird anschließend in 
		/// ein MemoryStream umgewandelt und zurückgegeben.
		/// </summary>
		/// <returns>Ein MemoryStream mit den hilfseinträgen im XML Format.</returns>
		private Stream LoadStream()
		{
			MemoryStream stream = null;
			string str = string.Empty;
			ResourceManager rm = null;

			rm = new ResourceManager("BriraFen.Lbw.Database.Resources.Help", Assembly.GetExecutingAssembly());
			// This one resource string holds the whole XML. It is turned into UTF-8 bytes so that
			// ReadXml can read it as a stream.
			str = rm.GetString("lbwsc_help_de_en");

			byte[] bytes = Encoding.UTF8.GetBytes(str);
			stream = new MemoryStream(bytes);

			return stream;
		}
	}
}
