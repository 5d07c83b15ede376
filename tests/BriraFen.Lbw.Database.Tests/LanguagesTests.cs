/*
 * Tests BuildInLanguagesScriptEngine in two ways. The private GetLockedTranslation parser is
 * called by reflection without any database. DoWork is run a second time on a freshly installed
 * database after SQL has changed it, which checks that locked rows are restored, unlocked rows are
 * kept, languages are aligned with their default language, and no alignment happens when the
 * DefaultLanguage column is missing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using BriraFen.Lbw.Database.Helper;
using Xunit;

namespace BriraFen.Lbw.Database.Tests
{
	/// <summary>
	/// Regeln des BuildInLanguagesScriptEngine: Übersetzungsdatei, gesperrte Zeilen, Sprachenabgleich
	/// </summary>
	[Collection("Server")]
	public class LanguagesTests
	{
		private ServerFixture server;

		public LanguagesTests(ServerFixture server)
		{
			this.server = server;
		}

		private static DataTable Lies(string inhalt)
		{
			MethodInfo method = typeof(BuildInLanguagesScriptEngine).GetMethod("GetLockedTranslation", BindingFlags.Instance | BindingFlags.NonPublic);
			try
			{
				// The engine gets a null connection and transaction, because parsing the text
				// needs no database.
				return (DataTable)method.Invoke(new BuildInLanguagesScriptEngine(null, null), new object[] { inhalt });
			}
			catch(TargetInvocationException ex)
			{
				// Rethrows the inner exception so that Assert.Throws sees the ArgumentException
				// itself and not the reflection wrapper.
				throw ex.InnerException;
			}
		}

		[Fact]
		public void UebersetzungsdateiKopfzeileBestimmtTrennzeichen()
		{
			// The header line selects the separator, semicolon or comma; the data row then yields
			// its three values in order, and a two-column header throws.
			Assert.Equal(new object[] { "A", "Text", "Eins" }, Lies("Key;Property;Wert\nA;Text;Eins").Rows[0].ItemArray);
			Assert.Equal(new object[] { "B", "Text", "Zwei" }, Lies("Key,Property,Wert\nB,Text,Zwei").Rows[0].ItemArray);
			Assert.Throws<ArgumentException>(() => Lies("Key;Wert"));
		}

		/// <summary>
		/// Führt die Übersetzungen auf einer installierten Datenbank erneut aus
		/// </summary>
		private void ErneutAusfuehren(string db, string vorher)
		{
			using(SqlConnection con = new SqlConnection(server.Datenbank(db)))
			{
				con.Open();
				// The preparing SQL and DoWork share one transaction, which is committed only if
				// both succeed.
				SqlTransaction tran = con.BeginTransaction();
				new SqlCommand(vorher, con, tran).ExecuteNonQuery();
				new BuildInLanguagesScriptEngine(con, tran).DoWork();
				tran.Commit();
			}
		}

		[Fact]
		public void GesperrteZeilenWerdenAusDerDateiErsetztUngesperrteBleiben()
		{
			string db = server.NeuerName("Gesperrt");
			server.Installiere(db);

			ErneutAusfuehren(db, "UPDATE [Translation] SET [Wert] = N'geändert' WHERE [Key] = N'MenuDatei' AND [Sprache] = N'de'\n" +
								 "INSERT INTO [Translation] ([Key], [Property], [Sprache], [Wert], [Locked]) VALUES (N'Eigen', N'Text', N'de', N'bleibt', 0)");

			// The value of MenuDatei in de was changed to 'geändert'; the rerun restores 'Datei'
			// and leaves one row, not two.
			Assert.Equal("Datei", server.Scalar(db, "SELECT [Wert] FROM [Translation] WHERE [Key] = N'MenuDatei' AND [Sprache] = N'de'"));
			Assert.Equal(1, server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Key] = N'MenuDatei' AND [Sprache] = N'de'"));
			Assert.Equal("bleibt", server.Scalar(db, "SELECT [Wert] FROM [Translation] WHERE [Key] = N'Eigen'"));
			// generierte Einträge kommen nicht doppelt
			Assert.Equal(2, server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Key] LIKE 'KundeTyp - %' AND [Sprache] = N'de'"));
		}

		[Fact]
		public void SpracheMitAndererStandardspracheWirdAngeglichen()
		{
			string db = server.NeuerName("Abgleich");
			server.Installiere(db);

			ErneutAusfuehren(db, "INSERT INTO [Language] ([Id], [Bezeichnung], [DefaultLanguage], [Ordinal]) VALUES (N'fr', N'Französisch', N'de', 3)\n" +
								 "INSERT INTO [Translation] ([Key], [Property], [Sprache], [Wert], [Locked]) VALUES (N'NurFr', N'Text', N'fr', N'weg', 0)");

			// The fr language names de as its default, so after the rerun fr has as many rows as
			// de, takes the value of MenuDatei from de, and loses the row NurFr that exists only
			// in fr.
			Assert.Equal(server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Sprache] = N'de'"),
						 server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Sprache] = N'fr'"));
			Assert.Equal("Datei", server.Scalar(db, "SELECT [Wert] FROM [Translation] WHERE [Key] = N'MenuDatei' AND [Sprache] = N'fr'"));
			Assert.Equal(0, server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Key] = N'NurFr'"));
		}

		[Fact]
		public void OhneSpalteDefaultLanguageWirdNichtAngeglichen()
		{
			string db = server.NeuerName("OhneStandard");
			server.Installiere(db);

			ErneutAusfuehren(db, "ALTER TABLE [Language] DROP COLUMN [DefaultLanguage]\n" +
								 "DELETE FROM [Language] WHERE [Id] = N'sl'");

			// With DefaultLanguage dropped, the deleted sl row is still restored (Anzahl returns
			// the scalar, here its Ordinal of 2) and gets its 4 locked translations.
			Assert.Equal(2, server.Anzahl(db, "SELECT [Ordinal] FROM [Language] WHERE [Id] = N'sl'"));
			Assert.Equal(4, server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Locked] = 1 AND [Sprache] = N'sl'"));
		}
	}
}
