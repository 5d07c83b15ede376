/*
 * Drives the installer and update windows through their private handlers and fields, reached by
 * reflection, against the server from the shared "Server" collection. A WinForms timer started in
 * the constructor runs every 100 ms. Whenever it finds an open form that has a private msgbox_text
 * field, it records the form's title and that text in meldungen and closes the form, so a message
 * does not block the test. Tests fill text boxes with Feld, fire handlers with Klick, and then
 * check the feedback text box, the recorded messages and the database through ServerFixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BriraFen.Lbw.Database.UI;
using BriraFen.Lbw.Database.Updater;
using Xunit;

namespace BriraFen.Lbw.Database.Tests
{
	/// <summary>
	/// Installations- und Updatefenster über ihre eigenen Handler (unter Xvfb)
	/// </summary>
	[Collection("Server")]
	public class FormTests : IDisposable
	{
		private ServerFixture server;
		/// <summary>
		/// Recorded messages in order, each formatted as "title: text".
		/// </summary>
		private List<string> meldungen = new List<string>();
		private Timer timer = new Timer();

		public FormTests(ServerFixture server)
		{
			this.server = server;
			// schließt jede Meldung (MessageBox) und merkt sich ihren Text
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// Copies OpenForms into a list first, because closing a form removes it from the
				// collection while it is being enumerated.
				foreach(Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
				{
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if(text != null)
					{
						meldungen.Add(form.Text + ": " + text.GetValue(form));
						form.Close();
					}
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			timer.Dispose();
		}

		/// <summary>
		/// Reads a private instance field by name; a wrong name makes GetField return null, and the
		/// following GetValue call then throws.
		/// </summary>
		private static T Feld<T>(object form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		private static void Klick(object form, string handler)
		{
			// Calls a private handler with the form as sender and null event arguments; an
			// exception inside the handler arrives wrapped in a TargetInvocationException.
			form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, null });
		}

		private DatabaseInstaller Installer(string passwort, string db)
		{
			DatabaseInstaller di = new DatabaseInstaller();
			di.Setup = new Setup();
			di.Show();
			Feld<TextBox>(di, "tbServers").Text = "127.0.0.1," + server.Port;
			Feld<TextBox>(di, "tbUser").Text = "sa";
			Feld<TextBox>(di, "tbPasswort").Text = passwort;
			Feld<TextBox>(di, "tbDatabase").Text = db;
			return di;
		}

		[Fact]
		public void InstallerTestetVerbindungUndInstalliertDieDatenbank()
		{
			string db = server.NeuerName("Fenster");
			using(DatabaseInstaller di = Installer("Test-Passwort1", db))
			{
				Klick(di, "linkTest_LinkClicked");
				Assert.True(Feld<Button>(di, "pb_ok").Enabled);
				Assert.Contains("Die Verbindung war erfolgreich.", Feld<TextBox>(di, "tbFeedback").Text);

				// After a successful connection test, the install runs all steps; the log must
				// begin with the first two steps and end with the last step and the success line.
				Klick(di, "pb_ok_Click");
				string log = Feld<TextBox>(di, "tbFeedback").Text;
				Assert.StartsWith("Datenbank anlegen ... OK!" + Environment.NewLine + "Tabellen anlegen ... OK!", log);
				Assert.EndsWith("Kunden-Plugins ausführen ... OK!" + Environment.NewLine + "Die Datenbank wurde erfolgreich installiert.", log);
				Assert.Equal(4, server.Anzahl(db, "SELECT Count(*) FROM [Help]"));

				// eine bestehende Datenbank ergibt eine Warnung
				Klick(di, "linkTest_LinkClicked");
				Assert.Equal(new string[] { "Warnung: Die Datenbank '" + db + "' existiert bereits." }, meldungen);

				// ihre Tabellen bestehen schon: der Schritt schlägt fehl und steht ohne OK
				Klick(di, "pb_ok_Click");
				log = Feld<TextBox>(di, "tbFeedback").Text;
				// "..." followed directly by "Error" shows that the failing step's line gets no "
				// OK!".
				Assert.Contains("Tabellen anlegen ...Error in Tabellen anlegen -> ", log);
				Assert.DoesNotContain("Tabellen anlegen ... OK!", log);
				Assert.EndsWith("Die Datenbank wurde nicht installiert.", log);
			}
		}

		[Fact]
		public void InstallerMeldetFehlendeDatenbankUndFehlgeschlageneVerbindung()
		{
			// An empty database name yields only a hint and no connection attempt, so the OK
			// button stays disabled.
			using(DatabaseInstaller di = Installer("Test-Passwort1", ""))
			{
				Klick(di, "linkTest_LinkClicked");
				Assert.Equal(new string[] { "Hinweis: Bitte den Namen der Datenbank angeben." + Environment.NewLine }, meldungen);
				Assert.False(Feld<Button>(di, "pb_ok").Enabled);
			}

			meldungen.Clear();
			// A wrong password yields exactly one message, which carries the server's login error,
			// and the feedback reports the failure.
			using(DatabaseInstaller di = Installer("falsch", "Egal"))
			{
				Klick(di, "linkTest_LinkClicked");
				Assert.Contains("Login failed for user 'sa'.", Assert.Single(meldungen));
				Assert.Equal("Die Verbindung ist fehlgeschlagen." + Environment.NewLine, Feld<TextBox>(di, "tbFeedback").Text);
				Assert.False(Feld<Button>(di, "pb_ok").Enabled);
			}

			meldungen.Clear();
			using(DatabaseInstaller di = Installer("", "Egal"))
			{
				// die Windows-Anmeldung braucht keinen Benutzernamen; hier wird sie abgewiesen
				Feld<CheckBox>(di, "chkWindows").Checked = true;
				Feld<TextBox>(di, "tbUser").Text = "";
				Klick(di, "pb_ok_Click");
				Assert.Empty(meldungen);
				Assert.StartsWith("Fehler:" + Environment.NewLine, Feld<TextBox>(di, "tbFeedback").Text);
			}
		}

		[Fact]
		public void OhneParameterNebenLbwExeWirdAbgelehnt()
		{
			// Puts an empty lbw.exe next to the test assembly; with no arguments, Main then
			// returns 1 and shows one message naming that file.
			string lbw = Path.Combine(Path.GetDirectoryName(typeof(Loader).Assembly.Location), "lbw.exe");
			File.WriteAllText(lbw, "");
			try
			{
				Assert.Equal(1, Loader.Main(new string[0]));
				Assert.Contains("lbw.exe", Assert.Single(meldungen));
			}
			finally
			{
				File.Delete(lbw);
			}
		}

		[Fact]
		public void UpdateFensterOhneErreichbarenServerEndetMit1()
		{
			// Port 1 with a two-second connect timeout makes the connection fail quickly; the
			// update window then ends with exit code 1.
			Assert.Equal(1, Loader.Main(new string[] { "/c:server=127.0.0.1,1;database=Lbw;uid=sa;pwd=x;connect timeout=2" }));
		}

		[Fact]
		public void UpdateFensterFuehrtUpdateAusUndSchliesstSichDanach()
		{
			string db = server.NeuerName("FensterUpdate");
			// The installed database is at version 1 and the bundled updates reach 2, as the info
			// text asserts.
			server.Installiere(db);
			List<string> hinweise = new List<string>();
			DbUpdate du = new DbUpdate();
			DbUpdater updater = new DbUpdater(server.Datenbank(db));
			// Notify receives the server's info messages, such as PRINT output, through
			// DbUpdater.Connection_InfoMessage.
			updater.Notify += delegate(object sender, Utility.XEventArgs e) { hinweise.Add((string)e.Tag); };
			updater.StepAfterRun += delegate(object sender, Updater.Utility.StepEventArgs e) { hinweise.Add(e.Step.Text); };
			du.Updater = updater;
			du.Show();
			string info = Feld<RichTextBox>(du, "tbInfo").Text;
			Assert.Contains("Aktuelle Version der Datenbank: 1", info);
			Assert.Contains("Version nach dem Update: 2", info);
			Assert.Contains("\"Start\".", info);

			Klick(du, "pb_ok_Click");
			Assert.True(du.IsSuccess);
			// Order traced: StepAfterRun for the "info:" line, then Notify from the message
			// printed while Update_2_Index.sql runs, then StepAfterRun for that script line.
			Assert.Equal(3, hinweise.Count);
			Assert.Equal("info:Version 2: Index für die Übersetzungen", hinweise[0]);
			// Monos SqlException.Message wiederholt den Text der Meldung
			Assert.StartsWith("Index [IX_Translation_Sprache] wird angelegt", hinweise[1]);
			Assert.Equal("Update_2_Index.sql", hinweise[2]);
			Assert.Equal(2, server.Anzahl(db, "SELECT MAX([Nummer]) FROM [DbVersion]"));

			// Pumps messages for up to 15 seconds so that the window can close itself after the
			// update succeeds.
			DateTime ende = DateTime.Now.AddSeconds(15);
			while(du.Visible && DateTime.Now < ende)
			{
				Application.DoEvents();
			}
			Assert.False(du.Visible);
		}
	}
}
