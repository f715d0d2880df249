using System;
using System.IO;
using System.Xml.Serialization;

namespace ProviderTheTVDB
{
  public class ConfigurationAddIn
  {
    public string Language { get; set; }
    public string TraceLevel { get; set; }
  }

  public static class ConfigurationManager
  {
    // The file lies beside the add-in's assembly, where the host installs the add-in.
    private static readonly string fileName = Path.Combine(Path.GetDirectoryName(typeof(ConfigurationManager).Assembly.Location), "ProviderTheTVDB.xml");

    #region Methods

    /// <summary>
    /// Reads the configuration, or returns null when the file is missing or unreadable, so the caller writes defaults.
    /// </summary>
    public static ConfigurationAddIn Deserialize()
    {
      try
      {
        using (var stream = File.OpenRead(fileName))
          return new XmlSerializer(typeof(ConfigurationAddIn)).Deserialize(stream) as ConfigurationAddIn;
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static void Serialize(ConfigurationAddIn configuration)
    {
      using (var stream = File.Create(fileName))
        new XmlSerializer(typeof(ConfigurationAddIn)).Serialize(stream, configuration);
    }

    #endregion
  }
}
