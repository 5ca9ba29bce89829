/*
 * Picks a UI language index and turns English strings into that language. Lang is recomputed from
 * config by Update, either directly from a code or, in "auto", by matching the game's language
 * name against Codes. Get returns English and Russian as given and Ukrainian from a table. Every
 * other language comes from a JSON pack read lazily from disk on first use and cached per index.
 * Codes, Names and packs are parallel by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OmniMap
{
    public static class Localizer
    {
        /// <summary>
        /// Order matters: Get handles indices 0, 1 and 2 specially, and Names must stay aligned
        /// with Codes.
        /// </summary>
        public static readonly string[] Codes = { "en", "uk", "ru", "de", "es", "fr", "it", "pt", "tr", "ja", "ko", "zh" };

        public static readonly string[] Names =
        {
            "English", "Українська", "Русский", "Deutsch", "Español", "Français",
            "Italiano", "Português (BR)", "Türkçe", "日本語", "한국어", "简体中文",
        };

        /// <summary>
        /// Index into Codes. Update overwrites it from config, and Set writes it back.
        /// </summary>
        public static int Lang;

        /// <summary>
        /// Starts as "?" so the first "auto" Update logs the detected language.
        /// </summary>
        static string lastGame = "?";
        /// <summary>
        /// One slot per code, null until the first GetPack for that index.
        /// </summary>
        static readonly Dictionary<string, string>[] packs = new Dictionary<string, string>[Codes.Length];

        public static string Get(string en, string ru)
        {
            switch (Lang)
            {
                case 0: return en;                                        // English
                // Looked up by the English string. A missing entry falls back to the Russian text,
                // not the English.
                case 1: return Strings.UkrainianTranslations.TryGetValue(en, out var u) ? u : ru;
                case 2: return ru;                                        // Русский
            }
            var pack = GetPack(Lang);
            // An empty translation also falls back to English.
            if (pack != null && pack.TryGetValue(en, out var v) && !string.IsNullOrEmpty(v))
                return v;
            return en;
        }

        public static string TranslateKind(KindInfo k) => Get(k.en, k.ru);

        /// <summary>
        /// Language packs live in the lang folder beside the plugin as &lt;code&gt;.json, an object
        /// mapping each English string to its translation. Missing keys fall back to English.
        /// </summary>
        static Dictionary<string, string> GetPack(int i)
        {
            // An empty dictionary is stored before loading. A missing or unreadable file therefore
            // stays cached as empty and is never retried.
            if (packs[i] != null) return packs[i];
            packs[i] = new Dictionary<string, string>();
            try
            {
                string dir = Path.Combine(Path.GetDirectoryName(Plugin.Instance.Info.Location), "lang");
                string file = Path.Combine(dir, Codes[i] + ".json");
                if (File.Exists(file))
                    packs[i] = ParseFlatJson(File.ReadAllText(file, Encoding.UTF8));
                else
                    Plugin.Log.LogWarning("Language pack not found: " + file);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Language pack " + Codes[i] + ": " + e.Message); }
            return packs[i];
        }

        /// <summary>
        /// Expects i on the opening quote. It returns with i just past the closing quote, or at the
        /// end of the input.
        /// </summary>
        static string JsonString(string s, ref int i)
        {
            var b = new StringBuilder();
            i++; // opening quote
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') break;
                if (c == '\\' && i < s.Length)
                {
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': b.Append('\n'); break;
                        case 't': b.Append('\t'); break;
                        case 'r': b.Append('\r'); break;
                        case 'u':
                            if (i + 4 <= s.Length)
                            {
                                // Four hex digits give one UTF-16 unit, and a surrogate pair
                                // arrives as two escapes. Non-hex digits throw, and GetPack's
                                // catch logs the error.
                                b.Append((char)Convert.ToInt32(s.Substring(i, 4), 16));
                                i += 4;
                            }
                            break;
                        default: b.Append(e); break; // covers \" \\ \/
                    }
                }
                else b.Append(c);
            }
            return b.ToString();
        }

        /// <summary>Flat string-to-string JSON object; non-string values are kept as raw text.</summary>
        static Dictionary<string, string> ParseFlatJson(string s)
        {
            // Ordinal comparison, so keys must match the English text exactly. A repeated key
            // keeps its last value.
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            int i = 0;
            // Each pass skips to the next quote, reads a key, skips past the colon and whitespace,
            // then reads a string or raw value. Leading braces and commas are skipped over.
            while (i < s.Length)
            {
                while (i < s.Length && s[i] != '"') i++;
                if (i >= s.Length) break;
                string key = JsonString(s, ref i);
                while (i < s.Length && s[i] != ':') i++;
                i++;
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i >= s.Length) break;
                string val;
                if (s[i] == '"') val = JsonString(s, ref i);
                else
                {
                    // raw value: consume until , or }
                    int start = i;
                    while (i < s.Length && s[i] != ',' && s[i] != '}') i++;
                    // For `"n": 5 }` the raw value is "5".
                    val = s.Substring(start, i - start).Trim();
                }
                d[key] = val;
            }
            return d;
        }

        /// <summary>
        /// Prefix match on the lowercased name, starting after English. For example, "pt-BR"
        /// becomes "pt-br" and maps to 7. A name with no match gives 0.
        /// </summary>
        static int MapGameLanguage(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            string n = name.ToLowerInvariant();
            for (int i = 1; i < Codes.Length; i++)
                if (n.StartsWith(Codes[i])) return i;
            return 0;
        }

        public static void Update()
        {
            string setting = ModConfig.Lang.Value;
            if (setting == "auto")
            {
                string gl = "";
                // If reading the game language throws, gl stays empty and maps to English.
                try { gl = RoR2.Language.currentLanguageName; } catch (Exception) { }
                Lang = MapGameLanguage(gl);
                if (gl != lastGame)
                {
                    lastGame = gl;
                    Plugin.Log.LogInfo("Game language: \"" + gl + "\" -> " + Codes[Lang]);
                }
                return;
            }
            // An unrecognised code falls back to English.
            int idx = Array.IndexOf(Codes, setting);
            Lang = idx >= 0 ? idx : 0;
        }

        public static void Set(int i)
        {
            Lang = i;
            // Also persists the code, so the next Update reads the same choice back. i must be a
            // valid index into Codes.
            ModConfig.Lang.Value = Codes[i];
            ModConfig.MarkDirty();
        }

        public static bool IsAuto => ModConfig.Lang.Value == "auto";
    }
}
