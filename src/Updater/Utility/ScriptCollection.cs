using System.Collections.Generic;

namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Die Teile eines Skriptes in ihrer Reihenfolge.</summary>
    public class ScriptCollection : List<ScriptItem> {
    }
}
