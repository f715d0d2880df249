/*
 * Each test starts from scratch: the constructor deletes the configuration file and switches to
 * French, so a new TheTVDBManager writes the defaults of "fr" and "Error". Banner builds expected
 * image URIs from TheTVDBManager.BannerUrl, and Request builds a "Neighbours" search of either
 * type. The tests then go through ProviderView for searches, series, seasons, episodes, movies,
 * the options dialog and start-up, checking both full records and the null or empty answers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MetaVideoEditorEvolved.AddIn.AddInViews;
using ProviderTheTVDB;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Runs the add-in as the host does, against the stand-in for TheTVDB and its records in stubs/thetvdb/.
  /// The tests stay in one class because they share the configuration file beside the add-in.
  /// </summary>
  public class TheTVDBManagerTests
  {
    private static readonly string configurationFile = Path.Combine(Path.GetDirectoryName(typeof(TheTVDBManager).Assembly.Location), "ProviderTheTVDB.xml");

    // Each test starts with no configuration, so the add-in writes its defaults, under a French culture
    // that reads decimals with a comma.
    public TheTVDBManagerTests()
    {
      // File.Delete does not throw when the file is absent, so a test also runs when no earlier
      // one left a file.
      File.Delete(configurationFile);
      // Under fr-FR, parsing "8.5" with the current culture would not give 8.5, so the Rating
      // asserts catch any culture-dependent parsing.
      Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
    }

    private static Uri Banner(string path)
    {
      return new Uri(TheTVDBManager.BannerUrl + path);
    }

    private static ProviderSearchRequest Request(MediaType type)
    {
      return new ProviderSearchRequest() { Name = "Neighbours", Type = type };
    }

    [Fact]
    public void SearchKeepsSeriesInTheConfiguredLanguage()
    {
      ProviderView provider = new TheTVDBManager();
      // Single requires exactly one result, the series in the configured language, which is "fr"
      // by default.
      var result = provider.FindPossible(Request(MediaType.Serie)).Single();
      Assert.Equal(101, result.Id);
      Assert.Equal("Les Voisins", result.Name);
      Assert.Equal(2004, result.Year);
      Assert.Equal(Banner("graphical/101-1.jpg"), result.Picture);
      // A movie search gives an empty list, not null.
      Assert.Empty(provider.FindPossible(Request(MediaType.Movie)));
    }

    [Fact]
    public void FetchSerieReadsTheRecordActorsAndBanners()
    {
      var serie = new TheTVDBManager().FetchSerie("101");
      Assert.Equal("101", serie.Id);
      Assert.Equal("Les Voisins", serie.Name);
      Assert.Equal(2004, serie.Year);
      Assert.Equal(8.5f, serie.Rating);
      Assert.Equal(30, serie.Duration);
      Assert.Equal(new[] { "Canal Est" }, serie.Studios);
      Assert.Equal(new[] { "Comedy", "Drama" }, serie.Genres);
      // Members are joined as name, role and picture. The second actor has no image, so its
      // Picture is null and formats as empty, which leaves the trailing space.
      Assert.Equal(new[] { "Jean Roy Paul Roy " + Banner("actors/201.jpg"), "Lise Dor Anne Roy " }, serie.CastMembers.Select(m => m.FullName + " " + m.Role + " " + m.Picture));
      Assert.Equal(new[] { Banner("fanart/101-1.jpg") }, serie.Backdrops);
      Assert.Equal(new[] { Banner("posters/101-1.jpg") }, serie.Posters);
      Assert.Equal(new[] { Banner("graphical/101-1.jpg") }, serie.Graphicals);
    }

    [Fact]
    public void FetchSeasonGivesItsBannersOrNullWithoutEpisodes()
    {
      ProviderView provider = new TheTVDBManager();
      var season = provider.FetchSeason("101", 1);
      Assert.Equal(1, season.Number);
      Assert.Equal(new[] { Banner("seasons/101-1.jpg") }, season.Images);
      // A season with no episodes gives null rather than an empty season.
      Assert.Null(provider.FetchSeason("101", 3));
    }

    [Fact]
    public void FetchEpisodeReadsItsFieldsOrNull()
    {
      ProviderView provider = new TheTVDBManager();
      var episode = provider.FetchEpisode("101", 1, 1);
      Assert.Equal(1011, episode.Id);
      Assert.Equal("L'arrivée", episode.Name);
      Assert.Equal(1, episode.SeasonNumber);
      Assert.Equal(1, episode.Number);
      Assert.Equal("Les Roy emménagent.", episode.Overview);
      Assert.Equal("2004-09-12", episode.FirstAired);
      Assert.Equal(2004, episode.Year);
      Assert.Equal(7.5f, episode.Rating);
      Assert.Equal(new[] { "Ann Roy", "Luc Bel" }, episode.Directors);
      Assert.Equal(new[] { "Eve Noir" }, episode.Writers);
      Assert.Equal(new[] { "Tom Ray", "Ida Lin" }, episode.GuestStars);
      Assert.Equal(new[] { Banner("episodes/101/1011.jpg") }, episode.Images);

      // An episode whose fields are empty gets zero Year and Rating, and its lists are empty, not
      // null.
      var empty = provider.FetchEpisode("101", 2, 1);
      Assert.Equal(0, empty.Year);
      Assert.Equal(0, empty.Rating);
      Assert.Empty(empty.Directors);
      Assert.Empty(empty.Images);

      // An episode number that doesn't exist gives null.
      Assert.Null(provider.FetchEpisode("101", 1, 3));
    }

    [Fact]
    public void FetchMovieGivesNull()
    {
      Assert.Null(new TheTVDBManager().FetchMovie(1));
    }

    [Fact]
    public void OptionsSaveTheLanguageThatTheNextSearchUses()
    {
      ProviderView provider = new TheTVDBManager();
      // The handler is declared as null first so that the lambda can refer to itself when it
      // unsubscribes.
      EventHandler pick = null;
      pick = (sender, e) =>
      {
        // Unsubscribing first makes the handler run once, though Idle keeps firing while the
        // dialog is open.
        Application.Idle -= pick;
        var option = Application.OpenForms.OfType<Option>().Single();
        // The first ComboBox is the language box, because the dialog adds it to Controls before
        // the trace-level box.
        option.Controls.OfType<ComboBox>().First().SelectedItem = "en";
        option.AcceptButton.PerformClick();
      };
      // The handler must be in place before ShowOption, because only the dialog's message loop
      // raises Idle while the dialog is open.
      Application.Idle += pick;
      Assert.True(provider.HasOption());
      provider.ShowOption();

      // The OK click reached the file on disk, not just the dialog.
      Assert.Equal("en", ConfigurationManager.Deserialize().Language);
      // With "en" saved, the same search now keeps the two English series.
      Assert.Equal(new[] { "Neighbours Lane", "Neighbours & Sea" }, provider.FindPossible(Request(MediaType.Serie)).Select(r => r.Name));
      // An ampersand in the name reaches the search whole, not as the start of another parameter.
      Assert.Equal("Neighbours & Sea", provider.FindPossible(new ProviderSearchRequest() { Name = "Neighbours & Sea", Type = MediaType.Serie }).Single().Name);
    }

    [Fact]
    public void StartUpWritesDefaultsAndRejectsAnUnknownTraceLevel()
    {
      // The constructor alone writes the default configuration file.
      new TheTVDBManager();
      var configuration = ConfigurationManager.Deserialize();
      Assert.Equal("fr", configuration.Language);
      Assert.Equal("Error", configuration.TraceLevel);

      configuration.TraceLevel = "Verbose";
      ConfigurationManager.Serialize(configuration);
      // An unknown trace-level name makes construction fail with ArgumentException.
      Assert.Throws<ArgumentException>(() => new TheTVDBManager());
    }

    [Fact]
    public void FetchSerieOfAnUnknownSeriesThrows()
    {
      // Unlike a missing season or episode, which gives null, an unknown series id surfaces as a
      // WebException.
      Assert.Throws<WebException>(() => new TheTVDBManager().FetchSerie("999"));
    }
  }
}
