/*
 * The engine's context: where its data lives and the log its tools write to. Initialize makes the
 * data folder and opens the log there, and makes this the context the engine's own classes use.
 */
using System;
using System.IO;

namespace RalreTra.Engine
{
    public class SearchContext
    {
        /// <summary>
        /// DataOnly sets up the data folder and log, and starts nothing else.
        /// </summary>
        public enum InitMode
        {
            DataOnly
        }

        private string m_dataPath;

        /// <summary>
        /// A null dataPath means the RalreTra folder under the user's local application data.
        /// </summary>
        public SearchContext(string dataPath)
        {
            m_dataPath = dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalreTra");
        }

        public void Initialize(InitMode mode)
        {
            Directory.CreateDirectory(m_dataPath);
            Log = new Log(Path.Combine(m_dataPath, "Setup.log"));
            Current = this;
        }

        /// <summary>
        /// The context last initialized in this process.
        /// </summary>
        public static SearchContext Current { get; private set; }

        public string DataPath
        {
            get { return m_dataPath; }
        }

        public Log Log { get; private set; }
    }

    /// <summary>
    /// Appends each line, with its time, to the log file and writes it to the console.
    /// </summary>
    public class Log
    {
        private string m_fileName;

        public Log(string fileName)
        {
            m_fileName = fileName;
        }

        /// <summary>
        /// The format is written as it is when no arguments are given, so text holding braces can
        /// be logged.
        /// </summary>
        public void WriteLog(string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.WriteLine(text);
            File.AppendAllText(m_fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
        }
    }
}
