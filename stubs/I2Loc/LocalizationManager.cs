// Stand-in for I2 Localization's LocalizationManager: the language sources (the game's Resources/I2Languages file),
// {[NAME]} parameters and re-localizing every Localize.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string DataFile = "I2Languages";
        static readonly Regex Param = new Regex(@"\{\[([^\]]+)\]\}");
        static List<LanguageSourceData> sources;

        internal static readonly List<RegisterGlobalParameters> ParamManagers = new List<RegisterGlobalParameters>();

        public static List<LanguageSourceData> Sources
        {
            get
            {
                if (sources == null)
                {
                    // This stub reads the resource as plain text holding one language, unlike I2
                    // Localization, whose I2Languages resource is a language source asset with
                    // many languages and a current one to choose.
                    var asset = Resources.Load<TextAsset>(DataFile);
                    if (asset == null)
                    {
                        Debug.LogWarning($"Localization: no {DataFile} resource; every term shows its own name.");
                    }
                    sources = new List<LanguageSourceData> { new LanguageSourceData(asset?.text) };
                }
                return sources;
            }
        }

        internal static string Translate(string term)
        {
            foreach (LanguageSourceData source in Sources)
            {
                string translation = source.GetTranslation(term);
                if (translation != null)
                {
                    return translation;
                }
            }
            return null;
        }

        public static void ApplyLocalizationParams(ref string translation, Dictionary<string, object> parameters) =>
            translation = ApplyParams(translation, name => parameters != null && parameters.TryGetValue(name, out object v) ? v?.ToString() : null);

        // Each {[NAME]} takes the first non-null answer: the local lookup, then every registered global provider; else it stays.
        internal static string ApplyParams(string translation, Func<string, string> local)
        {
            if (string.IsNullOrEmpty(translation) || !translation.Contains("{["))
            {
                return translation;
            }
            return Param.Replace(translation, match =>
            {
                string name = match.Groups[1].Value;
                string value = local?.Invoke(name);
                foreach (RegisterGlobalParameters provider in ParamManagers.ToArray())
                {
                    if (value != null)
                    {
                        break;
                    }
                    if (provider != null)
                    {
                        value = provider.GetParameterValue(name);
                    }
                }
                return value ?? match.Value;
            });
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
            {
                localize.OnLocalize(Force);
            }
        }
    }
}
