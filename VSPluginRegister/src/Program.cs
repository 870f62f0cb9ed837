using System;

namespace VSPluginRegister
{
    class Program
    {
        #region GoogleCodeContstants
        // These are the constant values for the Google Code Search Plugin
        const string GOOGLE_PACKAGE = "{03f3ab5d-a1b4-4ecd-8bed-47c727b3c0af}";
        const string GOOGLE_CLASS = "RalreTra.GoogleCodeSearch.GoogleCodeSearch";
        const string GOOGLE_DLL = "RalreTra.GoogleCodeSearch.dll";
        const string GOOGLE_VERSION = "1.0";
        const string GOOGLE_ASMTAG =
            "RalreTra.GoogleCodeSearch.GoogleCodeSearch, RalreTra.GoogleCodeSearch, Version=1.0.0.0, Culture=neutral, PublicKeyToken=5d3dba7bfc19089c";
        const string GOOGLE_NAME = "RalreTra - Google Code Search Add-in";
        const string GOOGLE_COMPANY = "Sample Vendor Corp";
        const int GOOGLE_ID = 104;

        #endregion

        #region RalreTra
        // These are the constant values for the RalreTra Plugin
        const string RALRETRA_PACKAGE = "{620493c4-604c-417f-878d-ddf5bc6ac6b8}";
        const string RALRETRA_CLASS = "RalreTra.VisualStudio.VisualStudioPlugin";
        const string RALRETRA_DLL = "RalreTra.VisualStudio.dll";
        const string RALRETRA_VERSION = "1.0";
        const string RALRETRA_ASMTAG =
            "RalreTra.VisualStudio.VisualStudioPlugin, RalreTra.VisualStudio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=fb53a28556daf9c1";
        const string RALRETRA_NAME = "RalreTra - Visual Studio Add-in";
        const string RALRETRA_COMPANY = "Sample Vendor Corp";
        const int RALRETRA_ID = 104;
        #endregion

        string m_basePath;
        System.IO.StreamWriter m_log = null;

