/*
 * Acts as a TV-series metadata provider add-in that queries TheTVDB web API and maps its XML
 * replies into the host's Serie, Season and Episode entities. The constructor loads or creates the
 * persisted configuration. Its Language value decides which search hits are kept and which XML
 * file is read from each downloaded series archive. FindPossible searches by name and yields
 * candidate ids. FetchSerie, FetchSeason and FetchEpisode each download the per-series zip for an
 * id, pick the language file and banners.xml (plus actors.xml for the series), deserialize them
 * with XmlSerializer and build the entity. Trace calls bracket the steps, and every failure is
 * logged and rethrown to the caller.
 */
using System;
using System.AddIn;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MetaVideoEditorEvolved.AddIn.AddInViews;
using MetaVideoEditorEvolved.AddIn.Entity;
using MetaVideoEditorEvolved.Helper;
using CastMember = MetaVideoEditorEvolved.AddIn.Entity.CastMember;
using Episode = MetaVideoEditorEvolved.AddIn.Entity.Episode;
using Season = MetaVideoEditorEvolved.AddIn.Entity.Season;
using Serie = MetaVideoEditorEvolved.AddIn.Entity.Serie;

namespace ProviderTheTVDB
{
  [AddIn("TheTvDb", Version = "1.0.0.0", Description = "Fournisseur d'accès de TheTvDb", Publisher = "Pierre Martin")]
  public class TheTVDBManager : ProviderView
  {
    /// <summary>
    /// API key formatted into the first slot of apiGetInfo; the search URL does not use it.
    /// </summary>
    public static readonly string TVDBApiKey = "YOUR_THETVDB_API_KEY";
    /// <summary>
    /// Joined by plain string concatenation with the relative paths found in the XML (series
    /// banner, actor image, banner path, episode filename) to build absolute image Uris.
    /// </summary>
    public static readonly string BannerUrl = "http://www.thetvdb.com/banners/";
    /// <summary>
    /// The slot receives the URI-escaped series name; language=all returns matches in every
    /// language, which FindPossible then filters down to the configured one.
    /// </summary>
    private static readonly string apiSearch = "http://www.thetvdb.com/api/GetSeries.php?language=all&seriesname={0}";
    /// <summary>
    /// Slots are API key, series id and language code; the zip is expected to hold a
    /// &lt;language&gt;.xml, actors.xml and banners.xml entry.
    /// </summary>
    private static readonly string apiGetInfo = "http://www.thetvdb.com/api/{0}/series/{1}/all/{2}.zip";

    #region Fields

    /// <summary>
    /// Loaded once in the constructor and read by every fetch method; the same instance is handed
    /// to the Option dialog in ShowOption.
    /// </summary>
    private ConfigurationAddIn configurationAddIn;

    #endregion

    #region Ctors

    public TheTVDBManager()
    {
      this.configurationAddIn = ConfigurationManager.Deserialize();

      // A null result is treated as no saved configuration.
      if (this.configurationAddIn == null)
      {
        // Defaults to French data and Error tracing, persisted right away.
        this.configurationAddIn = new ConfigurationAddIn() { Language = "fr", TraceLevel = TracerLevel.Error.ToString() };
        ConfigurationManager.Serialize(this.configurationAddIn);
      }

      // An empty TraceLevel falls back to Information; otherwise Enum.Parse throws
      // ArgumentException for a name that is not a TracerLevel member, which aborts construction.
      Tracer.TracerInstance.Level = string.IsNullOrEmpty(this.configurationAddIn.TraceLevel) ? TracerLevel.Information : (TracerLevel)Enum.Parse(typeof(TracerLevel), this.configurationAddIn.TraceLevel);
      Tracer.TracerInstance.FileName = "TheTvDb";
    }

    #endregion

    #region Methods

