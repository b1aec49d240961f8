/*
 * Runs a Windows service named ADLinuxScanner whose start and stop hooks hand off to MainClass and
 * run up to two helper scripts. On start, MainClass.startOfService runs first, then each script
 * path from the shared static helper is run if its file exists, with its result logged. On stop,
 * the same scripts run before MainClass.stopOfService.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;  //Thread
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;

namespace ADLinuxScanner
{
    public class ADLinuxService : ServiceBase  // service
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Static, so OnStart and OnStop share one helper for script paths and logging.
        /// </summary>
        public static DRARIRAHelpFunctions drariraFunc = new DRARIRAHelpFunctions();

        public ADLinuxService()  // constructor
        {
            InitializeComponent();
        }

        /// <summary>
        /// ServiceBase.Run blocks while the service control manager calls OnStart and OnStop on
        /// this single instance.
        /// </summary>
        static void Main()  // entry point
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] { new ADLinuxService() };
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// The ServiceName set here must match the name the service is installed under.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ADLinuxScanner";
        }

        /// <summary>
        /// Releases the component container only on explicit disposal, then lets ServiceBase clean
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

   
        protected override void OnStart(string[] args)  // Service Start After Started (Hoch)
        {
           
            MainClass.startOfService();
            // The two existence checks are independent, so either script, both or neither may run;
            // a missing file is skipped without logging.
            if (File.Exists(drariraFunc.DRARIRA_IGEL_SCRIPT))
            {
                drariraFunc.write2log(" DRARIRA-IGEL-Script v11 wird ausgeführt ...", 2);
                string ret = drariraFunc.RunCmd(drariraFunc.DRARIRA_IGEL_SCRIPT);
                // The result is wrapped in brackets, so an empty result is logged as "[]".
                drariraFunc.write2log(" Ergebnis: [" + ret + "]", 2);
            }
            if (File.Exists(drariraFunc.DRARIRA_IGEL_SCRIPT2))
            {
                drariraFunc.write2log(" DRARIRA-IGEL-Script v5 wird ausgeführt ...", 2);
                string ret = drariraFunc.RunCmd(drariraFunc.DRARIRA_IGEL_SCRIPT2);
                drariraFunc.write2log(" Ergebnis: [" + ret + "]", 2);
            }

        }

        protected override void OnStop()  // Service wird beendet (runter)
        {
            // The scripts run before MainClass.stopOfService, the reverse of OnStart, where
            // MainClass starts first.
            if (File.Exists(drariraFunc.DRARIRA_IGEL_SCRIPT))
            {
                drariraFunc.write2log(" DRARIRA-IGEL-Script v11 wird ausgeführt ...", 2);
                string ret = drariraFunc.RunCmd(drariraFunc.DRARIRA_IGEL_SCRIPT);
                drariraFunc.write2log(" Ergebnis: [" + ret + "]", 2);
            }
            if (File.Exists(drariraFunc.DRARIRA_IGEL_SCRIPT2))
            {
                drariraFunc.write2log(" DRARIRA-IGEL-Script v5 wird ausgeführt ...", 2);
                string ret = drariraFunc.RunCmd(drariraFunc.DRARIRA_IGEL_SCRIPT2);
                drariraFunc.write2log(" Ergebnis: [" + ret + "]", 2);
            }
            MainClass.stopOfService();
        }

    }
}
