// Stand-in for I2 Localization's LanguageSourceData: one language's terms, read from "Term<TAB>Translation" lines.
using System.Collections.Generic;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        readonly Dictionary<string, string> terms = new Dictionary<string, string>();

        // Blank lines and lines starting with '#' are skipped; "\n" in a translation is a line break.
        internal LanguageSourceData(string text)
        {
            foreach (string raw in (text ?? "").Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                int tab = line.IndexOf('\t');
                if (line.Length == 0 || line.StartsWith("#") || tab <= 0)
                {
                    continue;
                }
                terms[line.Substring(0, tab).Trim()] = line.Substring(tab + 1).Replace("\\n", "\n");
            }
        }

        /// <summary>The translation of the term, or null when the source has none.</summary>
        public string GetTranslation(string term) => term != null && terms.TryGetValue(term, out string translation) ? translation : null;
    }
}
