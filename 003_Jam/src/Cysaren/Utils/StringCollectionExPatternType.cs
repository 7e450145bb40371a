namespace Jam.Utils
{
  /// <summary>
  /// How StringCollectionEx.FindAll and Remove match an entry against the pattern.
  /// </summary>
  public enum StringCollectionExPatternType
  {
    /// <summary>
    /// StartsWith has the value zero, so it is the enum's default.
    /// </summary>
    StartsWith,
    Contains,
    EndsWith
  }
}
