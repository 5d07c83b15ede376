using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriraFen.Lbw.Database.Tests
{
	/// <summary>
	/// Startet den SQL-Server-Ersatz (stubs/sqlserver) auf eigenem Port mit eigenem Datenordner
	/// und beendet ihn nach den Tests.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		private Process process;
		private string data = Path.Combine(Path.GetTempPath(), "lbw-tests-" + Guid.NewGuid().ToString("N"));
		private int counter;

		public ServerFixture()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the output folder until the stub script is found; TrimEnd('/') drops a
			// trailing slash, so GetDirectoryName returns the parent and not the same folder.
			while(!File.Exists(Path.Combine(root, "stubs/sqlserver/sqlserver.py")))
			{
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}

			// Keeps the port in 20000 to 39999: process id 12345 gives 32345, and 45000 gives
			// 25000.
			Port = 20000 + Process.GetCurrentProcess().Id % 20000;
			ProcessStartInfo info = new ProcessStartInfo("python3", string.Format("\"{0}/stubs/sqlserver/sqlserver.py\" --port {1} --data \"{2}\" --user sa --password Test-Passwort1", root, Port, data));
			info.UseShellExecute = false;
			process = Process.Start(info);

			// Polls the port. Attempts 0 to 100 each wait 100 ms, and attempt 101 rethrows, so
			// startup fails after 102 refused attempts, about ten seconds.
			for(int i = 0; ; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", Port).Close();
					break;
				}
				catch(SocketException)
				{
					if(i > 100)
					{
						throw;
					}
					Thread.Sleep(100);
				}
			}
		}

		public int Port { get; private set; }

		/// <summary>
		/// Konnektionstring ohne Datenbank
		/// </summary>
		public string Server
		{
			get { return string.Format("server=127.0.0.1,{0};uid=sa;pwd=Test-Passwort1", Port); }
		}

		public string Datenbank(string name)
		{
			return Server + ";database=" + name;
		}

		/// <summary>
		/// Liefert einen neuen Datenbanknamen
		/// </summary>
		public string NeuerName(string prefix)
		{
			// The first call returns prefix plus 1, for example "Plugin1"; Interlocked keeps names
			// unique across all tests sharing the fixture.
			return prefix + Interlocked.Increment(ref counter);
		}

		/// <summary>
		/// Installiert die Datenbank wie /mode:full und liefert den Exitcode
		/// </summary>
		public int Installiere(string name)
		{
			return Loader.Main(new string[] { "/mode:full", "/c:" + Server, "/d:" + name });
		}

		public int Anzahl(string name, string sql)
		{
			return Convert.ToInt32(Scalar(name, sql));
		}

		public object Scalar(string name, string sql)
		{
			// Opens a new connection per query; the using block closes it after ExecuteScalar.
			using(SqlConnection con = new SqlConnection(Datenbank(name)))
			{
				con.Open();
				return new SqlCommand(sql, con).ExecuteScalar();
			}
		}

		public void Dispose()
		{
			// Waits for the exit before deleting the data folder.
			process.Kill();
			process.WaitForExit();
			Directory.Delete(data, true);
		}
	}

	/// <summary>
	/// The name must match the Collection attribute on the test classes.
	/// </summary>
	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}
}
