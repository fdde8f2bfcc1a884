/*
 * Runs as a Windows service that starts a set of helper programs and stops them again. On start,
 * it first applies up to three settings from an optional text file through WebConfig. It then
 * reads program paths from the process elements of an XML file and launches each one whose process
 * name is not already running. Each process it starts successfully goes into a static list. On
 * stop, it kills those listed processes that are still running and empties the list.
 */
using System;
using System.IO;
using System.Collections;
using System.ServiceProcess;
using System.Diagnostics;
using System.Xml;

using BELVEVEX.Utility;
using BELVEVEX.Web;

namespace BELVEVEX.Service.LocalSystem
{
	/// <summary>
	/// BELVEVEX service controller and executer.
	/// </summary>
    class BELVEVEXService : System.ServiceProcess.ServiceBase
    {
        #region constant fields

        /// <summary>
        /// Base directory with exactly one trailing separator; both config paths below climb one
        /// level from it into a data folder.
        /// </summary>
        private readonly static String assemblyPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        private readonly static String configXml = assemblyPath + "..\\data\\config\\init.xml";
        private readonly static String configTxt = assemblyPath + "..\\data\\config\\init.txt";
        private readonly static String CurrentLanguage = String.Empty;
        /// <summary>
        /// Matches each process element under the root config element; the inner text of each is a
        /// program path relative to assemblyPath.
        /// </summary>
        private readonly static String XPath4Process = "./config/process";

        #endregion

        #region fields

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Holds only the processes this service started successfully, so OnStop leaves alone any
        /// process it did not launch.
        /// </summary>
        private static ArrayList processList = new ArrayList();
        /// <summary>
        /// Static and reloaded by each OnStart.
        /// </summary>
        private static XmlDocument xmlConfigDoc = new XmlDocument();

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public BELVEVEXService()
        {
            InitializeComponent();
        }

        private static void ProcessInitTxt()
        {
            if (File.Exists(configTxt))
            {
                WebConfig.Start();
                String[] strArray = File.ReadAllLines(configTxt);
                String error = String.Empty;
                Boolean isUpdated = true;

                if (strArray.Length > 0)
                    isUpdated &= WebConfig.Update(WebConfig.IDCLANGUAGE, strArray[0], CurrentLanguage, ref error);

                if (strArray.Length > 1)
                    isUpdated &= WebConfig.Update(WebConfig.IDCAGENT, strArray[1], CurrentLanguage, ref error);

                if (strArray.Length > 2)
                    isUpdated &= WebConfig.Update(WebConfig.IDCPORT, strArray[2], CurrentLanguage, ref error);

                // An empty file leaves isUpdated true, so the file is deleted with nothing
                // applied.
                if (isUpdated)
                    File.Delete(configTxt);
                else
                    LogManager.GetLogger("GUI_Logger").Error("[WebCPSServiceLocalSystem]Apply {0} error {1}.", configTxt, error);
            }
        }

        /// <summary>
        /// Errors are logged and never rethrown, so one bad entry does not stop OnStart from
        /// launching the rest.
        /// </summary>
        private static void Launch(String process)
        {
            ProcessStartInfo psInfo = new ProcessStartInfo();
            psInfo.FileName = process;
			psInfo.CreateNoWindow = true;

            Process proc = new Process();
            proc.StartInfo = psInfo;
            proc.EnableRaisingEvents = true;

            try
            {
                // A false result is logged and the process is not tracked, so OnStop will not kill
                // it.
                if(!proc.Start())
                {
                    LogManager.GetLogger("GUI_Logger").Error("[WebCPSServiceLocalSystem]Start process {0} error.", process);
                }
                else
                {
                    processList.Add(proc);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("GUI_Logger").Error("[WebCPSServiceLocalSystem]Start process {0} error {1}.", process, ex.ToString());
            }
        }

        #region overrides

        protected override void OnStart(string[] args)
        {
            try
            {
                ProcessInitTxt();

                xmlConfigDoc.Load(configXml);
                XmlNodeList processNodes = xmlConfigDoc.SelectNodes(XPath4Process);
                // The snapshot is taken once, before the loop, so programs launched by this loop
                // are not in it.
                Process[] proccesses = Process.GetProcesses();
                Boolean isExist;

                foreach (XmlNode xnProcess in processNodes)
                {
                    isExist = false;
                    if (proccesses != null)
                    {
                        for (Int32 i = 0; i < proccesses.Length; i++)
                        {
                            // Process names have no extension, so the entry is cut to its bare
                            // file name and both sides are lowercased: "bin\Agent.exe" becomes
                            // "agent" and matches a running "Agent". Any process with that name
                            // counts, whoever started it.
                            if (proccesses [i].ProcessName.ToLower() == Path.GetFileNameWithoutExtension(xnProcess.InnerText).ToLower())
                            {
                                isExist = true;
                                break;
                            }
                        }
                    }
                    if(!isExist)
                    {
                        Launch(assemblyPath + xnProcess.InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("GUI_Logger").Error("[WebCPSServiceLocalSystem]Init service error {0}.", ex.ToString());
            }
        }

        protected override void OnStop()
        {
            foreach (Process proccess in processList)
            {
                if (!proccess.HasExited)
                {
                    proccess.Kill();
                }
            }
            // Clearing the list means a later start tracks only the processes it launches itself.
            processList.Clear();
        }
        
        #endregion

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        public static void Main(String[] args)
        {
            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[] { new BELVEVEXService() };
            ServiceBase.Run(servicesToRun);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region not edit code

        private void InitializeComponent()
        {
            // 
            // BELVEVEXService
            // 
            this.ServiceName = "WebCPSServiceLocalSystem";

        }
        
        #endregion
    }
}
