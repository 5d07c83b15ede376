/*
 * Compiles a plugin from source into a fixed file name next to the Setup assembly, then installs
 * two databases. A database with the "Plugin" prefix must install with exit code 0 and gain the
 * plugin's KundeTyp row. With the "PluginFehler" prefix, the plugin throws after its insert, so
 * the install must return 1 and leave the Help table missing. The DLL is deleted even when an
 * assertion fails.
 */
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Xunit;

namespace BriraFen.Lbw.Database.Tests
{
	/// <summary>
	/// Kunden-Plugin neben dem Programm: läuft in der Transaktion der Installation, ein Fehler
	/// rollt die ganze Installation zurück.
	/// </summary>
	[Collection("Server")]
	public class SetupTests
	{
		/// <summary>
		/// Inserts through the given transaction, then throws only when the database name begins
		/// with "PluginFehler", so the insert must be rolled back.
		/// </summary>
		private const string Plugin = @"
namespace BriraFen.Lbw.Plugin
{
	public class DbUpdater_Plugin
	{
		private System.Data.SqlClient.SqlConnection conn;
		private System.Data.SqlClient.SqlTransaction tran;

		public DbUpdater_Plugin(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlTransaction tran)
		{
			this.conn = conn;
			this.tran = tran;
		}

		public void DoWork()
		{
			new System.Data.SqlClient.SqlCommand(""INSERT INTO [KundeTyp] ([Id], [Bezeichnung], [Intern]) VALUES (NEWID(), N'Plugin', 1)"", conn, tran).ExecuteNonQuery();
			if (conn.Database.StartsWith(""PluginFehler""))
			{
				throw new System.InvalidOperationException(""Plugin-Fehler"");
			}
		}
	}
}";

		private ServerFixture server;

		public SetupTests(ServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void PluginLaeuftInDerTransaktionUndEinFehlerRolltAllesZurueck()
		{
			string datei = Path.Combine(Path.GetDirectoryName(typeof(Setup).Assembly.Location), "brirafen.lbw.norlarex.val.plugin.dll");
			CompilerParameters parameter = new CompilerParameters(new string[] { "System.dll", "System.Data.dll" }, datei);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameter, Plugin);
			// Errors also holds warnings, so any warning fails the test too.
			Assert.Empty(results.Errors);
			try
			{
				// Names like "Plugin1" start with "Plugin" but not with "PluginFehler", so here
				// the plugin does not throw.
				string db = server.NeuerName("Plugin");
				Assert.Equal(0, server.Installiere(db));
				Assert.Equal(1, server.Anzahl(db, "SELECT Count(*) FROM [KundeTyp] WHERE [Bezeichnung] = N'Plugin'"));

				db = server.NeuerName("PluginFehler");
				Assert.Equal(1, server.Installiere(db));
				// die Datenbank entsteht außerhalb der Transaktion, ihre Tabellen nicht
				Assert.Equal(0, server.Anzahl(db, "SELECT Count(*) FROM syscolumns WHERE [ID] = OBJECT_ID('Help')"));
			}
			finally
			{
				// Removes the plugin so it stays out of the folder after this test.
				File.Delete(datei);
			}
		}
	}
}
