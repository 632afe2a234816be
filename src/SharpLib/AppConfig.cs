/*
 * Settings that XmlSerializer maps to an XML root element named Application.
 */
using System.Xml.Serialization;
using System.Windows;

namespace SharpLib
{
    [XmlRoot("Application")]
    public class AppConfig
    {
        public int Debug;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances.
        /// </summary>
        public AppConfig()
        {
        }
    }
}
