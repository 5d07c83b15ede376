using System;

namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Ereignisdaten mit der betroffenen Version.</summary>
    public class DbVersionEventArgs : EventArgs {
        /// <summary>Initialisiert die Ereignisdaten.</summary>
        /// <param name="dbVersion">Die Version</param>
        public DbVersionEventArgs(DbVersion dbVersion) {
            this.dbVersion = dbVersion;
        }

        /// <summary>Die Version</summary>
        public DbVersion DbVersion { get { return dbVersion; } }

        private DbVersion dbVersion;
    }
}
