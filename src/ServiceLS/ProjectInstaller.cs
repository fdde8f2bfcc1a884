/*
 * Registers the service to run as LocalSystem and start automatically. Its name and description
 * come from the version and service elements of the shared init.xml file. If an element is empty,
 * a fixed fallback name and description are used. The same fallback applies when the file fails to
 * load or an element is missing, because the null node then throws inside the try block.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Xml;

namespace BELVEVEX.Service.LocalSystem
{
	/// <summary>
	/// BELVEVEX service installer.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
    {
        #region constant fields

        private readonly static String assemblyPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        private readonly static String configXml = assemblyPath + "..\\data\\config\\init.xml";
        private readonly static String XPath4Service = "./config/service";
        private readonly static String XPath4Version = "./config/version";
        /// <summary>
        /// Appended to the service name: service "Foo" with version "2" installs as
        /// "FooLocalSystem".
        /// </summary>
        private readonly static String LocalSystem = "LocalSystem";
        #endregion

        #region fields

        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller BELVEVEXServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller BELVEVEXServiceInstaller;
        #endregion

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

        /// <summary>
        /// Null username and password suit the LocalSystem account. Every path through the try
        /// block sets both ServiceName and Description before the installers are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.BELVEVEXServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.BELVEVEXServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // BELVEVEXServiceProcessInstaller
            // 
            this.BELVEVEXServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.BELVEVEXServiceProcessInstaller.Password = null;
            this.BELVEVEXServiceProcessInstaller.Username = null;
            // 
            // BELVEVEXServiceInstaller
            //
            try
            {                    
                XmlDocument xmlConfigDoc = new XmlDocument();             
                xmlConfigDoc.Load(configXml);
                XmlNode CPSVersion = xmlConfigDoc.SelectSingleNode(XPath4Version);
                XmlNode CPSService = xmlConfigDoc.SelectSingleNode(XPath4Service);                
                if(String.IsNullOrEmpty(CPSVersion.InnerText) || String.IsNullOrEmpty(CPSService.InnerText))
                {
                    this.BELVEVEXServiceInstaller.ServiceName = "WebCPSService" + LocalSystem;
                    this.BELVEVEXServiceInstaller.Description = "CPS was installed with issues, please uninstall this version.";
                }
                else
                {
                    this.BELVEVEXServiceInstaller.ServiceName = CPSService.InnerText + LocalSystem;
                    this.BELVEVEXServiceInstaller.Description = String.Format("Customer Programming Software service[localsys] {0}, version {1}.", CPSService.InnerText, CPSVersion.InnerText);
                }                
            }
            catch (Exception)
            {
                this.BELVEVEXServiceInstaller.ServiceName = "WebCPSService" + LocalSystem;
                this.BELVEVEXServiceInstaller.Description = "CPS was installed with issues, please uninstall this version.";
            }            
            this.BELVEVEXServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.BELVEVEXServiceProcessInstaller,
            this.BELVEVEXServiceInstaller});

        }
        #endregion

        #region constructor and destructor

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #endregion
    }
}
