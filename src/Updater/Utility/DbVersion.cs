namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Eine Version der Datenbank.</summary>
    public class DbVersion {
        /// <summary>Initialisiert die Version.</summary>
        /// <param name="number">Versionsnummer</param>
        public DbVersion(int number) {
            this.number = number;
        }

        /// <summary>Versionsnummer</summary>
        public int Number { get { return number; } }

        private int number;
    }
}
