/*
 * Supplies the suffixes that mark copied and imported names and appends them with a timestamp, and
 * also offers the same suffixes as a regex alternation. Keys 0 and 1 must both exist, because the
 * two add methods index the dictionary directly.
 */
namespace DataAccess.NamingConvention.Classes
{
    public class NamingConventionService : INamingConventionService
    {
        // Key muss für alle sichergestellt sein. hier Manipulationsindex => [0=>'_kopie_', 1=>'_import_']
        readonly Dictionary<int, string> _defaultNamingConvention = new()
        {
            {0, "_kopie_" },
            {1, "_import_" }
        }; 

        public NamingConventionService()
        {

        }
       
        public Dictionary<int, string> GetDefaultNamingConvention()
        {
            // Returns the field itself, so a caller that changes the dictionary also changes the
            // suffixes this service appends.
            return _defaultNamingConvention;
        }

        public string GetDefaultNamingConventionAsRegexString()
        {
            // Joining the two values gives "_kopie_|_import_". Neither value contains regex
            // metacharacters, so no escaping is applied.
            return string.Join("|", GetDefaultNamingConvention().Values);
        }
        public string AddDefaultCopiedSuffix(string original)
        {
            return original + _defaultNamingConvention[0] + DateTime.Now.ToString("ddMMyyyyHHmmss");
        }

        public string AddDefaultImportSuffix(string original)
        {
            // AddDefaultImportSuffix("Report") yields "Report_import_" followed by day, month,
            // year, hour, minute and second as fourteen digits. Two calls within the same second
            // produce the same name.
            return original + _defaultNamingConvention[1] + DateTime.Now.ToString("ddMMyyyyHHmmss");
        }
    }
}
