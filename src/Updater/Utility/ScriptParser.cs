/*
 * Splits an SQL script into batches at lines that hold only GO, ignoring surrounding whitespace
 * and letter case, so each batch can be sent to the server as its own command. Parse must run
 * before ScriptCollection is read, and each call rebuilds the list from the stored script.
 */
using System;
using System.IO;
using System.Text;

namespace BriraFen.Lbw.Database.Updater.Utility {

    /// <summary>Zerlegt ein SQL-Skript an den Zeilen, die nur GO enthalten.</summary>
    public class ScriptParser {
        /// <summary>Initialisiert den Parser.</summary>
        /// <param name="script">SQL-Skript</param>
        public ScriptParser(string script) {
            this.script = script;
        }

        /// <summary>Die Teile nach Parse; leere Teile entfallen.</summary>
        public ScriptCollection ScriptCollection { get { return scriptCollection; } }

        /// <summary>Zerlegt das Skript.</summary>
        public void Parse() {
            StringBuilder sb = new StringBuilder();
            string line;

            // Clearing first makes a repeated Parse replace the earlier result instead of
            // appending to it.
            scriptCollection.Clear();
            // A null script is read as empty and yields an empty collection.
            using (StringReader sr = new StringReader(script ?? string.Empty)) {
                while ((line = sr.ReadLine()) != null) {
                    // Only whole lines match, so GO inside a line, such as a name [GOAL] or a
                    // trailing comment "-- GO", stays in the batch.
                    if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) {
                        this.Add(sb.ToString());
                        sb = new StringBuilder();
                    } else {
                        // AppendLine keeps the line breaks, so every part ends with a newline.
                        sb.AppendLine(line);
                    }
                }
            }
            // Flushes the text after the last GO; a script without any GO line becomes a single
            // part.
            this.Add(sb.ToString());
        }

        private void Add(string part) {
            // Blank parts, for example between two consecutive GO lines, are dropped.
            if (part.Trim().Length > 0) {
                scriptCollection.Add(new ScriptItem(part));
            }
        }

        private string script;
        private ScriptCollection scriptCollection = new ScriptCollection();
    }
}
