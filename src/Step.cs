using System;
using BriraFen.Lbw.Database.Utility;

namespace BriraFen.Lbw.Database
{
	/// <summary>
	/// Ein einzelner Schritt der Installation oder des Updates.
	/// </summary>
	public class Step
	{
		/// <summary>
		/// Vor dem Ausführen, Tag = der Schritt
		/// </summary>
		public event XEventHandler BeforeRun;

		/// <summary>
		/// Nach erfolgreichem Ausführen, Tag = der Schritt
		/// </summary>
		public event XEventHandler AfterRun;

		/// <summary>
		/// Bei einem Fehler, Sender = der Schritt, Tag = die Ausnahme
		/// </summary>
		public event XEventHandler ErrorOccured;

		private string text;
		private Action action;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="text">Anzeigetext des Schrittes</param>
		/// <param name="action">Die auszuführende Arbeit</param>
		internal Step(string text, Action action)
		{
			this.text = text;
			this.action = action;
		}

		/// <summary>
		/// Anzeigetext
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
		}

		/// <summary>
		/// Führt den Schritt aus
		/// </summary>
		/// <returns>Die aufgetretene Ausnahme oder null</returns>
		internal Exception Run()
		{
			if(BeforeRun != null)
			{
				BeforeRun(this, new XEventArgs(this));
			}

			try
			{
				action();
			}
			catch(Exception ex)
			{
				if(ErrorOccured != null)
				{
					ErrorOccured(this, new XEventArgs(ex));
				}
				return ex;
			}

			if(AfterRun != null)
			{
				AfterRun(this, new XEventArgs(this));
			}
			return null;
		}
	}
}