    /// <summary>
    /// Only Serie requests reach the web service; any other media type returns an empty list.
    /// </summary>
    public override List<ProviderSearchResult> FindPossible(ProviderSearchRequest request)
    {
      Tracer.TracerInstance.TraceInformation(string.Format("Start TheTvDB FindPossible (SearchName:{0}-Type{1})", request.Name, request.Type));
      var result = new List<ProviderSearchResult>();
      try
      {
        if (request.Type == MediaType.Serie)
        {
          Tracer.TracerInstance.TraceInformation(string.Format("Start to Download File Url:{0}", string.Format(apiSearch, Uri.EscapeDataString(request.Name))));
          // The name is escaped before formatting, so "Doctor Who" is sent as "Doctor%20Who".
          var document = DownloadManager.RetrieveXmlWebRequest(string.Format(apiSearch, Uri.EscapeDataString(request.Name)));
          Tracer.TracerInstance.TraceInformation(string.Format("End to Download File Url:{0}", string.Format(apiSearch, Uri.EscapeDataString(request.Name))));

          Tracer.TracerInstance.TraceInformation("Start to Deserialize");
          var serializer = new XmlSerializer(typeof(Data));
          var serieResult = serializer.Deserialize(document.Root.CreateReader()) as Data;
          Tracer.TracerInstance.TraceInformation("End Deserialize");

          // Series is null when the response holds no series elements, leaving the result empty.
          if (serieResult.Series != null)
            foreach (var serie in serieResult.Series)
            {
              // Exact string comparison: with Language "fr", an "en" entry is dropped, so a show
              // listed only in other languages yields no hits.
              if (serie.language == this.configurationAddIn.Language)
              {
                var item = new ProviderSearchResult();
                // int.Parse throws FormatException on a non-numeric id; the catch block logs it
                // and rethrows.
                item.Id = int.Parse(serie.id);
                item.Name = serie.SeriesName;
                item.Overview = serie.Overview;
                // The banner path is appended without an empty check, so an empty banner gives the
                // bare prefix as the picture Uri.
                item.Picture = new Uri(BannerUrl + serie.banner);
                // The year is the first four characters of the date, e.g. "2005-09-22" gives 2005;
                // a non-empty value shorter than four characters throws
                // ArgumentOutOfRangeException.
                item.Year = string.IsNullOrEmpty(serie.FirstAired) ? 0 : int.Parse(serie.FirstAired.Substring(0, 4));

                result.Add(item);
              }
            }
        }
        Tracer.TracerInstance.TraceSuccessOperation(string.Format("End TheTvDb FindPossible (SearchName:{0}-Type{1}) with {2} items", request.Name, request.Type, result.Count));
        return result;
      }
      catch (Exception ex)
      {
        Tracer.TracerInstance.TraceError(string.Format("Exception TheTvDb FindPossible (SearchName:{0}-Type{1})", request.Name, request.Type), ex);
        // A bare throw keeps the original stack trace for the caller.
        throw;
      }
    }

