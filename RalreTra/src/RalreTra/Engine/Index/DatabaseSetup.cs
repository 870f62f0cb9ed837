/*
 * Sets up, repairs and compacts the engine's index database, Index.db in the context's data
 * folder, and logs what it finds and does through the context's log.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using RalreTra.Engine.Data.Schema;

namespace RalreTra.Engine.Index
{
    /// <summary>
    /// Every public wizard opens its own connection to the index file and disposes it before
    /// returning, so calls can come in any order.
    /// </summary>
    public class DatabaseSetup
    {
        /// <summary>
        /// Read once, when the object is built, so SearchContext.Initialize must have run first;
        /// otherwise this is null and the first use of FileName throws.
        /// </summary>
        private SearchContext m_context = SearchContext.Current;

        private string FileName
        {
            get { return Path.Combine(m_context.DataPath, "Index.db"); }
        }

        /// <summary>
        /// Creates the database, or adds what it lacks of the schema.
        /// </summary>
        public void RunSetupWizard()
        {
            // Checked before Open, because opening a SQLite file that is not there creates it;
            // this flag is what picks "Created" over "Updated" in the log.
            bool exists = File.Exists(FileName);
            using (SqliteConnection db = Open())
            {
                List<string> missing = IndexSchema.Missing(db);
                if (missing.Count == 0)
                {
                    m_context.Log.WriteLog("Index database {0} is up to date", FileName);
                    return;
                }
                // When anything is missing, the whole script runs, not just the missing parts.
                IndexSchema.Execute(db, IndexSchema.Script);
                m_context.Log.WriteLog("{0} index database {1}: {2}", exists ? "Updated" : "Created", FileName, string.Join(", ", missing));
            }
        }

        /// <summary>
        /// Checks the database's integrity, restores what it lacks of the schema and rebuilds
        /// every index.
        /// </summary>
        public void RunRepairWizard()
        {
            // Repair and shrink stop here rather than let Open create an empty database.
            if (!Found())
            {
                return;
            }
            using (SqliteConnection db = Open())
            {
                using (SqliteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA integrity_check";
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        // Each row is one finding; problems are only logged and do not stop the
                        // repair below.
                        while (reader.Read())
                        {
                            m_context.Log.WriteLog("Integrity check: {0}", reader.GetString(0));
                        }
                    }
                }
                List<string> missing = IndexSchema.Missing(db);
                if (missing.Count > 0)
                {
                    IndexSchema.Execute(db, IndexSchema.Script);
                    m_context.Log.WriteLog("Restored {0}", string.Join(", ", missing));
                }
                // Without arguments, REINDEX rebuilds every index in the database.
                IndexSchema.Execute(db, "REINDEX");
                m_context.Log.WriteLog("Rebuilt {0}", string.Join(", ", IndexSchema.Objects(db, "index")));
            }
        }

        /// <summary>
        /// Compacts the database file.
        /// </summary>
        public void PreConversionShrink()
        {
            if (!Found())
            {
                return;
            }
            // Measured before VACUUM rewrites the file; the second size is read after the
            // connection is disposed.
            long before = new FileInfo(FileName).Length;
            using (SqliteConnection db = Open())
            {
                IndexSchema.Execute(db, "VACUUM");
            }
            m_context.Log.WriteLog("Compacted {0} from {1} to {2} bytes", FileName, before, new FileInfo(FileName).Length);
        }

        private bool Found()
        {
            if (File.Exists(FileName))
            {
                return true;
            }
            m_context.Log.WriteLog("Index database {0} not found", FileName);
            return false;
        }

        private SqliteConnection Open()
        {
            // With pooling off, disposing the connection really closes the file, so no handle
            // stays open between wizard steps.
            SqliteConnection db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileName, Pooling = false }.ToString());
            db.Open();
            return db;
        }
    }
}
