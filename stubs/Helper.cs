// Stands in for the host application's helper assembly, which can't be had here: the trace file and
// the downloads that the providers share.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace MetaVideoEditorEvolved.Helper
{
  public enum TracerLevel
  {
    Information,
    Error
  }

  public class Tracer
  {
    public static readonly Tracer TracerInstance = new Tracer();

    public TracerLevel Level { get; set; }
    public string FileName { get; set; }

    public void TraceInformation(string message)
    {
      this.Write(TracerLevel.Information, "Information", message);
    }

    public void TraceSuccessOperation(string message)
    {
      this.Write(TracerLevel.Information, "Success", message);
    }

    // Only the exception's type and message are written: under Mono, a stack trace through the add-in
    // reads its [AddIn] attribute, whose System.AddIn assembly Mono lacks.
    public void TraceError(string message, Exception exception)
    {
      this.Write(TracerLevel.Error, "Error", string.Format("{0} {1}: {2}", message, exception.GetType().Name, exception.Message));
    }

    // A line is written only when its level reaches the configured one, so Error leaves out the rest.
    private void Write(TracerLevel level, string name, string message)
    {
      if (level >= this.Level)
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.FileName + ".log"), string.Format("{0:s} {1} {2}{3}", DateTime.Now, name, message, Environment.NewLine));
    }
  }

  public static class DownloadManager
  {
    public static XDocument RetrieveXmlWebRequest(string url)
    {
      using (var response = WebRequest.Create(url).GetResponse())
        return XDocument.Load(response.GetResponseStream());
    }

    /// <summary>
    /// Downloads the zip at url to a temporary file named after name and reads each entry as XML, by file name.
    /// </summary>
    public static Dictionary<string, XDocument> UnzipXmlDocument(string url, string name)
    {
      var file = Path.Combine(Path.GetTempPath(), name + ".zip");
      using (var client = new WebClient())
        client.DownloadFile(url, file);
      using (var archive = ZipFile.OpenRead(file))
        return archive.Entries.ToDictionary(e => e.FullName, e => { using (var stream = e.Open()) return XDocument.Load(stream); });
    }
  }
}