    /// <summary>
    /// Returns null when the archive yields no files or the language file does not deserialize to
    /// Data.
    /// </summary>
    public override Serie FetchSerie(string serieId)
    {
      Tracer.TracerInstance.TraceInformation("Start TheTvDB FetchSerie Id:" + serieId);

      Serie serie = null;
      try
      {
        // The second argument names the archive after the id, e.g. id 12345 gives "TheTVDB12345".
        var resultFiles = DownloadManager.UnzipXmlDocument(string.Format(apiGetInfo, TVDBApiKey, serieId, configurationAddIn.Language), "TheTVDB" + serieId);
        if (resultFiles.Any())
        {
          // First throws InvalidOperationException when the entry is missing; with Language "fr"
          // the archive must contain "fr.xml".
          var document = resultFiles.Where(l => l.Key == configurationAddIn.Language + ".xml").First().Value;
          var actorDocument = resultFiles.Where(l => l.Key == "actors.xml").First().Value;
          var bannerDocument = resultFiles.Where(l => l.Key == "banners.xml").First().Value;

          Tracer.TracerInstance.TraceInformation("Start to Deserialize (General info)");
          var serializer = new XmlSerializer(typeof(Data));
          var serieResult = serializer.Deserialize(document.Root.CreateReader()) as Data;
          Tracer.TracerInstance.TraceInformation("End Deserialize (General info)");

          if (serieResult != null)
          {
            Tracer.TracerInstance.TraceInformation("Start to Deserialize (Banner and actor)");

            var serializerActor = new XmlSerializer(typeof(Actors));
            var actorResult = serializerActor.Deserialize(actorDocument.Root.CreateReader()) as Actors;

            var serializerBanner = new XmlSerializer(typeof(Banners));
            var bannerResult = serializerBanner.Deserialize(bannerDocument.Root.CreateReader()) as Banners;

            Tracer.TracerInstance.TraceInformation("End Deserialize (Banner and actor)");

            // The first series element describes the show itself; episodes sit in Data.Episode and
            // are not read here.
            var serieDetails = serieResult.Series.First();
            // All lists start empty so callers get empty collections rather than null when the XML
            // lacks those parts.
            serie = new Serie();
            serie.Backdrops = new List<Uri>();
            serie.CastMembers = new List<CastMember>();
            serie.Genres = new List<string>();
            serie.Graphicals = new List<Uri>();
            serie.Posters = new List<Uri>();
            serie.Studios = new List<string>();

            serie.Duration = string.IsNullOrEmpty(serieDetails.Runtime) ? 0 : int.Parse(serieDetails.Runtime);
            serie.Id = serieDetails.id;
            serie.Name = serieDetails.SeriesName;
            serie.Overview = serieDetails.Overview;
            // InvariantCulture makes "8.5" parse as 8.5 even under a culture such as French that
            // expects a comma separator.
            serie.Rating = !string.IsNullOrEmpty(serieDetails.Rating) ? float.Parse(serieDetails.Rating, CultureInfo.InvariantCulture) : 0;
            serie.Year = string.IsNullOrEmpty(serieDetails.FirstAired) ? 0 : int.Parse(serieDetails.FirstAired.Substring(0, 4));

            if (!string.IsNullOrEmpty(serieDetails.Network))
              serie.Studios.Add(serieDetails.Network);

            // Each actor becomes a cast member with activity "Actor"; an actor without an image
            // gets a null Picture.
            if (actorResult.Actor != null && actorResult.Actor.Any())
            {
              foreach (ActorsActor actor in actorResult.Actor)
              {
                var member = new CastMember();
                member.FullName = actor.Name;
                member.Activity = "Actor";
                member.Picture = string.IsNullOrEmpty(actor.Image) ? null : new Uri(BannerUrl + actor.Image);
                member.Role = actor.Role;
                serie.CastMembers.Add(member);
              }
            }

            if (!string.IsNullOrEmpty(serieDetails.Genre))
              serie.Genres = serieDetails.Genre.Trim(new char[] { '|' }).Split(new char[] { '|' }).ToList();

            if (bannerResult.Banner != null && bannerResult.Banner.Any())
            {
              foreach (var banner in bannerResult.Banner)
              {
                // Images are routed by BannerType; any other type, such as "season", is ignored
                // here, and "series" banners are kept only when BannerType2 is "graphical".
                switch (banner.BannerType)
                {
                  case "fanart":
                    serie.Backdrops.Add(new Uri(BannerUrl + banner.BannerPath));
                    break;
                  case "poster":
                    serie.Posters.Add(new Uri(BannerUrl + banner.BannerPath));
                    break;
                  case "series":
                    {
                      if (banner.BannerType2 == "graphical")
                        serie.Graphicals.Add(new Uri(BannerUrl + banner.BannerPath));
                      break;
                    }
                }
              }
            }
          }
        }

        Tracer.TracerInstance.TraceSuccessOperation("End TheTvDB FetchSerie Id:" + serieId);
        return serie;
      }
      catch (Exception ex)
      {
        Tracer.TracerInstance.TraceError("End TheTvDB FetchSerie Id:" + serieId, ex);
        throw;
      }
    }

    /// <summary>
    /// Downloads and parses the full series archive again, returning null when no episode carries
    /// the requested season number.
    /// </summary>
    public override Season FetchSeason(string serieId, int seasonNumber)
    {
      Season result = null;
      try
      {
        var resultFiles = DownloadManager.UnzipXmlDocument(string.Format(apiGetInfo, TVDBApiKey, serieId, configurationAddIn.Language), "TheTVDB" + serieId);
        if (resultFiles.Any())
        {
          var document = resultFiles.Where(l => l.Key == configurationAddIn.Language + ".xml").First().Value;
          var bannerDocument = resultFiles.Where(l => l.Key == "banners.xml").First().Value;

          var serializer = new XmlSerializer(typeof(Data));
          var serieResult = serializer.Deserialize(document.Root.CreateReader()) as Data;
          if (serieResult != null)
          {
            var serializerBanner = new XmlSerializer(typeof(Banners));
            var bannerResult = serializerBanner.Deserialize(bannerDocument.Root.CreateReader()) as Banners;

            // Season numbers are compared as strings, so season 2 matches "2" but not "02".
            var seasonFound = serieResult.Episode != null && serieResult.Episode.Where(s => s.SeasonNumber == seasonNumber.ToString()).Any();
            if (seasonFound)
            {
              result = new Season();
              result.Number = seasonNumber;
              // Only "season" banners whose Season string equals the number and whose path is
              // non-empty become images; a missing banner list gives an empty one.
              result.Images = bannerResult.Banner == null
                ? new List<Uri>()
                : bannerResult.Banner.Where(b => b.BannerType == "season" && b.Season == seasonNumber.ToString() && !string.IsNullOrEmpty(b.BannerPath)).Select(b => new Uri(BannerUrl + b.BannerPath)).ToList();
            }
          }
        }
        return result;
      }
      catch (Exception ex)
      {
        Tracer.TracerInstance.TraceError(string.Format("Exception in TheTbDbManager FetchSeason SerieId={0} SeasonNumber={1}", serieId, seasonNumber), ex);
        throw;
      }
    }

