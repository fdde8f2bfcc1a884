/*
 * Drives the Windows service class and its installer through reflection and checks their effects
 * on files in the shared data folder. Each test arranges config/init.xml or config/init.txt, calls
 * the hidden OnStart or OnStop, then reads back config/web.xml, the GUI_Logger log or the
 * service's static process list. The service and installer read init.xml on their own, so each
 * test writes the file it needs before starting anything.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Xml;
using BELVEVEX.Service.LocalSystem;
using Xunit;

namespace BELVEVEX.Tests
{
    /// <summary>
    /// Runs the service as mono-service does and the installer as installutil does, on files beside the output folder.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Resolves to the same data folder that WebConfig and LogManager reach through their
        /// "..\\data\\" paths.
        /// </summary>
        private readonly static String dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + "/../data/";
        private readonly static Type serviceType = typeof(ProjectInstaller).Assembly.GetType("BELVEVEX.Service.LocalSystem.BELVEVEXService");
        /// <summary>
        /// These flags let GetMethod and GetField reach the non-public OnStart and OnStop and the
        /// static processList.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts without web.xml or an
        /// earlier log.
        /// </summary>
        public ServiceTests()
        {
            Directory.CreateDirectory(dataPath + "config");
            File.Delete(dataPath + "config/web.xml");
            File.Delete(dataPath + "log/GUI_Logger.log");
        }

        /// <summary>
        /// Puts one process element per argument; ("1.0", "a", "b") gives
        /// &lt;process&gt;a&lt;/process&gt;&lt;process&gt;b&lt;/process&gt;, and no arguments gives
        /// a single empty process element.
        /// </summary>
        private static void WriteInitXml(String version, params String[] processes)
        {
            File.WriteAllText(dataPath + "config/init.xml", "<config><version>" + version + "</version><service>CPS</service><process>" + String.Join("</process><process>", processes) + "</process></config>");
        }

        private static ServiceBase Start()
        {
            ServiceBase service = (ServiceBase)Activator.CreateInstance(serviceType);
            // Passes an empty argument array, as a start with no parameters would.
            serviceType.GetMethod("OnStart", Hidden).Invoke(service, new Object[] { new String[0] });
            return service;
        }

        private static String Log()
        {
            return File.ReadAllText(dataPath + "log/GUI_Logger.log");
        }

        [Fact]
        public void OnStartAppliesInitTxtAndKeepsEarlierSettings()
        {
            File.Delete(dataPath + "config/init.xml");
            // The three lines are expected to land in web.xml as language, agent and port, and
            // init.txt is expected to be deleted once applied.
            File.WriteAllLines(dataPath + "config/init.txt", new[] { "de", "firefox", "9090" });
            Start();
            Assert.False(File.Exists(dataPath + "config/init.txt"));

            // A one-line file must change only the language and leave agent and port as the first
            // run set them.
            File.WriteAllText(dataPath + "config/init.txt", "fr");
            Start();
            XmlDocument web = new XmlDocument();
            web.Load(dataPath + "config/web.xml");
            Assert.Equal("fr", web.SelectSingleNode("config/language").InnerText);
            Assert.Equal("firefox", web.SelectSingleNode("config/agent").InnerText);
            Assert.Equal("9090", web.SelectSingleNode("config/port").InnerText);

            File.Delete(dataPath + "config/web.xml");
            // A directory at the web.xml path makes saving fail, so init.txt must be kept and the
            // failure logged.
            Directory.CreateDirectory(dataPath + "config/web.xml");
            File.WriteAllText(dataPath + "config/init.txt", "it");
            Start();
            // Removed before the assertions so a failed check cannot leave the directory blocking
            // later tests.
            Directory.Delete(dataPath + "config/web.xml");
            Assert.True(File.Exists(dataPath + "config/init.txt"));
            Assert.Contains("init.txt error", Log());
            File.Delete(dataPath + "config/init.txt");
        }

        [Fact]
        public void OnStartLaunchesWhatIsNotRunningAndOnStopKillsIt()
        {
            // Only the stub should be launched: the test host is already running and Missing.exe
            // cannot start, which should be logged.
            WriteInitXml("1.0", "..\\..\\..\\..\\stubs\\WebCPSStandIn", Process.GetCurrentProcess().ProcessName + ".exe", "Missing.exe");
            ServiceBase service = Start();
            ArrayList launched = (ArrayList)serviceType.GetField("processList", Hidden).GetValue(null);
            Process standIn = Assert.IsType<Process>(Assert.Single(launched));
            Assert.False(standIn.HasExited);
            Assert.Contains("Missing.exe error", Log());
            Assert.DoesNotContain(Process.GetCurrentProcess().ProcessName, Log());

            // OnStop is expected to end the stub within five seconds and empty the list.
            serviceType.GetMethod("OnStop", Hidden).Invoke(service, null);
            Assert.True(standIn.WaitForExit(5000));
            Assert.Empty(launched);
        }

        [Fact]
        public void OnStartLogsMissingInitXml()
        {
            File.Delete(dataPath + "config/init.xml");
            Start();
            Assert.Contains("Init service error System.IO.FileNotFoundException", Log());
        }

        [Theory]
        [InlineData("2.1", "CPSLocalSystem", "Customer Programming Software service[localsys] CPS, version 2.1.")]
        [InlineData("", "WebCPSServiceLocalSystem", "CPS was installed with issues, please uninstall this version.")]
        public void InstallerNamesServiceFromInitXml(String version, String name, String description)
        {
            WriteInitXml(version);
            // Index 0 holds the process installer and index 1 the service installer.
            Installer[] installers = new Installer[2];
            new ProjectInstaller().Installers.CopyTo(installers, 0);
            ServiceInstaller serviceInstaller = (ServiceInstaller)installers[1];
            Assert.Equal(ServiceAccount.LocalSystem, ((ServiceProcessInstaller)installers[0]).Account);
            Assert.Equal(name, serviceInstaller.ServiceName);
            Assert.Equal(description, serviceInstaller.Description);
            Assert.Equal(ServiceStartMode.Automatic, serviceInstaller.StartType);
        }
    }
}