        /// <summary>
        /// Main Program Entry Point
        /// </summary>
        /// <param name="args">
        /// First Command line argument can specify the base directory for the other then current directory
        /// </param>
        Program(string[] args)
        {
            try
            {
                Console.WriteLine("Installing Visual Studio Packages. This may take some time.");
                m_log = System.IO.File.CreateText("c:\\vsreg.log");
                m_log.WriteLine("VSPlugin Register v1.0");
                m_log.WriteLine( DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                m_log.WriteLine("Command Line Args: " + Environment.CommandLine);
                m_log.WriteLine() ;

                // check to see if user is wanting to uninstall packages
                if ((args.Length == 1) &&
                    ((args[0].ToUpper() == "-UNREGISTER") ||
                     (args[0].ToUpper() == "-UNINSTALL")))

                    UnRegister(args);
                else 
                    Register(args);
                m_log.WriteLine("\n\nProcess Complete!");
            }
            catch (Exception ex)
            {
                if (m_log == null)
                    Console.WriteLine(ex.ToString());
                else
                    m_log.WriteLine(ex.ToString());
            }
            finally
            {
                if (m_log != null)
                    m_log.Close();
            }
        }

        /// <summary>
        /// Main entry point for the program. Provides a new instance of the program (instead of actually executing here)
        /// </summary>
        /// <param name="args">
        /// First Command line argument can specify the base directory for the other then current directory
        /// </param>
        static void Main(string[] args)
        {
            new Program(args); 
        }

        /// <summary>
        /// Executes the register logic
        /// </summary>
        /// <param name="args">
        /// First Command line argument can specify the base directory for the other then current directory
        /// </param>
        private void Register(string[] args)
        {
            m_log.WriteLine("Registration Mode");

            m_basePath = Environment.CurrentDirectory + "\\";

            // the first command-line argument overrides any default base path.
            // This is used bye the installer script
            if(args.Length > 0)
            {
                m_basePath = args[0];

                if(m_basePath.EndsWith("\""))
                    m_basePath = m_basePath.Substring(0, m_basePath.Length - 1);
                if (!m_basePath.EndsWith("\\"))
                    m_basePath += "\\";

            }
            

            m_log.WriteLine("Using Base Path of " + m_basePath);

            UnRegister(null);

            // Register Visual Studio 2005
            DoVSRegistration("8.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_DLL, RALRETRA_VERSION, RALRETRA_ASMTAG, RALRETRA_NAME, RALRETRA_COMPANY, RALRETRA_ID);
            ResetVSEnvironment("8.0");

            // Register Visual Studio 2008
            DoVSRegistration("9.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_DLL, RALRETRA_VERSION, RALRETRA_ASMTAG, RALRETRA_NAME, RALRETRA_COMPANY, RALRETRA_ID);
            ResetVSEnvironment("9.0");

            // Register Visual Studio 2010 
            DoVSRegistration("10.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_DLL, RALRETRA_VERSION, RALRETRA_ASMTAG, RALRETRA_NAME, RALRETRA_COMPANY, RALRETRA_ID);
            ResetVSEnvironment("10.0");

        }

        /// <summary>
        /// Does Register logic for Visual Studio
        /// </summary>
        /// <param name="VSVersion">VSVersion for Registry key location</param>
        /// <param name="packageCode">Unique string representing the package</param>
        /// <param name="className">The class to instantiate</param>
        /// <param name="dll">The dll to load for VS</param>
        /// <param name="asmVersion">Version of the detected dll</param>
        /// <param name="asmTag">Tag to store in for assembly name</param>
        /// <param name="name">User friendly name of the plugin</param>
        /// <param name="companyName">Vendor</param>
        /// <param name="ID">Unique ID </param>
        private void DoVSRegistration(string VSVersion, string packageCode, string className, string dll, string asmVersion, string asmTag, string name, string companyName, int ID)
        {


            // key names under HKLM32 (Wow6432Node)
           string instKey = @"Software\{0}Microsoft\VisualStudio\{1}\InstalledProducts\{2}";
           string packageKey = @"Software\{0}Microsoft\VisualStudio\{1}\Packages\{2}";
           string menuKey = @"Software\{0}Microsoft\VisualStudio\{1}\Menus";

            m_log.WriteLine("\n-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=");
            m_log.WriteLine("Registering Visual Studio {0} package {1} [{2}]", VSVersion, name, packageCode);
            dll = m_basePath + dll;
            if (!System.IO.File.Exists(dll))
            {
                m_log.WriteLine("**WARNING** File {0} not found. Skipping.", dll);
                return;
            }

            m_log.WriteLine("DLLPath={0}", dll);

            // adjust registration keys based on runtime 32-bit or 64-bit
            if (IntPtr.Size == 8)
            {
                // 64-bit
                instKey = string.Format(instKey, @"Wow6432Node\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                // 32-bit
                instKey = string.Format(instKey, @"", VSVersion, className);
                packageKey = string.Format(packageKey, @"", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"", VSVersion);
            }


            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(instKey);

            key.SetValue("Package", packageCode, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("UseInterface", 1, Microsoft.Win32.RegistryValueKind.DWord);
            key.Close();
            
            key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(packageKey);

            key.SetValue(null, asmTag, Microsoft.Win32.RegistryValueKind.String);

            // this is a bit prickly, but needed since we use MS Managaed extensibility. Replace with your own logic if implementing
            // registration in your own extension
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            key.SetValue("InprocServer32", windir + @"\System32\MSCOREE.DLL", Microsoft.Win32.RegistryValueKind.String);

            key.SetValue("Class", className, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("CodeBase",  dll, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("MinEdition", "Standard", Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ProductVersion", asmVersion, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ProductName", name, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("CompanyName", companyName, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ID", ID, Microsoft.Win32.RegistryValueKind.DWord);
            key.Close();

            key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(menuKey);
            key.SetValue( packageCode, ", 1000, 1", Microsoft.Win32.RegistryValueKind.String);
            key.Close();

            m_log.WriteLine("Registration Complete...\n");
        }

        /// <summary>
        /// Executes VS setup to make full environment update
        /// </summary>
        /// <param name="VSVersion"></param>
        private void ResetVSEnvironment(string VSVersion)
        {
            string key = @"Software\{0}Microsoft\VisualStudio\{1}\Setup\VS";

            m_log.WriteLine("Resetting VS Environment...");

            if (IntPtr.Size == 8)
            {
                // 64 bit
                key = string.Format(key, @"Wow6432Node\", VSVersion);
            }
            else
            {
                // 32-bit
                key = string.Format(key, @"", VSVersion);
            }

            Microsoft.Win32.RegistryKey envKey = null;
            try
            {
                // open the key and get the install directory
                envKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
                if (envKey == null) m_log.WriteLine("Product not installed");
                else
                {
                    string path = envKey.GetValue("EnvironmentPath").ToString();
                    string args = string.Format("/setup");

                    m_log.WriteLine("Using Path " + path + " " + args);

                    if (!string.IsNullOrEmpty(path))
                    {
                        using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(path, args))
                            p.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.WriteLine("Exception while resettign the Development Environment:\n" + ex.Message);
            }
            finally
            {
                if (envKey != null)
                    envKey.Close();
            }
        }

        /// <summary>
        /// Does Register logic for SQL
        /// </summary>
        /// <param name="VSVersion">VSVersion for Registry key location</param>
        /// <param name="packageCode">Unique string representing the package</param>
        /// <param name="className">The class to instantiate</param>
        /// <param name="dll">The dll to load for VS</param>
        /// <param name="asmVersion">Version of the detected dll</param>
        /// <param name="asmTag">Tag to store in for assembly name</param>
        /// <param name="name">User friendly name of the plugin</param>
        /// <param name="companyName">Vendor</param>
        /// <param name="ID">Unique ID </param>
        private void DoSQLRegistration(string VSVersion, string packageCode, string className, string dll, string asmVersion, string asmTag, string name, string companyName, int ID)
        {


            // key names under HKLM32 (Wow6432Node)
            string instKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\InstalledProducts\{2}";
            string packageKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\Packages\{2}";
            string menuKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\Menus";

            m_log.WriteLine("\n-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=-=");
            m_log.WriteLine("Registering Sql Management Studio {0} package {1} [{2}]", VSVersion, name, packageCode);
            dll = m_basePath + dll;
            if (!System.IO.File.Exists(dll))
            {
                m_log.WriteLine("**WARNING** File {0} not found. Skipping.", dll);
                return;
            }

            m_log.WriteLine("DLLPath={0}", dll);

            // adjust registration keys based on runtime 32-bit or 64-bit
            if (IntPtr.Size == 8)
            {
                // 64-bit
                instKey = string.Format(instKey, @"Wow6432Node\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                // 32-bit
                instKey = string.Format(instKey, @"", VSVersion, className);
                packageKey = string.Format(packageKey, @"", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"", VSVersion);
            }


            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(instKey);

            key.SetValue("Package", packageCode, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("UseInterface", 1, Microsoft.Win32.RegistryValueKind.DWord);
            key.Close();

            key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(packageKey);

            key.SetValue(null, asmTag, Microsoft.Win32.RegistryValueKind.String);

            // this is a bit prickly, but needed since we use MS Managaed extensibility. Replace with your own logic if implementing
            // registration in your own extension
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            key.SetValue("InprocServer32", windir + @"\System32\MSCOREE.DLL", Microsoft.Win32.RegistryValueKind.String);

            key.SetValue("Class", className, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("CodeBase", dll, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("MinEdition", "Standard", Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ProductVersion", asmVersion, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ProductName", name, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("CompanyName", companyName, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ID", ID, Microsoft.Win32.RegistryValueKind.DWord);
            key.Close();

            key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(menuKey);
            key.SetValue(packageCode, ", 1000, 1", Microsoft.Win32.RegistryValueKind.String);
            key.Close();

            m_log.WriteLine("Registration Complete...\n");
        }

        /// <summary>
        /// Executes the Unregister logic
        /// </summary>
        /// <param name="args">
        /// First Command line argument can specify the base directory for the other then current directory
        /// </param>
        private void UnRegister(string[] args)
        {
            m_log.WriteLine("UnRegister Mode");

            // for reregistering Visual Studio 2005
            RemoveVSPackage("8.0", GOOGLE_PACKAGE, GOOGLE_CLASS, GOOGLE_NAME, GOOGLE_DLL);
            RemoveVSPackage("8.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_NAME, RALRETRA_DLL);

            // for reregistering Visual Studio 2008
            RemoveVSPackage("9.0", GOOGLE_PACKAGE, GOOGLE_CLASS, GOOGLE_NAME, GOOGLE_DLL);
            RemoveVSPackage("9.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_NAME, RALRETRA_DLL);

            // for reregistering Visual Studio 2010
            RemoveVSPackage("10.0", GOOGLE_PACKAGE, GOOGLE_CLASS, GOOGLE_NAME, GOOGLE_DLL);
            RemoveVSPackage("10.0", RALRETRA_PACKAGE, RALRETRA_CLASS, RALRETRA_NAME, RALRETRA_DLL);


        }

        /// <summary>
        /// Removes Visual Studio registry settings related to RalreTra Package. This is based on hard registry location.
        /// Changing the plugin location inside of Visual Studio requires that you uninstall fully, reinstall, then move. This is b/c the
        /// add-in is a .net set of classes that are in the GAC.
        /// </summary>
        /// <param name="VSVersion"></param>
        /// <param name="dll"></param>
        private void RemoveVSPackage(string VSVersion, string packageCode, string className, string name, string dll)
        {
            // key names for uninstalling
            string instKey = @"Software\{0}Microsoft\VisualStudio\{1}\InstalledProducts\{2}";
            string packageKey = @"Software\{0}Microsoft\VisualStudio\{1}\Packages\{2}";
            string menuKey = @"Software\{0}Microsoft\VisualStudio\{1}\Menus";

            m_log.WriteLine("Removing Visual Studio {0} package [{1}]", VSVersion, name, packageCode);

            // adjust registration keys based on runtime 32-bit or 64-bit
            if (IntPtr.Size == 8)
            {
                // 64-bit
                instKey = string.Format(instKey, @"Wow6432Node\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                // 32-bit
                instKey = string.Format(instKey, @"", VSVersion, className);
                packageKey = string.Format(packageKey, @"", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"", VSVersion);
            }

            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(instKey);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(packageKey);
            }
            catch { }
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(menuKey, true))
                    key.DeleteValue(packageCode);
            }
            catch { }
            m_log.WriteLine("Complete...\n");
        }

        /// <summary>
        /// Removes Sql Management settings related to RalreTra Package. This is based on hard registry location.
        /// Changing the plugin location inside of Management Studio requires that you uninstall fully, reinstall, then move. This is b/c the
        /// add-in is a .net set of classes that are in the GAC.
        /// </summary>
        /// <param name="VSVersion"></param>
        private void RemoveSQLPackage(string VSVersion, string packageCode, string className, string name)
        {
            // key names for uninstalling
            string instKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\InstalledProducts\{2}";
            string packageKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\Packages\{2}";
            string menuKey = @"Software\{0}Microsoft\Microsoft SQL Server\{1}\Tools\Shell\Menus";

            m_log.WriteLine("Removing SQL Management Studio {0} package [{1}]", VSVersion, name, packageCode);

            // adjust registration keys based on runtime 32-bit or 64-bit
            if (IntPtr.Size == 8)
            {
                // 64-bit
                instKey = string.Format(instKey, @"Wow6432Node\", VSVersion, className);
                packageKey = string.Format(packageKey, @"Wow6432Node\", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"Wow6432Node\", VSVersion);
            }
            else
            {
                // 32-bit
                instKey = string.Format(instKey, @"", VSVersion, className);
                packageKey = string.Format(packageKey, @"", VSVersion, packageCode);
                menuKey = string.Format(menuKey, @"", VSVersion);
            }

            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(instKey);
            }
            catch { }
            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(packageKey);
            }
            catch { }

            m_log.WriteLine("Complete...\n");
        }
    }
}
