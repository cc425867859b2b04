namespace Recording
{
  using PeriodicStatistics;

  /// <summary>
  /// Outcome of loading a library file: the library that was added, or the reason it was refused
  /// (for example another library with the same project identity is already loaded). A load that
  /// read no project identity carries neither.
  /// </summary>
  internal class LoadResult
  {
    private readonly ILibraryInfo library;
    private readonly string errorMessage;

    public LoadResult(ILibraryInfo library)
    {
      this.library = library;
    }

    public LoadResult(string errorMessage)
    {
      this.errorMessage = errorMessage;
    }

    /// <summary>The library added to the collection, or null when none was.</summary>
    public ILibraryInfo Library
    {
      get { return library; }
    }

    /// <summary>Why the library was refused, or null.</summary>
    public string ErrorMessage
    {
      get { return errorMessage; }
    }

    public bool Succeeded
    {
      get { return library != null; }
    }
  }
}
