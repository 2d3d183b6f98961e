namespace DataAccess.NamingConvention;

/// <summary>
/// Service class for functions around naming conventions like regex patterns, copy and import suffix etc.
/// </summary>
public interface INamingConventionService
{
    /// <summary>
    /// Gets naming convention as dictionary for declaration of expected and editable values and use in the other functions
    /// </summary>
    Dictionary<int, string> GetDefaultNamingConvention();
    /// <summary>
    /// The same convention turned into a regex pattern for matching names.
    /// </summary>
    string GetDefaultNamingConventionAsRegexString();
    /// <summary>
    /// Returns the name with the default copy suffix added.
    /// </summary>
    string AddDefaultCopiedSuffix(string original);
    /// <summary>
    /// Returns the name with the default import suffix added.
    /// </summary>
    string AddDefaultImportSuffix(string original);
}
