/*
 * The index database's schema: the script shipped inside this assembly as IndexSchema.sql, and the
 * tables and indexes it makes, which setup and repair compare with those a database holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace RalreTra.Engine.Data.Schema
{
    public static class IndexSchema
    {
        public static readonly string Script = ReadScript();

        private static string ReadScript()
        {
            using (StreamReader reader = new StreamReader(typeof(IndexSchema).Assembly.GetManifestResourceStream("RalreTra.Engine.Data.Schema.IndexSchema.sql")))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The script's tables and indexes that the database lacks, as "table NAME" or "index NAME".
        /// </summary>
        public static List<string> Missing(SqliteConnection db)
        {
            using (SqliteConnection schema = new SqliteConnection("Data Source=:memory:"))
            {
                schema.Open();
                Execute(schema, Script);
                return Objects(schema).Except(Objects(db)).ToList();
            }
        }

        public static List<string> Objects(SqliteConnection db, string type = null)
        {
            List<string> names = new List<string>();
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT type, name FROM sqlite_master WHERE type IN ('table', 'index') AND type = coalesce($type, type) ORDER BY type, name";
                cmd.Parameters.AddWithValue("$type", (object)type ?? System.DBNull.Value);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0) + " " + reader.GetString(1));
                    }
                }
            }
            return names;
        }

        public static void Execute(SqliteConnection db, string sql)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
