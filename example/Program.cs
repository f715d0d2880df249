/*
 * Drives the provider from the command line as the host would. Main builds a TheTVDBManager behind
 * the ProviderView type, and Run picks the call by the first argument and parses any season,
 * episode or movie numbers from the rest. Print writes "none" for a null result or hands the
 * result to that command's formatter. Any failure inside the call, including a missing argument or
 * a number that won't parse, ends in Main's catch with exit code 1.
 */
using System;
using System.Collections.Generic;
using MetaVideoEditorEvolved.AddIn.AddInViews;
using ProviderTheTVDB;

namespace Example
{
  /// <summary>
  /// Plays the host's part: creates the add-in as the host holds it, runs one command and prints what comes back.
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      // Typed as ProviderView so that only the contract's members are reachable, the same view the
      // host has of the add-in.
      ProviderView provider = new TheTVDBManager();
      try
      {
        Run(provider, args);
      }
      catch (Exception ex)
      {
        // Printing the stack trace would read the add-in's [AddIn] attribute, which Mono can't load.
        Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
        Environment.ExitCode = 1;
      }
    }

    private static void Run(ProviderView provider, string[] args)
    {
      // An unknown command matches no case and prints nothing. A missing argument throws
      // IndexOutOfRangeException and a bad number throws FormatException, and Main reports both.
      switch (args[0])
      {
        case "search":
          // A search with no hits gives an empty list, which is not null, so Print prints nothing
          // at all rather than "none".
          Print(provider.FindPossible(new ProviderSearchRequest() { Name = args[1], Type = MediaType.Serie }), results => results.ForEach(r => Console.WriteLine("{0} {1} {2} {3}", r.Id, r.Name, r.Year, r.Picture)));
          break;
        case "serie":
          Print(provider.FetchSerie(args[1]), s =>
          {
            Console.WriteLine("{0} {1}, rating {2}, {3} min, studios: {4}, genres: {5}", s.Name, s.Year, s.Rating, s.Duration, Join(s.Studios), Join(s.Genres));
            s.CastMembers.ForEach(m => Console.WriteLine("cast: {0} as {1} {2}", m.FullName, m.Role, m.Picture));
            Console.WriteLine("backdrops: {0}\nposters: {1}\ngraphicals: {2}", Join(s.Backdrops), Join(s.Posters), Join(s.Graphicals));
          });
          break;
        case "season":
          Print(provider.FetchSeason(args[1], int.Parse(args[2])), s => Console.WriteLine("season {0}, images: {1}", s.Number, Join(s.Images)));
          break;
        case "episode":
          Print(provider.FetchEpisode(args[1], int.Parse(args[2]), int.Parse(args[3])), e =>
          {
            Console.WriteLine("{0} {1} S{2}E{3} {4}, first aired {5} ({6}), rating {7}", e.Id, e.Name, e.SeasonNumber, e.Number, e.Overview, e.FirstAired, e.Year, e.Rating);
            Console.WriteLine("directors: {0}\nwriters: {1}\nguest stars: {2}\nimages: {3}", Join(e.Directors), Join(e.Writers), Join(e.GuestStars), Join(e.Images));
          });
          break;
        case "movie":
          Print(provider.FetchMovie(int.Parse(args[1])), m => Console.WriteLine(m));
          break;
        case "options":
          Console.WriteLine("has options: " + provider.HasOption());
          provider.ShowOption();
          break;
      }
    }

    /// <summary>
    /// The class constraint is what lets a generic T be compared with null; value-type results
    /// can't be passed here.
    /// </summary>
    private static void Print<T>(T result, Action<T> print) where T : class
    {
      if (result == null)
        Console.WriteLine("none");
      else
        print(result);
    }

    private static string Join<T>(IEnumerable<T> values)
    {
      // string.Join calls ToString on each item, so a null Uri in the list prints as an empty
      // entry. A null list throws ArgumentNullException, which Main reports like any other
      // failure.
      return string.Join(", ", values);
    }
  }
}
