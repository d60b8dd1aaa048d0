// Stand-in for I2.Loc.LocalizationManager: the loaded sources, the current language, term lookup and re-localizing on a language change.
using System;
using System.Collections.Generic;
using Stubs.Engine;
using UnityEngine;
using Object = UnityEngine.Object;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>Raised after every LocalizeAll (a language change, a source loaded).</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>The loaded sources, searched in order for a term.</summary>
        public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        /// <summary>The language taken while no source is loaded (the game's own source starts in English).</summary>
        public const string DefaultLanguage = "English";
        public const string DefaultLanguageCode = "en";

        private static string mCurrentLanguage;
        private static string mLanguageCode;

        static LocalizationManager()
        {
            EngineLoop.OnReset += Reset;
        }

        private static void Reset()
        {
            Sources.Clear();
            mCurrentLanguage = null;
            mLanguageCode = null;
            OnLocalizeEvent = null;
        }

        public static string CurrentLanguage
        {
            get
            {
                InitializeIfNeeded();
                return string.IsNullOrEmpty(mCurrentLanguage) ? DefaultLanguage : mCurrentLanguage;
            }
            set
            {
                InitializeIfNeeded();
                string supported = GetSupportedLanguage(value);
                if (!string.IsNullOrEmpty(supported) && mCurrentLanguage != supported)
                {
                    SetLanguageAndCode(supported, GetLanguageCode(supported));
                }
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                InitializeIfNeeded();
                return string.IsNullOrEmpty(mCurrentLanguage) ? DefaultLanguageCode : mLanguageCode;
            }
            set
            {
                InitializeIfNeeded();
                if (mLanguageCode == value) return;
                string language = GetLanguageFromCode(value);
                if (!string.IsNullOrEmpty(language)) SetLanguageAndCode(language, value);
            }
        }

        /// <summary>
        /// RememberLanguage is ignored and nothing is saved. I2 Localization stores the chosen
        /// language so that the next start can restore it.
        /// </summary>
        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
        {
            if (mCurrentLanguage != LanguageName || mLanguageCode != LanguageCode || Force)
            {
                mCurrentLanguage = LanguageName;
                mLanguageCode = LanguageCode;
                LocalizeAll(Force);
            }
        }

        /// <summary>Picks the startup language once a source is loaded: the system language if a source has it, else the first one.</summary>
        public static bool InitializeIfNeeded()
        {
            // This stub reads no saved language and takes the system language, or else the first
            // loaded one. I2 Localization first restores a language remembered by an earlier
            // SetLanguageAndCode.
            if (!string.IsNullOrEmpty(mCurrentLanguage)) return false;
            List<string> languages = GetAllLanguages();
            if (languages.Count == 0) return false;
            string startup = GetSupportedLanguage(Application.systemLanguage.ToString());
            if (string.IsNullOrEmpty(startup)) startup = languages[0];
            mCurrentLanguage = startup;
            mLanguageCode = GetLanguageCode(startup);
            return true;
        }

        public static void AddSource(LanguageSourceData Source)
        {
            if (Source == null || Sources.Contains(Source)) return;
            Sources.Add(Source);
        }

        public static void RemoveSource(LanguageSourceData Source)
        {
            Sources.Remove(Source);
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var languages = new List<string>();
            foreach (LanguageSourceData source in Sources)
            {
                foreach (string language in source.GetLanguages(SkipDisabled))
                {
                    if (!languages.Contains(language)) languages.Add(language);
                }
            }
            return languages;
        }

        /// <summary>The name of the loaded language that matches (exactly, or without its region), or null.</summary>
        public static string GetSupportedLanguage(string Language, bool ignoreDisabled = false)
        {
            if (string.IsNullOrEmpty(Language)) return null;
            foreach (bool discardRegion in new[] { false, true })
            {
                foreach (LanguageSourceData source in Sources)
                {
                    int index = source.GetLanguageIndex(Language, discardRegion, ignoreDisabled);
                    if (index >= 0) return source.mLanguages[index].Name;
                }
            }
            return null;
        }

        public static string GetLanguageCode(string Language)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndex(Language);
                if (index >= 0) return source.mLanguages[index].Code;
            }
            return string.Empty;
        }

        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndexFromCode(Code, exactMatch);
                if (index >= 0) return source.mLanguages[index].Name;
            }
            return null;
        }

        /// <summary>The term's translation in the current language, or null when no loaded source has the term.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            return TryGetTranslation(Term, out string translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters) ? translation : null;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
        }

        /// <summary>
        /// FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot
        /// and allowLocalizedParameters are all ignored, so right-to-left text comes back unfixed
        /// and parameter tags are left as they are. I2 Localization applies both.
        /// </summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term)) return false;
            InitializeIfNeeded();
            foreach (LanguageSourceData source in Sources.ToArray())
            {
                if (source.TryGetTranslation(Term, out Translation, overrideLanguage ?? CurrentLanguage)) return true;
            }
            Translation = null;
            return false;
        }

        public static Object FindAsset(string value)
        {
            foreach (LanguageSourceData source in Sources)
            {
                Object asset = source.FindAsset(value);
                if (asset != null) return asset;
            }
            return null;
        }

        /// <summary>Re-localizes every Localize (forced: also the inactive ones) and raises OnLocalizeEvent.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in Object.FindObjectsOfType<Localize>(true))
            {
                try
                {
                    localize.OnLocalize(Force);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            OnLocalizeEvent?.Invoke();
        }
    }
}
