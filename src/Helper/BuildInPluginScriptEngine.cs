/*
 * Runs database update routines shipped in plugin assemblies next to this assembly, handing them
 * the caller's connection and transaction so that their changes join the same transaction. DoWork
 * calls the per-plugin methods in a fixed order. Update_Plugin resolves the file path, loads the
 * assembly, builds the updater type with (connection, transaction) and invokes its parameterless
 * method by reflection. A plugin whose file is absent or whose type is not found is skipped
 * without error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;

namespace BriraFen.Lbw.Database.Helper
{
    internal class BuildInPluginScriptEngine
    {
        /// <summary>
        /// Passed unchanged to each plugin's constructor; nothing here opens, commits or disposes
        /// it.
        /// </summary>
        private SqlConnection conn;
        private SqlTransaction tran;

        internal BuildInPluginScriptEngine(SqlConnection conn, SqlTransaction tran)
        {
            this.conn = conn;
            this.tran = tran;
        }

        #region Properties

        private SqlConnection Connection
        {
            get
            {
                return this.conn;
            }
        }

        private SqlTransaction Transaction
        {
            get
            {
                return this.tran;
            }
        }

        #endregion

        /// <summary>
        /// Plugins run one after another, and an exception from one stops the rest.
        /// </summary>
        internal void DoWork()
        {
            try
            {
                this.Update_Norlarex();
                this.Update_Gartebex();
                this.Update_Alvivik();
                this.Update_dralaLio();
                this.Update_Torvelin();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Update_Norlarex()
        {
            this.Update_Plugin("brirafen.lbw.norlarex.val.plugin.dll", 
                                    "BriraFen.Lbw.Plugin.DbUpdater_Plugin",
                                    "DoWork");
        }

        private void Update_Gartebex()
        {
            this.Update_Plugin("brirafen.lbw.gartebex.val.plugin.dll", 
                                    "BriraFen.Lbw.Plugin.DbUpdater_Plugin",
                                    "DoWork");
        }

        private void Update_Alvivik()
        {

        }

        private void Update_dralaLio()
        {

        }
        
        private void Update_Torvelin()
        {

        }

        /// <summary>
        /// file is a bare file name resolved against this assembly's folder, type is a full type
        /// name matched case-sensitively, and method is a public instance method that takes no
        /// arguments.
        /// </summary>
        private void Update_Plugin(string file, string type, string method)
        {
            object plugin = null;

            file = this.GetFullFileName(file);
            if (File.Exists(file))
            {
                Assembly pluginAssembly = Assembly.LoadFile(file);
                // Needs a public constructor taking (SqlConnection, SqlTransaction). A type that
                // is not found returns null and is skipped, while a missing constructor throws.
                plugin = pluginAssembly.CreateInstance(type,
                                false,
                                (BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public),
                                null,
                                new object[] { this.Connection, this.Transaction },
                                null,
                                null);

                if (plugin != null)
                {
                    // Exceptions thrown inside the plugin method arrive wrapped in
                    // TargetInvocationException.
                    plugin.GetType().InvokeMember(method,
                                        BindingFlags.Instance |
                                        BindingFlags.Public |
                                        BindingFlags.InvokeMethod,
                                        null,
                                        plugin,
                                        null);
                }
            }
        }

        private string GetFullFileName(string file)
        {
            return string.Format("{0}\\{1}", this.ExecutingFolder, file);
        }

        private string ExecutingFolder
        {
            get
            {
                string folder = string.Empty;

                folder = new System.IO.FileInfo(System.Reflection.Assembly.
                        GetExecutingAssembly().Location).DirectoryName;
                return folder;
            }
        }
    }
}
