/*
 * Helpers for Windows user account control. They check whether the process runs in the
 * Administrator role, start the program again with elevation, and mark a button with the shield
 * icon. RestartElevated only starts the new process; it neither waits for it nor ends the current
 * one.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

namespace BriraFen.Lbw.Database.Utility {

    /// <summary>Benutzerkontensteuerung: Administratorrechte prüfen und anfordern.</summary>
    internal static class Uac {
        /// <summary>Läuft das Programm mit Administratorrechten?</summary>
        internal static bool IsAdmin() {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>Startet das Programm mit denselben Parametern und Administratorrechten neu.</summary>
        internal static void RestartElevated() {
            // Element 0 of GetCommandLineArgs is the program itself, so the loop starts at 1.
            string[] args = Environment.GetCommandLineArgs();
            ProcessStartInfo info = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);
            for (int i = 1; i < args.Length; i++) {
                // Each argument is wrapped in double quotes and separated from the previous one by
                // a space, so the arguments a and b c become "a" "b c".
                info.Arguments += (i > 1 ? " \"" : "\"") + args[i] + "\"";
            }
            // The runas verb is honoured only when the start goes through the shell.
            info.UseShellExecute = true;
            info.Verb = "runas";
            Process.Start(info);
        }

        /// <summary>Zeigt das Schild-Symbol auf der Schaltfläche.</summary>
        internal static void AddShieldToButton(Button button) {
            // The system shield icon is scaled down to 16x16 pixels to fit the button.
            button.Image = new Bitmap(SystemIcons.Shield.ToBitmap(), 16, 16);
            button.ImageAlign = ContentAlignment.MiddleLeft;
            button.TextImageRelation = TextImageRelation.ImageBeforeText;
        }
    }
}
