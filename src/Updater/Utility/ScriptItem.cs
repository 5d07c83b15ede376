namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Ein Teil eines Skriptes, der in einem Befehl ausgeführt wird.</summary>
    public class ScriptItem {
        /// <summary>Initialisiert den Teil.</summary>
        /// <param name="script">SQL-Text</param>
        public ScriptItem(string script) {
            this.script = script;
        }

        /// <summary>SQL-Text</summary>
        public string Script { get { return script; } }

        private string script;
    }
}
