/*
 * Registers or removes the add-in packages in the machine-wide registry for development
 * environment versions 8.0, 9.0 and 10.0, and reports each step through the owning Program's log.
 * Run picks the path. Installing first calls UnInstall(false), which deletes earlier package and
 * product keys for both the GOOGLE_ and the RALRETRA_ constant sets. If the RALRETRA_ DLL exists
 * under BASE_PATH, it then writes the product, package and menu entries for each version through
 * DoVSRegistration. With RESET present, each version's environment is re-run with /setup right
 * after its own registration step.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace RalreTra.Setup
{
    /// <summary>
    /// Keeps no state of its own beyond the Program it reports to, and takes every input from
    /// m_prog.Args: the install path reads RESET, VISUALSTUDIO and BASE_PATH from it.
    /// </summary>
    class VisualStudio
    {
        // Google Constants
        const string GOOGLE_PACKAGE = "{03f3ab5d-a1b4-4ecd-8bed-47c727b3c0af}";
        /// <summary>
        /// This GOOGLE_ group is referenced only by UnInstall, so an install clears this package's
        /// keys and never writes them back.
        /// </summary>
        const string GOOGLE_CLASS = "RalreTra.GoogleCodeSearch.GoogleCodeSearch";
        const string GOOGLE_DLL = "RalreTra.GoogleCodeSearch.dll";
        const string GOOGLE_VERSION = "1.0";
        const string GOOGLE_ASMTAG = "RalreTra.GoogleCodeSearch.GoogleCodeSearch, RalreTra.GoogleCodeSearch, Version=1.0.0.0, Culture=neutral, PublicKeyToken=5d3dba7bfc19089c";
        const string GOOGLE_NAME = "RalreTra - Google Code Search Add-in";
        const string GOOGLE_COMPANY = "RalreTra Software Corp";
        const int GOOGLE_ID = 104;

        // RalreTra
        const string RALRETRA_PACKAGE = "{620493c4-604c-417f-878d-ddf5bc6ac6b8}";
        /// <summary>
        /// Install registers only this package, and its DLL name is appended straight to BASE_PATH
        /// both for the existence check and for the CodeBase value.
        /// </summary>
        const string RALRETRA_CLASS = "RalreTra.VisualStudio.VisualStudioPlugin";
        const string RALRETRA_DLL = "RalreTra.VisualStudio.dll";
        const string RALRETRA_VERSION = "1.0";
        const string RALRETRA_ASMTAG = "RalreTra.VisualStudio.VisualStudioPlugin, RalreTra.VisualStudio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=fb53a28556daf9c1";
        const string RALRETRA_NAME = "RalreTra - Visual Studio Add-in";
        const string RALRETRA_COMPANY = "RalreTra Software Corp";
        const int RALRETRA_ID = 104;

        /// <summary>
        /// Supplies the parsed Args and the LogWrite sink; it is set once in the constructor and
        /// only read afterwards.
        /// </summary>
        Program m_prog;

        public VisualStudio(Program prog)
        {
            m_prog = prog;
        }

        /// <summary>
        /// The match is exact and case-sensitive: only "INSTALL-VS" installs, and any other
        /// command, null included, removes both package sets with removeOnly set.
        /// </summary>
        internal void Run(string command)
        {
            m_prog.LogWrite("-=-=-=-=-=-=-=-=-=- Visual Studio Add-in Setup -=-=-=-=-=-=-=-=-=-=-");

            if (command == "INSTALL-VS")
            {
                Install();
            }
            else
            {
                UnInstall(true);
            }
        }

        #region Install

        /// <summary>
        /// Removal runs before the DLL check, so a missing DLL leaves the machine with neither the
        /// old keys nor new ones.
        /// </summary>
        private void Install()
        {
            // Only the presence of these keys matters; their values are never read.
            bool resetVSEnv = m_prog.Args.ContainsKey("RESET");
            bool installVS = m_prog.Args.ContainsKey("VISUALSTUDIO");

            // BASE_PATH is joined to the DLL name with no separator, so "C:\Tools\" gives
            // "C:\Tools\RalreTra.VisualStudio.dll", while "C:\Tools" gives
            // "C:\ToolsRalreTra.VisualStudio.dll" and fails the check below.
            string basePath = m_prog.Args["BASE_PATH"];

            m_prog.LogWrite("Using Base Path of " + basePath);
            m_prog.LogWrite("Installing Visual Studio Add-in");
           
            // Remove any old entries
            m_prog.LogWrite("Removing old references...");
            // Runs for all three versions whatever VISUALSTUDIO says, so an install without that
            // flag only clears old registrations.
            UnInstall(false);

            // Verify the dlls are present
            string ralreTra = basePath + RALRETRA_DLL;
            if (!File.Exists(ralreTra))
            {
                m_prog.LogWrite("**WARNING** File {0} not found. Skipping.", ralreTra);
                return;
            }

            Console.WriteLine("Installing Visual Studio Add-in. This may take some time.");

            // Registration and reset alternate per version, so each environment is reset only
            // after its own keys are written; RESET without VISUALSTUDIO resets with no
            // registration at all.
            if (installVS)
            {
                DoVSRegistration("8.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_DLL, RALRETRA_VERSION, RALRETRA_ASMTAG,
                RALRETRA_NAME, RALRETRA_COMPANY, RALRETRA_ID);
            }

            if (resetVSEnv)
            {
                ResetVSEnvironment("8.0");
            }

            if (installVS)
            {
                DoVSRegistration("9.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_DLL, RALRETRA_VERSION, RALRETRA_ASMTAG,
                RALRETRA_NAME, RALRETRA_COMPANY, RALRETRA_ID);
            }

            if (resetVSEnv)
            {
                ResetVSEnvironment("9.0");
            }

            if (installVS)
            {
                DoVSRegistration("10.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_DLL, RALRETRA_VERSION, RALRETRA_ASMTAG,
                RALRETRA_NAME, RALRETRA_COMPANY, RALRETRA_ID);
            }

            if (resetVSEnv)
            {
                ResetVSEnvironment("10.0");
            }
        }

        /// <summary>
        /// Writes three entries under HKEY_LOCAL_MACHINE for one version: the InstalledProducts key
        /// named by className, the Packages key named by packageCode, and a packageCode value under
        /// Menus. CreateSubKey opens an existing key or creates it, so a repeated registration
        /// overwrites the same values instead of failing.
        /// </summary>
        private void DoVSRegistration(string VSVersion, 
            string packageCode, string className, string dll, string asmVersion, string asmTag,
            string name, string companyName, int ID)
        {
            // In these templates {0} is the optional Wow6432Node\ prefix, {1} the version, and {2}
            // the class name or the package code.
            string prodKey = "Software\\{0}Microsoft\\VisualStudio\\{1}\\InstalledProducts\\{2}";
            string packageKey = "Software\\{0}Microsoft\\VisualStudio\\{1}\\Packages\\{2}";
            string menuKey = "Software\\{0}Microsoft\\VisualStudio\\{1}\\Menus";
            string basePath = m_prog.Args["BASE_PATH"];
 
            m_prog.LogWrite("Registering Visual Studio {0} package {1} [{2}]", VSVersion, name, packageCode);

            // The DLL is checked again for each version; if it is absent, that version gets a
            // warning and no keys.
            dll = basePath + dll;
            if (!File.Exists(dll))
            {
                m_prog.LogWrite("**WARNING** File {0} not found. Skipping.", dll);
                return;
            }

            m_prog.LogWrite("DLLPath={0}", dll);

            // X64 - it does make some reference to it being a 64bit registry
            if (IntPtr.Size == 8)
            {
                // IntPtr.Size is 8 only in a 64-bit process. For "9.0" with RALRETRA_CLASS this
                // gives
                // Software\Wow6432Node\Microsoft\VisualStudio\9.0\InstalledProducts\RalreTra.VisualStudio.VisualStudioPlugin.
                prodKey = string.Format(prodKey, "Wow6432Node\\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                prodKey = string.Format(prodKey, "", VSVersion, className);
                packageKey = string.Format(packageKey, "", VSVersion, packageCode);
                menuKey = string.Format(menuKey, "", VSVersion);
            }

            // Create the package
            RegistryKey reg = Registry.LocalMachine.CreateSubKey(prodKey);
            // Package carries the same packageCode that names the Packages key written next, which
            // ties the two entries together.
            reg.SetValue("Package", packageCode, RegistryValueKind.String);
            reg.SetValue("UseInterface", 1, RegistryValueKind.DWord);
            reg.Close();

            // Setup the package Information
            reg = Registry.LocalMachine.CreateSubKey(packageKey);

            // A null value name sets the key's default, unnamed value.
            reg.SetValue(null, asmTag, RegistryValueKind.String);

            // WINDIR is read at run time; if it is unset, the concatenation below yields just
            // "\System32\MSCOREE.DLL".
            string winDir = Environment.GetEnvironmentVariable("WINDIR");
            reg.SetValue("InprocServer32", winDir + @"\System32\MSCOREE.DLL", RegistryValueKind.String);
            reg.SetValue("Class", className, RegistryValueKind.String);
            reg.SetValue("CodeBase", dll, RegistryValueKind.String);

            // from VS2005
            reg.SetValue("MinEdition", "Standard", RegistryValueKind.String);
            reg.SetValue("ProductVersion", asmVersion, RegistryValueKind.String);
            reg.SetValue("ProductName", name, RegistryValueKind.String);
            reg.SetValue("CompanyName", companyName, RegistryValueKind.String);
            reg.SetValue("ID", ID, RegistryValueKind.DWord);

            reg.Close();

            reg = Registry.LocalMachine.CreateSubKey(menuKey);
            // Menus is shared by every package of that version, so this adds one value named by
            // packageCode rather than a subkey.
            reg.SetValue(packageCode, ", 1000, 1", RegistryValueKind.String);
            reg.Close();

            m_prog.LogWrite("Registration Complete...\n");
        }

        /// <summary>
        /// Reads the environment's executable path from the version's Setup\VS key and runs it with
        /// /setup. It blocks until that process exits, so the next version's registration waits for
        /// the reset.
        /// </summary>
        private void ResetVSEnvironment(string VSVersion)
        {
            string prodKey = "Software\\{0}Microsoft\\VisualStudio\\{1}\\Setup\\VS";

            m_prog.LogWrite("Resetting VS Environment...");

            // X64 - it does make some reference to it being a 64bit registry
            if (IntPtr.Size == 8)
            {
                prodKey = string.Format(prodKey, "Wow6432Node\\", VSVersion);
            }
            else
            {
                prodKey = string.Format(prodKey, "", VSVersion);
            }

            // Create the package
            RegistryKey reg = null;
            try
            {
                reg = Registry.LocalMachine.OpenSubKey(prodKey);
                // A missing key means this version isn't on the machine; the reset is skipped and
                // Install moves on.
                if (reg == null)
                {
                    m_prog.LogWrite("Product not installed");
                    return;
                }

                // GetValue yields null when EnvironmentPath is absent, and ToString on that
                // throws; the catch below logs the failure instead of aborting the install.
                string strPath = reg.GetValue("EnvironmentPath").ToString();
                string args = string.Format("/setup");

                m_prog.LogWrite("Using Path " + strPath + " " + args);

                if (!string.IsNullOrEmpty(strPath))
                {
                    using (Process p = Process.Start(strPath, args))
                    {
                        p.WaitForExit();
                    }
                }

                // devenv.exe /setup
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the method returns normally, so later versions
                // are still processed.
                m_prog.LogWrite("Exception while resettign the Development Environment:\n" + ex.Message);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        /// <summary>
        /// Performs the same steps and writes the same values as DoVSRegistration, but under the
        /// SQL Server Tools\Shell keys, where {1} is that product's version.
        /// </summary>
        private void DoSQLRegistration(string VSVersion,
            string packageCode, string className, string dll, string asmVersion, string asmTag,
            string name, string companyName, int ID)
        {
            string prodKey = "Software\\{0}Microsoft\\Microsoft SQL Server\\{1}\\Tools\\Shell\\InstalledProducts\\{2}";
            string packageKey = "Software\\{0}Microsoft\\Microsoft SQL Server\\{1}\\Tools\\Shell\\Packages\\{2}";
            string menuKey = "Software\\{0}Microsoft\\Microsoft SQL Server\\{1}\\Tools\\Shell\\Menus";
            string basePath = m_prog.Args["BASE_PATH"];

            m_prog.LogWrite("\n-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=");
            m_prog.LogWrite("Registering Sql Management Studio {0} package {1} [{2}]", VSVersion, name, packageCode);

            dll = basePath + dll;
            if (!File.Exists(dll))
            {
                m_prog.LogWrite("**WARNING** File {0} not found. Skipping.", dll);
                return;
            }

            m_prog.LogWrite("DLLPath={0}", dll);

            // X64 - it does make some reference to it being a 64bit registry
            if (IntPtr.Size == 8)
            {
                prodKey = string.Format(prodKey, "Wow6432Node\\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                prodKey = string.Format(prodKey, "", VSVersion, className);
                packageKey = string.Format(packageKey, "", VSVersion, packageCode);
                menuKey = string.Format(menuKey, "", VSVersion);
            }

            // Create the package
            RegistryKey reg = Registry.LocalMachine.CreateSubKey(prodKey);
            reg.SetValue("Package", packageCode, RegistryValueKind.String);
            reg.SetValue("UseInterface", 1, RegistryValueKind.DWord);
            reg.Close();

            // Setup the package Information
            reg = Registry.LocalMachine.CreateSubKey(packageKey);

            reg.SetValue(null, asmTag, RegistryValueKind.String);

            string winDir = Environment.GetEnvironmentVariable("WINDIR");
            reg.SetValue("InprocServer32", winDir + @"\System32\MSCOREE.DLL", RegistryValueKind.String);
            reg.SetValue("Class", className, RegistryValueKind.String);
            reg.SetValue("CodeBase", dll, RegistryValueKind.String);

            // from VS2005
            reg.SetValue("MinEdition", "Standard", RegistryValueKind.String);
            reg.SetValue("ProductVersion", asmVersion, RegistryValueKind.String);
            reg.SetValue("ProductName", name, RegistryValueKind.String);
            reg.SetValue("CompanyName", companyName, RegistryValueKind.String);
            reg.SetValue("ID", ID, RegistryValueKind.DWord);

            reg.Close();

            reg = Registry.LocalMachine.CreateSubKey(menuKey);
            reg.SetValue(packageCode, ", 1000, 1", RegistryValueKind.String);
            reg.Close();

            m_prog.LogWrite("Registration Complete...\n");
        }

        #endregion Install

        #region UnInstall

        /// <summary>
        /// Attempts every deletion without checking what is installed; removeOnly changes only the
        /// log output.
        /// </summary>
        private void UnInstall(bool removeOnly)
        {
            // The console notice appears only when Args holds more than one entry; the log lines
            // are written either way.
            if (m_prog.Args.Count > 1)
            {
                Console.WriteLine("Removing Visual Studio Add-in. This may take some time.");
            }

            if (removeOnly)
            {
                m_prog.LogWrite("Removing Visual Studio Add-in");
            }

            // Google
            RemoveVSPackage("8.0", GOOGLE_PACKAGE, GOOGLE_CLASS, GOOGLE_NAME, GOOGLE_DLL);
            RemoveVSPackage("8.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_NAME, RALRETRA_DLL);

            RemoveVSPackage("9.0", GOOGLE_PACKAGE, GOOGLE_CLASS, GOOGLE_NAME, GOOGLE_DLL);
            RemoveVSPackage("9.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_NAME, RALRETRA_DLL);

            RemoveVSPackage("10.0", GOOGLE_PACKAGE, GOOGLE_CLASS, GOOGLE_NAME, GOOGLE_DLL);
            RemoveVSPackage("10.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_NAME, RALRETRA_DLL);
        }

        /// <summary>
        /// Deletes the InstalledProducts and Packages keys and the Menus value for one version and
        /// package. Each deletion has its own empty catch, so a missing key, which throws, doesn't
        /// stop the other deletions or the caller, and "Complete..." is logged regardless.
        /// </summary>
        private void RemoveVSPackage(string VSVersion, string packageCode, string className, string name, string dll)
        {
            string prodKey = @"Software\{0}Microsoft\VisualStudio\{1}\InstalledProducts\{2}";
            string packageKey = @"Software\{0}Microsoft\VisualStudio\{1}\Packages\{2}";
            string menuKey = @"Software\{0}Microsoft\VisualStudio\{1}\Menus";

            m_prog.LogWrite("Removing Visual Studio {0} package [{1}]", VSVersion, name, packageCode);

            // X64 - it does make some reference to it being a 64bit registry
            if (IntPtr.Size == 8)
            {
                prodKey = string.Format(prodKey, "Wow6432Node\\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                prodKey = string.Format(prodKey, "", VSVersion, className);
                packageKey = string.Format(packageKey, "", VSVersion, packageCode);
                menuKey = string.Format(menuKey, "", VSVersion);
            }

            // Ignore any errors that might come up.
            try
            {
                Registry.LocalMachine.DeleteSubKey(prodKey);
            }
            catch
            {
            }

            try
            {
                Registry.LocalMachine.DeleteSubKey(packageKey);
            }
            catch
            {
            }

            try
            {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(menuKey, true))
                {
                    reg.DeleteValue(packageCode);
                }
            }
            catch
            {
            }

            m_prog.LogWrite("Complete...\n");
        }

        /// <summary>
        /// Mirrors RemoveVSPackage for the SQL Server Tools\Shell keys, with the same ignored
        /// deletion errors.
        /// </summary>
        private void RemoveSQLPackage(string VSVersion, string packageCode, string className, string name)
        {
            string prodKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\InstalledProducts\{2}";
            string packageKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\Packages\{2}";
            string menuKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\Menus";

            m_prog.LogWrite("Removing SQL Management Studio {0} package [{1}]", VSVersion, name, packageCode);

            // X64 - it does make some reference to it being a 64bit registry
            if (IntPtr.Size == 8)
            {
                prodKey = string.Format(prodKey, "Wow6432Node\\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                prodKey = string.Format(prodKey, "", VSVersion, className);
                packageKey = string.Format(packageKey, "", VSVersion, packageCode);
                menuKey = string.Format(menuKey, "", VSVersion);
            }

            // Ignore any errors that might come up.
            try
            {
                Registry.LocalMachine.DeleteSubKey(prodKey);
            }
            catch
            {
            }

            try
            {
                Registry.LocalMachine.DeleteSubKey(packageKey);
            }
            catch
            {
            }

            m_prog.LogWrite("Complete...\n");
        }

        #endregion UnInstall
    }
}
