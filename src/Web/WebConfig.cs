using System;
using System.IO;
using System.Xml;

namespace BELVEVEX.Web
{
    /// <summary>
    /// The web settings that the product's web programs read, kept in data\config\web.xml.
    /// </summary>
    public static class WebConfig
    {
        #region constant fields

        public const String IDCLANGUAGE = "language";
        public const String IDCAGENT = "agent";
        public const String IDCPORT = "port";

        private readonly static String assemblyPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        private readonly static String configXml = assemblyPath + "..\\data\\config\\web.xml";

        #endregion

        #region fields

        private static XmlDocument xmlWebDoc;

        #endregion

        /// <summary>
        /// Loads the web config, or begins an empty one when there is none.
        /// </summary>
        public static void Start()
        {
            xmlWebDoc = new XmlDocument();
            if (File.Exists(configXml))
                xmlWebDoc.Load(configXml);
            else
                xmlWebDoc.AppendChild(xmlWebDoc.CreateElement("config"));
        }

        /// <summary>
        /// Sets the setting named by id to value and saves the web config; on failure puts the reason into error.
        /// </summary>
        public static Boolean Update(String id, String value, String language, ref String error)
        {
            try
            {
                XmlNode setting = xmlWebDoc.DocumentElement.SelectSingleNode(id) ?? xmlWebDoc.DocumentElement.AppendChild(xmlWebDoc.CreateElement(id));
                setting.InnerText = value;
                xmlWebDoc.Save(configXml);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
