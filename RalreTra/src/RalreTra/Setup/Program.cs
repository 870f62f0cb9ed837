/*
 * Setup tool entry point; all the work happens in the constructor. It builds a data-only search
 * context whose log every helper writes to through LogWrite, then parses the command line and
 * fills in BASE_PATH when it is missing. Next it registers handlers keyed by argument name and
 * runs every handler whose argument was given. Before each handler, the console is shown or hidden
 * according to its registration. Any exception that escapes this sequence is logged, and the
 * process then ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Test.CommandLineParsing;
using RalreTra.Engine;
using RalreTra.Engine.Data.Schema;
using System.Configuration.Install;
using System.ServiceProcess;
using RalreTra.Engine.Registration;
using RalreTra.Engine.Index;
using Microsoft.Win32;

namespace RalreTra.Setup
{
    class Program
    {
        private SearchContext m_context;
        /// <summary>
        /// Parsed arguments, which helpers such as the license form read through Args.
        /// </summary>
        private CommandLineDictionary m_args;
        static void Main(string[] args)
        {
            new Program(args);
        }

        /// <summary>
        /// One argument name can hold several commands, which run in the order they were added.
        /// </summary>
        private Dictionary<string, List<Command>> m_commands = new Dictionary<string, List<Command>>();

        private Program(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            }
            catch { }

            try
            {
                Console.WriteLine("RalreTra is now being set up.");

                m_context = new SearchContext(null);
                m_context.Initialize(SearchContext.InitMode.DataOnly);
                LogWrite("RalreTra Setup and Database Tool v" + this.GetType().Assembly.GetName().Version.ToString(3));
                LogWrite("Command Line Args: " + Environment.CommandLine);

                m_args = CommandLineDictionary.FromArguments(args);

                // A BASE_PATH given on the command line is used unchanged. Otherwise the
                // executable's folder is used with a trailing backslash, so that callers can
                // append file names: for example, C:\Apps\RalreTra\Setup.exe gives
                // C:\Apps\RalreTra\.
                if (!m_args.ContainsKey("BASE_PATH"))
                {
                    string basePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    basePath = basePath.Substring(0,basePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    if (basePath.EndsWith(@"\"))
                    {
                        m_args.Add("BASE_PATH", basePath );
                    }
                    else
                    {
                        m_args.Add("BASE_PATH", basePath + @"\");
                    }
                }

                AddCommand("UNINSTALL", true, new ExecuteCommandDel((string command) =>
                {
                    new InstallCleanup(this).Run(command);
                }
                ));

                // Cleanup runs first, and then "UNINSTALL" is passed to VisualStudio.
                AddCommand("INSTALL", true, new ExecuteCommandDel((string command) =>
                {
                    new InstallCleanup(this).Run(command);
                    new VisualStudio(this).Run("UNINSTALL");
                }
                ));

                // This command and the next two are registered with the console hidden.
                AddCommand("PRECONVERSIONSHRINK", false, new ExecuteCommandDel((string command) =>
                {
                    new PreConversionShrink(this).Run(command);
                }
                ));

                AddCommand("INDEX_REPAIR", false, new ExecuteCommandDel((string command) =>
                {
                    new IndexRepair(this).Run(command);
                }
                ));

                // Stop and start each wait up to 10 seconds. A failed stop, such as on a service
                // that is already stopped, is swallowed so that start is still attempted.
                AddCommand("RESTART_SERVICE", false, new ExecuteCommandDel((string command) =>
                {

                    string serviceName = "RalreTra License Manager";

                    System.ServiceProcess.ServiceController sc =
                        new ServiceController(serviceName);

                    try
                    {
                        TimeSpan ts = TimeSpan.FromMilliseconds(10000);
                        sc.Refresh();
                        // Reading Status throws when the service is not installed. The outer catch
                        // logs that and skips the restart.
                        LogWrite("{0} is currently {1}", serviceName, sc.Status.ToString());
                        LogWrite("Stopping service");
                        try
                        {
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, ts);
                        }
                        catch { 
                        }
                        LogWrite("Starting service");
                        try
                        {
                            sc.Start();
                            sc.WaitForStatus(ServiceControllerStatus.Running, ts);
                        }
                        catch
                        {
                        }
                        sc.Refresh();
                        LogWrite("{0} is currently {1}", serviceName, sc.Status.ToString());
                    }
                    catch (Exception e)
                    {
                        LogWrite(e.Message);
                    }
                    finally
                    {
                        sc.Dispose();
                    }
                }
                ));

                AddCommand("INSTALL-VS", true, new ExecuteCommandDel((string command) =>
                {
                    new VisualStudio(this).Run(command);
                }
                ));

                AddCommand("DATABASE_SETUP", false, new ExecuteCommandDel((string command) =>
                {
                    new DatabaseSetup(this).Run(command);
                }
                ));

                AddCommand("LICENSE_MANAGER", false, new ExecuteCommandDel((string command) =>
                {
                    new frmLicenseManagerSetup(this).ShowDialog();
                }
                ));

                // Keys are walked in the dictionary's order, not the order given on the command
                // line, and every key present in the arguments runs.
                foreach (string key in m_commands.Keys)
                {
                    if (m_args.ContainsKey(key))
                    {
                        foreach (Command cmd in m_commands[key])
                        {
                            if (cmd.UseConsole)
                            {
                                ConsoleUtility.ShowConsoleWindow();
                            }
                            else
                            {
                                ConsoleUtility.HideConsoleWindow();
                            }
                            // Each handler receives its argument name, which InstallCleanup uses
                            // to decide whether to remove the service.
                            cmd.CommandDel(key);
                        }
                    }
                }

                // This line is logged even when handlers caught and logged their own errors.
                LogWrite("Setup Complete!");
            }
            catch (Exception e)
            {
                if (m_context == null || m_context.Log == null)
                {
                    Console.WriteLine(e.ToString());
                }
                else
                {
                    LogWrite(e.ToString());
                }
            }
        }

        /// <summary>
        /// Creates the list for an argument on first use. Later registrations under the same name
        /// are appended rather than replacing it.
        /// </summary>
        private void AddCommand(string argument, bool useConsole, ExecuteCommandDel command)
        {
            if (!m_commands.ContainsKey(argument))
            {
                m_commands.Add(argument, new List<Command>());
            }
            Command cmd = new Command();
            cmd.CommandDel = command;
            cmd.UseConsole = useConsole;
            m_commands[argument].Add(cmd);
        }

        /// <summary>
        /// Forwards to the search context's log, so it works only after the constructor has set
        /// m_context.
        /// </summary>
        internal void LogWrite(string format, params object[] args)
        {
            m_context.Log.WriteLog(format, args);
        }

        internal CommandLineDictionary Args
        {
            get
            {
                return m_args;
            }
        }

        /// <summary>
        /// Pairs a handler with whether the console should be visible while it runs.
        /// </summary>
        protected class Command
        {
            internal ExecuteCommandDel CommandDel;
            internal bool UseConsole;
        }

        internal delegate void ExecuteCommandDel(string command);

    }
}
