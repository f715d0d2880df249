// Stands in for the host application's add-in view assembly, which can't be had here: the contract
// that the host loads a provider through, with only the members that the providers use.
using System;
using System.Collections.Generic;
using MetaVideoEditorEvolved.AddIn.Entity;

namespace MetaVideoEditorEvolved.AddIn.AddInViews
{
  public enum MediaType
  {
    Serie,
    Movie
  }

  public class ProviderSearchRequest
  {
    public string Name { get; set; }
    public MediaType Type { get; set; }
  }

  public class ProviderSearchResult
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public string Overview { get; set; }
    public Uri Picture { get; set; }
    public int Year { get; set; }
  }

  public abstract class ProviderView
  {
    public abstract List<ProviderSearchResult> FindPossible(ProviderSearchRequest request);
    public abstract Serie FetchSerie(string serieId);
    public abstract Season FetchSeason(string serieId, int seasonNumber);
    public abstract Episode FetchEpisode(string serieId, int seasonNumber, int episodeNumber);
    public abstract Movie FetchMovie(int movieId);
    public abstract void ShowOption();
    public abstract bool HasOption();
  }
}
