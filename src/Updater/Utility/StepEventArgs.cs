using System;

namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Ereignisdaten mit dem betroffenen Schritt.</summary>
    public class StepEventArgs : EventArgs {
        /// <summary>Initialisiert die Ereignisdaten.</summary>
        /// <param name="step">Der Schritt</param>
        public StepEventArgs(Step step) {
            this.step = step;
        }

        /// <summary>Der Schritt</summary>
        public Step Step { get { return step; } }

        private Step step;
    }
}
