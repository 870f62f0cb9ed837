/*
 * Removes what earlier installs left behind. It deletes file-association keys, product and
 * uninstall registry entries for other versions, desktop and Start menu shortcuts, and, on install
 * only, the license manager service. Run always performs these in the same order. Each step
 * catches its own errors and logs them through the shared Program, so a failure in one step does
 * not stop the next. Registry entries are matched by product name, and only those whose recorded
 * version differs from this tool's assembly version are deleted.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace RalreTra.Setup
{
    class InstallCleanup
    {
        private Program m_prog;
        public InstallCleanup(Program prog) 
        {
            m_prog = prog;
        }

        public void Run(string command)
        {
            RemoveOpenWith();
            CleanupVersions();
            RemoveShortcuts();
            // Program passes the matched argument name, so the service is removed for INSTALL but
            // not for UNINSTALL.
            if (command != null && command == "INSTALL")
            {
                RemoveOrphanedServices();
            }
        }

        /// <summary>
        /// CreateSubKey opens each key for writing and creates it if it is absent. This means
        /// ProcessKey always has a key to enumerate, and DeleteSubKeyTree has the write access it
        /// needs.
        /// </summary>
        private void CleanupVersions()
        {
            m_prog.LogWrite("Searching HKLM");
            RegistryKey hklmCU = Registry.LocalMachine.CreateSubKey("Software\\Classes\\Installer\\Products");
            ProcessKey(hklmCU);
            hklmCU.Close();

            m_prog.LogWrite("Searching Class Root");
            hklmCU = Registry.ClassesRoot.CreateSubKey("Installer\\Products");
            ProcessKey(hklmCU);
            hklmCU.Close();

            m_prog.LogWrite("Searching UserData");
            // Under UserData, the name and version are stored in each product's InstallProperties
            // subkey. A match still deletes the whole product subkey.
            hklmCU = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products");
            ProcessKey(hklmCU, "InstallProperties"); 
            hklmCU.Close();

            m_prog.LogWrite("Searching Win CV");
            // A pointer size of 8 means a 64-bit process, so the Wow6432Node path is used to reach
            // the 32-bit uninstall entries. In a 32-bit process, an empty string is inserted
            // instead.
            if (IntPtr.Size == 8) //amd64
            {
                hklmCU = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\{0}Microsoft\Windows\CurrentVersion\Uninstall", @"Wow6432Node\"));
            }
            else
            {
                hklmCU = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\{0}Microsoft\Windows\CurrentVersion\Uninstall", @""));
            }
            ProcessKey(hklmCU);
            hklmCU.Close();

            m_prog.LogWrite("Complete...\n");
        }

        private void ProcessKey(RegistryKey key)
        {
            ProcessKey(key,null);
        }

        /// <summary>
        /// Matches substrings, stopping at the first hit; an empty list gives false. For example,
        /// "RalreTra Code Search - Professional Edition" matches because it contains the first
        /// entry.
        /// </summary>
        private bool Contains(string src, string[] list, StringComparison compareMode)
        {
            foreach (string test in list)
            {
                if (src.IndexOf(test, compareMode) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Opens each subkey read-only and reads ProductName, falling back to DisplayName.
        /// Installer product keys carry the first; uninstall entries carry the second.
        /// </summary>
        private void ProcessKey(RegistryKey key, string propSK)
        {
            string verProperty = "Version";
            string nameProperty = "ProductName";
            string displayNameProperty = "DisplayName";

            string[] nameMatches = new string[] { "RalreTra Code Search - Professional", "RalreTra - Code Search Pro Desktop" };

            Version cvVersion = this.GetType().Assembly.GetName().Version;
            string[] subKeys = key.GetSubKeyNames();
            foreach (string guidKey in subKeys)
            {
                RegistryKey idKey = null;
                try
                {
                    if (propSK != null)
                    {
                        idKey = key.OpenSubKey(guidKey + "\\" + propSK);
                    }
                    else
                    {
                        idKey = key.OpenSubKey(guidKey);
                    }
                    string value = (string)idKey.GetValue(nameProperty);
                    if (value == null)
                    {
                        value = (string)idKey.GetValue(displayNameProperty);
                    }

                    if (value != null && Contains(value, nameMatches, StringComparison.OrdinalIgnoreCase))
                    {
                        // The DWORD packs the major version in the top byte, the minor in the next
                        // byte and the build in the low 16 bits. For example, 0x02030010 gives
                        // 2.3.16.
                        int ver = (int)idKey.GetValue(verProperty);
                        int b1 = (ver >> 24) & 0xFF;
                        int b2 = (ver >> 16) & 0xFF;
                        int b3 = (ver & 0xFFFF);
                        m_prog.LogWrite("Found {0}, {1}, v{2}.{3}.{4}", guidKey, value, b1, b2, b3);
                        // The revision is fixed at 0. An entry is therefore kept only when this
                        // assembly's version is exactly major.minor.build.0; any other value gets
                        // the entry deleted.
                        if (new Version(b1, b2, b3, 0).CompareTo(cvVersion) != 0)
                        {
                            m_prog.LogWrite(" ...Removing");
                            key.DeleteSubKeyTree(guidKey);
                        }
                        else
                        {
                            m_prog.LogWrite(" ...OK");
                        }

                    }

                }
                catch (Exception e)
                {
                    m_prog.LogWrite(e.Message);
                    //eat - bad keys.
                }
                finally
                {
                    if (idKey != null)
                    {
                        idKey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Passing false means keys that do not exist are skipped silently. Any other failure ends
        /// the remaining deletions in this block.
        /// </summary>
        private void RemoveOpenWith()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\RalreTra.Package", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\RalreTra.Package", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.ralretra", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\.ralretra", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.ralretra", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.ralretra", false);
            }
            catch (Exception e)
            {
                m_prog.LogWrite("Unable to cleanup entries, EX=" + e.Message);
            }
        }


        /// <summary>
        /// Errors from the link and folder removals are swallowed without logging.
        /// </summary>
        private void RemoveShortcuts()
        {
            try
            {
                m_prog.LogWrite("Cleaning up Shortcuts");
                RemoveDesktopLink("RalreTra Code Search.lnk");
                RemoveDesktopLink("RalreTra Code Search - Professional Edition.lnk");
                RemoveStartMenu("RalreTra");
                RemoveStartMenu("RalreTra - Professional");
                RemoveStartMenu("Reinstall Visual Studio Add-in.lnk");
                RemoveStartMenu("EZ Launch.lnk");
            }
            catch
            {

            }
        }


        /// <summary>
        /// The all-users desktop and the current user's desktop are tried in separate blocks, so a
        /// failure on the first does not skip the second. The log line is written even when no such
        /// file exists.
        /// </summary>
        private void RemoveDesktopLink(string text)
        {
            string allUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory); 
            string cu = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            try
            {
                string fileName1 = string.Format(@"{0}\{1}", allUsers, text);
                m_prog.LogWrite("Removing Desktop Link {0}", fileName1);
                System.IO.File.Delete(fileName1);
            }
            catch { }

            try
            {
                string fileName2 = string.Format(@"{0}\{1}", cu, text);
                m_prog.LogWrite("Removing Desktop Link {0}", fileName2);
                System.IO.File.Delete(fileName2);
            }
            catch { }
        }
        /// <summary>
        /// The argument serves two purposes. As a folder, it must equal a direct child of Programs
        /// by ordinal, case-sensitive comparison. As a file pattern, it is searched in all
        /// subfolders. So "RalreTra" removes only a folder with exactly that name, while "EZ
        /// Launch.lnk" removes that shortcut wherever it sits under Programs.
        /// </summary>
        private void RemoveStartMenu(string folderOrShortcut)
        {
            string commonStart = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + @"\Programs\";
            string currentStart = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + @"\Programs\";
            try
            {
                string[] folders = System.IO.Directory.GetDirectories(commonStart);
                foreach (string folder in folders.Where(e => e.Equals(commonStart + folderOrShortcut)))
                {
                    try
                    {
                        m_prog.LogWrite("Removing Start Menu Folder {0}", folder);
                        System.IO.Directory.Delete(folder, true);
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                string[] folders = System.IO.Directory.GetDirectories(currentStart);
                foreach (string folder in folders.Where(e => e.Equals(currentStart + folderOrShortcut)))
                {
                    try
                    {
                        m_prog.LogWrite("Removing Start Menu Folder {0}", folder);
                        System.IO.Directory.Delete(folder, true);
                    }
                    catch { }
                }
            }
            catch { }


            // The file passes run after the folder deletions, so they only find matches outside
            // the folders already removed.
            try
            {
                string[] files = System.IO.Directory.GetFiles(commonStart, folderOrShortcut, System.IO.SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    try
                    {
                        m_prog.LogWrite("Removing Start Menu Link {0}", file);
                        System.IO.File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                string[] files = System.IO.Directory.GetFiles(currentStart, folderOrShortcut, System.IO.SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    try
                    {
                        m_prog.LogWrite("Removing Start Menu Link {0}", file);
                        System.IO.File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }

        }

        /// <summary>
        /// Uninstalls the service by name through a fresh ServiceInstaller and InstallContext, with
        /// no saved install state.
        /// </summary>
        private void RemoveOrphanedServices()
        {
            try
            {
                m_prog.LogWrite("Removing Orphaned Services");
                InstallContext context = new InstallContext();

                ServiceInstaller serviceInstaller = new ServiceInstaller();
                serviceInstaller.Context = context;
                serviceInstaller.ServiceName = "RALRETRA_LICENSE_MANAGER";
                serviceInstaller.Uninstall(null);
            }
            catch (Exception e)
            {
                // Error code 1060 is logged as Not Found. The exception message is logged in every
                // case.
                if (e is Win32Exception && (e as Win32Exception).NativeErrorCode == 1060)
                {
                    m_prog.LogWrite("Not Found");
                }
                m_prog.LogWrite("{0}", e.Message);
            }
        }


    }
}
