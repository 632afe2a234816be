/*
 * Holds connection and display settings and saves them as XML attributes of one element.
 * LoadConfig starts from the constructor defaults, swaps in the deserialized file if reading
 * succeeds, and records the path so Store writes back there. Password, report and extended mode
 * are never written to the XML. Any read or write error is swallowed, leaving the defaults or the
 * existing file.
 */
using System.Xml.Serialization;
using System.IO;

namespace FenteRo
{
  public class Config
  {
    [XmlIgnore]
    private string _fileName;

    [XmlAttribute("Host")]
    public string _host { get; set; }
    [XmlAttribute("Port")]
    public int _port { get; set; }
    [XmlAttribute("User")]
    public string _user { get; set; }
    [XmlIgnore]
    public string _password { get; set; }
    [XmlIgnore]
    public string _report { get; set; }
    [XmlAttribute("Skin")]
    public int _skin { get; set; }
    [XmlAttribute("ShowObjectNumber")]
    public bool _showObjectNumber { get; set; }
    [XmlAttribute("HeaderOnFirstPage")]
    public bool _headerOnFirstPage { get; set; }
    [XmlAttribute("Debug")]
    public bool _debug { get; set; }

    [XmlIgnore]
    public bool _extendedMode;

    public void Store()
    {
      XmlSerializer writer = new XmlSerializer(typeof(Config));
      try
      {
        using (StreamWriter file = new StreamWriter(_fileName))
        {
          writer.Serialize(file, this);
        }
      }
      catch
      {
      }
    }

    public static Config LoadConfig(string fileName)
    {
      Config config = new Config();
      config._fileName = fileName;
      XmlSerializer reader = new XmlSerializer(typeof(Config));
      try
      {
        using (StreamReader file = new StreamReader(fileName))
        {
          config = (Config)reader.Deserialize(file);
        }
        // Deserialize returns a fresh instance, so the path set on the default object is lost and
        // must be assigned again.
        config._fileName = fileName;
      }
      catch
      {
      }
      return config;
    }

    public Config()
    {
      _fileName = "";
      _skin = 0;
      _host = "localhost";
      _port = 5000;
      _showObjectNumber = true;
      _headerOnFirstPage = false;
      _debug = false;
      // Extended mode comes only from whether mirevel.ini exists in SharpLib.Program.DirName, so
      // it is reset on every load.
      _extendedMode = SharpLib.Files.IsExists(SharpLib.Program.DirName + "\\mirevel.ini");
    }

    ~Config()
    {
    }
  }
}
