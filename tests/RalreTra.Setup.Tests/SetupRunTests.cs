/*
 * Seed writes keys the way Mono stores them, and Key maps a registry path onto that layout:
 * CurrentUser goes under .mono/registry, other roots under reg, with subkey names lowercased. Run
 * deletes any earlier log, starts mono with quoted arguments and a trimmed environment, waits for
 * exit, and asserts the run completed before returning the log. Each test seeds keys or files,
 * runs one or more commands, and checks which keys, values and files remain.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.Test.CommandLineParsing;
using Xunit;

namespace RalreTra.Setup.Tests
{
    /// <summary>
    /// Runs Setup.exe under Mono as its user does, each test in a temporary home holding the run's
    /// registry (Mono keeps each key as a folder with a values.xml), log and index database.
    /// </summary>
    [Collection("Setup runs")]
    public class SetupRunTests : IDisposable
    {
        static readonly string Exe = typeof(CommandLineDictionary).Assembly.Location;
        /// <summary>
        /// 64-bit processes find 32-bit software keys under Wow6432Node, so seeded paths include it
        /// when pointers are 8 bytes.
        /// </summary>
        static readonly string Wow = IntPtr.Size == 8 ? @"Wow6432Node\" : "";
        const string Package = "{620493c4-604c-417f-878d-ddf5bc6ac6b8}";
        readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// XDG_DATA_HOME is removed for each run, so Setup falls back to HOME/.local/share for its
        /// log and index.
        /// </summary>
        string Data(string file)
        {
            return Path.Combine(m_dir, ".local", "share", "RalreTra", file);
        }

        /// <summary>
        /// Runs Setup.exe with the arguments and returns the log the run wrote.
        /// </summary>
        string Run(params string[] args)
        {
            // Deleting the previous log ensures the assertions read only this run's output.
            if (File.Exists(Data("Setup.log")))
            {
                File.Delete(Data("Setup.log"));
            }
            // Each argument is wrapped in double quotes, so a path containing spaces stays one
            // argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ", new[] { Exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = m_dir
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(m_dir, "reg");
            psi.EnvironmentVariables["HOME"] = m_dir;
            // Dropping these makes data fall back under HOME and leaves the child process with no
            // display.
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            psi.EnvironmentVariables.Remove("DISPLAY");
            using (Process p = Process.Start(psi))
            {
                // Draining stdout before WaitForExit keeps the child from blocking on a full pipe.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            string log = File.ReadAllText(Data("Setup.log"));
            Assert.Contains("Setup Complete!", log);
            return log;
        }

        string Key(string key)
        {
            string[] parts = key.Split('\\');
            // For example, LocalMachine\Software\Classes maps to
            // m_dir/reg/LocalMachine/software/classes.
            string root = parts[0] == "CurrentUser" ? Path.Combine(m_dir, ".mono", "registry") : Path.Combine(m_dir, "reg");
            return Path.Combine(new[] { root, parts[0] }.Concat(parts.Skip(1).Select(p => p.ToLowerInvariant())).ToArray());
        }

        /// <summary>
        /// Writes a key with name/value pairs as Mono's registry keeps it.
        /// </summary>
        void Seed(string key, params object[] pairs)
        {
            XElement values = new XElement("values");
            for (int i = 0; i < pairs.Length; i += 2)
            {
                // Each value gets type int for int arguments and string otherwise; a key with no
                // pairs gets an empty values element.
                values.Add(new XElement("value", new XAttribute("name", pairs[i]), new XAttribute("type", pairs[i + 1] is int ? "int" : "string"), pairs[i + 1]));
            }
            values.Save(Path.Combine(Directory.CreateDirectory(Key(key)).FullName, "values.xml"));
        }

        string Value(string key, string name)
        {
            string file = Path.Combine(Key(key), "values.xml");
            // Returns null when the key has no values.xml or no value of that name.
            return File.Exists(file) ? XElement.Load(file).Elements().Where(e => (string)e.Attribute("name") == name).Select(e => e.Value).FirstOrDefault() : null;
        }

        [Theory]
        [InlineData("INSTALL")]
        [InlineData("UNINSTALL")]
        public void InstallAndUninstall_RemoveOldEntriesAndKeepThisVersion(string command)
        {
            Version v = typeof(CommandLineDictionary).Assembly.GetName().Version;
            string products = @"LocalMachine\Software\Classes\Installer\Products\";
            string uninstall = @"LocalMachine\Software\" + Wow + @"Microsoft\Windows\CurrentVersion\Uninstall\";
            string vs = @"LocalMachine\Software\" + Wow + @"Microsoft\VisualStudio\9.0\";
            Seed(@"CurrentUser\Software\Classes\.ralretra");
            Seed(@"LocalMachine\Software\Classes\RalreTra.Package");
            Seed(products + "Old", "ProductName", "RalreTra Code Search - Professional Edition", "Version", 0x02030010);
            // The version packs major << 24 | minor << 16 | build from this assembly, so this
            // entry counts as the current version and must be kept.
            Seed(products + "Current", "ProductName", "RalreTra - Code Search Pro Desktop", "Version", v.Major << 24 | v.Minor << 16 | v.Build);
            // An unrelated product name, so it is kept even though it carries an older version.
            Seed(products + "Other", "ProductName", "Another Product", "Version", 0x02030010);
            Seed(@"ClassesRoot\Installer\Products\Old", "ProductName", "RalreTra Code Search - Professional", "Version", 0x01000000);
            Seed(@"LocalMachine\Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\Old\InstallProperties", "DisplayName", "RalreTra - Code Search Pro Desktop", "Version", 0x01000000);
            Seed(uninstall + "Old", "DisplayName", "RalreTra Code Search - Professional", "Version", 0x01000000);
            Seed(vs + @"Packages\" + Package, "CodeBase", "x");
            Seed(vs + @"InstalledProducts\RalreTra.VisualStudio.VisualStudioPlugin", "Package", Package);
            // Holds the package's menu entry next to an unrelated one, which must survive either
            // command.
            Seed(vs + "Menus", Package, ", 1000, 1", "{other}", ", 1000, 1");
            Directory.CreateDirectory(Path.Combine(m_dir, "Desktop"));
            File.WriteAllText(Path.Combine(m_dir, "Desktop", "RalreTra Code Search.lnk"), "");

            string log = Run("/" + command);

            Assert.False(Directory.Exists(Key(@"CurrentUser\Software\Classes\.ralretra")));
            Assert.False(Directory.Exists(Key(@"LocalMachine\Software\Classes\RalreTra.Package")));
            Assert.False(Directory.Exists(Key(products + "Old")));
            Assert.False(Directory.Exists(Key(@"ClassesRoot\Installer\Products\Old")));
            Assert.False(Directory.Exists(Key(@"LocalMachine\Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\Old")));
            Assert.False(Directory.Exists(Key(uninstall + "Old")));
            Assert.True(Directory.Exists(Key(products + "Current")));
            Assert.True(Directory.Exists(Key(products + "Other")));
            Assert.False(File.Exists(Path.Combine(m_dir, "Desktop", "RalreTra Code Search.lnk")));
            bool install = command == "INSTALL";
            // INSTALL alone removes orphaned services, and it alone deletes the package
            // registration and its menu entry; UNINSTALL leaves them in place.
            Assert.Equal(install, log.Contains("Removing Orphaned Services"));
            Assert.NotEqual(install, Directory.Exists(Key(vs + @"Packages\" + Package)));
            Assert.NotEqual(install, Directory.Exists(Key(vs + @"InstalledProducts\RalreTra.VisualStudio.VisualStudioPlugin")));
            Assert.NotEqual(install, Value(vs + "Menus", Package) != null);
            Assert.NotNull(Value(vs + "Menus", "{other}"));
        }

        [Fact]
        public void InstallVS_RegistersEachVersionAndRunsSetupWhereEnvironmentPathIsSet()
        {
            string vs = @"LocalMachine\Software\" + Wow + @"Microsoft\VisualStudio\";
            string dll = Path.Combine(m_dir, "RalreTra.VisualStudio.dll");
            string devenv = Path.Combine(m_dir, "devenv.sh");
            File.WriteAllText(dll, "");
            // The script appends its arguments to devenv.sh.out, which records how Setup invoked
            // it.
            File.WriteAllText(devenv, "#!/bin/sh\necho \"$@\" >> \"$0.out\"\n");
            Process.Start("chmod", "+x \"" + devenv + "\"").WaitForExit();
            // Only version 9.0 carries an EnvironmentPath, so the script must run exactly once.
            Seed(vs + @"9.0\Setup\VS", "EnvironmentPath", devenv);
            Seed(vs + @"8.0\Packages\{03f3ab5d-a1b4-4ecd-8bed-47c727b3c0af}", "CodeBase", "x");

            Run("/INSTALL-VS", "/VISUALSTUDIO", "/RESET", "/BASE_PATH=" + m_dir + "/");

            // Each of 8.0, 9.0 and 10.0 gets the package's CodeBase, product entry and menu entry,
            // though only 8.0 and 9.0 were seeded.
            foreach (string version in new[] { "8.0", "9.0", "10.0" })
            {
                Assert.Equal(dll, Value(vs + version + @"\Packages\" + Package, "CodeBase"));
                Assert.Equal(Package, Value(vs + version + @"\InstalledProducts\RalreTra.VisualStudio.VisualStudioPlugin", "Package"));
                Assert.Equal(", 1000, 1", Value(vs + version + @"\Menus", Package));
            }
            Assert.False(Directory.Exists(Key(vs + @"8.0\Packages\{03f3ab5d-a1b4-4ecd-8bed-47c727b3c0af}")));
            Assert.Equal("/setup\n", File.ReadAllText(devenv + ".out"));
        }

        [Fact]
        public void InstallVS_WithoutBasePath_UsesTheProgramFolderAndSkipsAMissingAddIn()
        {
            // The expected base path is the folder of Setup.exe with a trailing backslash.
            string folder = Path.GetDirectoryName(Exe) + "\\";
            Seed(@"LocalMachine\Software\" + Wow + @"Microsoft\VisualStudio\9.0\Packages\" + Package, "CodeBase", "x");

            string log = Run("/INSTALL-VS", "/VISUALSTUDIO");

            Assert.Contains("Using Base Path of " + folder, log);
            Assert.Contains("**WARNING** File " + folder + "RalreTra.VisualStudio.dll not found. Skipping.", log);
            // The missing dll is skipped, yet the old registration is still removed.
            Assert.False(Directory.Exists(Key(@"LocalMachine\Software\" + Wow + @"Microsoft\VisualStudio\9.0\Packages\" + Package)));
        }

        [Fact]
        public void DatabaseSetupRepairAndShrink_CreateCheckRebuildAndCompactTheIndex()
        {
            string db = Data("Index.db");
            string connection = "Data Source=" + db + ";Pooling=False";

            Assert.Contains("Created index database " + db + ": index IX_Document_Path, index IX_Posting_Term, index IX_Term_Text, table Document, table Posting, table Repository, table Term", Run("/DATABASE_SETUP"));
            using (SqliteConnection c = new SqliteConnection(connection))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                // Inserts 20000 rows, deletes them and drops an index, which leaves free pages and
                // a missing index for repair and shrink to handle.
                cmd.CommandText = "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 20000) INSERT INTO Term (Text) SELECT 'term' || i FROM n; DELETE FROM Term; DROP INDEX IX_Term_Text;";
                cmd.ExecuteNonQuery();
            }
            long before = new FileInfo(db).Length;

            string repair = Run("/INDEX_REPAIR");
            string shrink = Run("/PRECONVERSIONSHRINK");

            Assert.Contains("Integrity check: ok", repair);
            Assert.Contains("Restored index IX_Term_Text", repair);
            Assert.Contains("Rebuilt index IX_Document_Path, index IX_Posting_Term, index IX_Term_Text", repair);
            long after = new FileInfo(db).Length;
            Assert.True(after < before);
            // The shrink log's starting size equals before, which also shows that the repair run
            // left the file size unchanged.
            Assert.Contains("Compacted " + db + " from " + before + " to " + after + " bytes", shrink);
            Assert.Contains("Index database " + db + " is up to date", Run("/DATABASE_SETUP"));
        }

        [Fact]
        public void RepairAndShrink_WithoutADatabase_ReportItMissingAndCreateNothing()
        {
            string log = Run("/INDEX_REPAIR", "/PRECONVERSIONSHRINK");

            // Each of the two commands logs its own not-found line for the index database.
            Assert.Equal(2, log.Split('\n').Count(l => l.EndsWith("Index database " + Data("Index.db") + " not found")));
            Assert.False(File.Exists(Data("Index.db")));
        }

        [Fact]
        public void RestartService_WithoutAServiceManager_LogsTheErrorAndCompletes()
        {
            string log = Run("/RESTART_SERVICE");

            // Neither a stack trace line nor a running status may appear; the failure is logged
            // only as a message.
            Assert.DoesNotContain("   at ", log);
            Assert.DoesNotContain("is currently Running", log);
        }
    }
}