    /// <summary>
    /// Returns null unless an episode matches both the season and episode numbers, compared as
    /// strings; the first match wins.
    /// </summary>
    public override Episode FetchEpisode(string serieId, int seasonNumber, int episodeNumber)
    {
      Episode result = null;
      try
      {
        var resultFiles = DownloadManager.UnzipXmlDocument(string.Format(apiGetInfo, TVDBApiKey, serieId, configurationAddIn.Language), "TheTVDB" + serieId);
        if (resultFiles.Any())
        {
          var document = resultFiles.Where(l => l.Key == configurationAddIn.Language + ".xml").First().Value;
          var bannerDocument = resultFiles.Where(l => l.Key == "banners.xml").First().Value;
          var serializer = new XmlSerializer(typeof(Data));
          var serieResult = serializer.Deserialize(document.Root.CreateReader()) as Data;
          if (serieResult != null)
          {
            var serializerBanner = new XmlSerializer(typeof(Banners));
            var bannerResult = serializerBanner.Deserialize(bannerDocument.Root.CreateReader()) as Banners;
            var episodeFound = serieResult.Episode != null && serieResult.Episode.Where(s => s.SeasonNumber == seasonNumber.ToString() && s.EpisodeNumber == episodeNumber.ToString()).Any();
            if (episodeFound)
            {
              var episodeResult = serieResult.Episode.Where(s => s.SeasonNumber == seasonNumber.ToString() && s.EpisodeNumber == episodeNumber.ToString()).First();

              result = new Episode();
              // Unlike the other numeric fields, the id has no empty check and int.Parse throws on
              // an empty value.
              result.Id = int.Parse(episodeResult.id);
              result.Name = episodeResult.EpisodeName;
              result.Number = string.IsNullOrEmpty(episodeResult.EpisodeNumber) ? 0 : int.Parse(episodeResult.EpisodeNumber);
              result.Overview = episodeResult.Overview;
              result.Year = string.IsNullOrEmpty(episodeResult.FirstAired) ? 0 : int.Parse(episodeResult.FirstAired.Substring(0, 4));
              result.Rating = string.IsNullOrEmpty(episodeResult.Rating) ? 0 : float.Parse(episodeResult.Rating, CultureInfo.InvariantCulture);
              // Directors, writers and guest stars use the same pipe trim-and-split as genres; an
              // empty field yields an empty list.
              result.Directors = !string.IsNullOrEmpty(episodeResult.Director) ? episodeResult.Director.Trim(new char[] { '|' }).Split(new char[] { '|' }).ToList() : new List<string>();
              result.Writers = !string.IsNullOrEmpty(episodeResult.Writer) ? episodeResult.Writer.Trim(new char[] { '|' }).Split(new char[] { '|' }).ToList() : new List<string>();
              result.GuestStars = !string.IsNullOrEmpty(episodeResult.GuestStars) ? episodeResult.GuestStars.Trim(new char[] { '|' }).Split(new char[] { '|' }).ToList() : new List<string>();
              result.SeasonNumber = string.IsNullOrEmpty(episodeResult.SeasonNumber) ? 0 : int.Parse(episodeResult.SeasonNumber);
              // The raw date string is kept alongside the parsed Year.
              result.FirstAired = episodeResult.FirstAired;
              result.Images = new List<Uri>();
              // The episode filename is the relative path of its image and is added only when
              // present.
              if (!string.IsNullOrEmpty(episodeResult.filename))
                result.Images.Add(new Uri(BannerUrl + episodeResult.filename));
            }
          }
        }
        return result;
      }
      catch (Exception ex)
      {
        Tracer.TracerInstance.TraceError(string.Format("Exception in TheTbDbManager FetchEpisode SerieId={0}, SeasonNumber={1}, EpisodeNumber={2}", serieId, seasonNumber, episodeNumber), ex);
        throw;
      }
    }

    /// <summary>
    /// Always returns null; FindPossible produces results only for series requests.
    /// </summary>
    public override Movie FetchMovie(int movieId)
    {
      return null;
    }

    public override void ShowOption()
    {
      // The dialog receives the shared configuration instance; ShowDialog blocks until it is
      // closed.
      var option = new Option(this.configurationAddIn);
      option.ShowDialog();
    }

    public override bool HasOption()
    {
      // Returning true advertises that ShowOption has a dialog to show.
      return true;
    }

    #endregion
  }
}
