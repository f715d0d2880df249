using System.Xml.Serialization;

// The records of TheTVDB's XML API as XmlSerializer reads them: each field is named as the element it
// holds, and every value stays text.
namespace ProviderTheTVDB
{
  /// <summary>
  /// A search answer, or the language file of a series' archive.
  /// </summary>
  public class Data
  {
    [XmlElement]
    public DataSeries[] Series;
    [XmlElement]
    public DataEpisode[] Episode;
  }

  public class DataSeries
  {
    public string id;
    public string language;
    public string SeriesName;
    public string banner;
    public string Overview;
    public string FirstAired;
    public string Genre;
    public string Network;
    public string Rating;
    public string Runtime;
  }

  public class DataEpisode
  {
    public string id;
    public string EpisodeName;
    public string EpisodeNumber;
    public string SeasonNumber;
    public string FirstAired;
    public string Overview;
    public string Rating;
    public string Director;
    public string Writer;
    public string GuestStars;
    public string filename;
  }

  public class Actors
  {
    [XmlElement]
    public ActorsActor[] Actor;
  }

  public class ActorsActor
  {
    public string Name;
    public string Image;
    public string Role;
  }

  public class Banners
  {
    [XmlElement]
    public BannersBanner[] Banner;
  }

  public class BannersBanner
  {
    public string BannerPath;
    public string BannerType;
    public string BannerType2;
    public string Season;
  }
}
