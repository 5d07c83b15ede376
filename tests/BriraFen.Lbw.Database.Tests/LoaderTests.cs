/*
 * Runs Loader.Main as the console entry point and checks its exit codes together with the database
 * contents that result. ServerFixture provides the server connection string, fresh database names
 * and a full installation; each update test installs its own database at version 1 first.
 */
using System;
using System.IO;
using Xunit;

namespace BriraFen.Lbw.Database.Tests
{
	/// <summary>
	/// Die Konsolenaufrufe über Loader.Main
	/// </summary>
	[Collection("Server")]
	public class LoaderTests
	{
		private ServerFixture server;

		public LoaderTests(ServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void VollinstallationLegtDatenbankMitAllenSchrittenAn()
		{
			string db = server.NeuerName("Voll");

			// Installiere returns the exit code of the full installation; 0 means success.
			Assert.Equal(0, server.Installiere(db));

			// Expected contents of a full installation: 4 help rows with binaries, 3 languages
			// that are their own default, 4 locked translations per language, 30 IpsDaten rows and
			// version 1.
			Assert.Equal(4, server.Anzahl(db, "SELECT Count(*) FROM [Help] WHERE [HelpBinary] IS NOT NULL"));
			Assert.Equal(3, server.Anzahl(db, "SELECT Count(*) FROM [Language] WHERE [Id] = [DefaultLanguage]"));
			foreach(string sprache in new string[] { "de", "en", "sl" })
			{
				Assert.Equal(4, server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Locked] = 1 AND [Sprache] = '" + sprache + "'"));
				// nur die nicht internen Einträge: 2 Kundentypen
				Assert.Equal(2, server.Anzahl(db, "SELECT Count(*) FROM [Translation] WHERE [Locked] = 0 AND [Key] LIKE 'KundeTyp - %' AND [Sprache] = '" + sprache + "'"));
			}
			Assert.Equal(30, server.Anzahl(db, "SELECT Count(*) FROM [IpsDaten]"));
			Assert.Equal(1, server.Anzahl(db, "SELECT MAX([Nummer]) FROM [DbVersion]"));
		}

		[Fact]
		public void VollinstallationOhneDatenbanknameEndetMit16()
		{
			// The connection string names only the server and no database, which gives exit code
			// 16.
			Assert.Equal(16, Loader.Main(new string[] { "/mode:full", "/c:" + server.Server }));
		}

		[Theory]
		[InlineData(0, new string[] { "-H" })]
		[InlineData(16, new string[] { "/mode:xyz", "/c:x" })]
		public void HilfeUndUnbekannterModus(int exitcode, string[] args)
		{
			// -H prints help and returns 0; an unknown mode returns 16.
			Assert.Equal(exitcode, Loader.Main(args));
		}

		[Fact]
		public void UpdateBringtDatenbankAufSollversionUndSchreibtEreignisprotokoll()
		{
			string db = server.NeuerName("Update");
			// A unique directory per run keeps the event log entries of other runs out of the
			// check.
			string log = Path.Combine(Path.GetTempPath(), "lbw-eventlog-" + Guid.NewGuid().ToString("N"));
			server.Installiere(db);
			// Sends event log writes to local files under that directory so that the test can read
			// them.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + log);
			try
			{
				Assert.Equal(0, Loader.Main(new string[] { "/mode:update", "/c:" + server.Datenbank(db) }));
				Assert.Equal(2, server.Anzahl(db, "SELECT MAX([Nummer]) FROM [DbVersion]"));

				// ein zweiter Lauf hat nichts zu tun
				Assert.Equal(0, Loader.Main(new string[] { "/mode:update", "/c:" + server.Datenbank(db) }));
				// The second run inserts no DbVersion row, so the count stays at 2, the rows for
				// versions 1 and 2.
				Assert.Equal(2, server.Anzahl(db, "SELECT Count(*) FROM [DbVersion]"));

				string eintraege = string.Join("\n", Array.ConvertAll(Directory.GetFiles(log, "*.log", SearchOption.AllDirectories), File.ReadAllText));
				Assert.Contains("von Version 1 auf Version 2", eintraege);
				Assert.Contains("muss nicht aktualisiert werden", eintraege);
			}
			finally
			{
				// Cleared so that later tests use the default event log again.
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
			}
		}

		[Fact]
		public void UpdateMitFehlerRolltVersionZurueckUndEndetMit1()
		{
			string db = server.NeuerName("UpdateFehler");
			server.Installiere(db);
			// der Index der Version 2 besteht schon, ihr Skript schlägt fehl
			server.Scalar(db, "CREATE INDEX [IX_Translation_Sprache] ON [Translation] ([Sprache])");

			// The failing script rolls back the whole version 2 transaction, including its
			// DbVersion insert, so the maximum stays 1 and the exit code is 1.
			Assert.Equal(1, Loader.Main(new string[] { "/mode:update", "/c:" + server.Datenbank(db) }));
			Assert.Equal(1, server.Anzahl(db, "SELECT MAX([Nummer]) FROM [DbVersion]"));
		}

		[Fact]
		public void UpdateOhneBeschreibbaresEreignisprotokollEndetMit1()
		{
			// die Ereignisquelle lässt sich nicht anlegen
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:/dev/null/lbw-eventlog");
			try
			{
				Assert.Equal(1, Loader.Main(new string[] { "/mode:update", "/c:server=127.0.0.1,1;database=Lbw;uid=sa;pwd=x;connect timeout=2" }));
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
			}
		}
	}
}
