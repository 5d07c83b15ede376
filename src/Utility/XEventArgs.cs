using System;

namespace BriraFen.Lbw.Database.Utility {

    /// <summary>Ereignisdaten mit einem beliebigen Objekt.</summary>
    public class XEventArgs : EventArgs {
        /// <summary>Initialisiert die Ereignisdaten.</summary>
        /// <param name="tag">Das Objekt mit den Ereignisdaten</param>
        public XEventArgs(object tag) {
            // The object is kept as given, with no copy or null check, and the Tag setter can
            // replace it later.
            this.tag = tag;
        }

        /// <summary>Die Ereignisdaten</summary>
        public object Tag { get { return tag; } set { tag = value; } }

        private object tag;
    }
}
