namespace DataAccess.Clone.Model
{
    /// <summary>
    /// Options for copying items; Replacements maps search text to replacement text.
    /// </summary>
    public class CloneOptions
    {
        public Dictionary<string, string>? Replacements { get; set; }


        /// <summary>
        /// Replaces occurrences of keys in the given string with their corresponding values from the Replacements dictionary.
        /// </summary>
        /// <param name="value">The string to perform the search and replacement on.</param>
        /// <returns>The modified string with replaced occurrences, or the original string if Replacements is null or empty.</returns>
        public string SearchAndReplace(string value)
        {
            // Replacements run one after another in dictionary order, so a later key also matches
            // text produced by an earlier one. Example: {"A":"B","B":"C"} turns "A" into "C".
            // Empty keys are skipped, and null Replacements returns value unchanged.
            return Replacements?
                .Where(r => !string.IsNullOrEmpty(r.Key))
                .Aggregate(value, (current, r) => current.Replace(r.Key, r.Value)) ?? value;
        }
    }
}
