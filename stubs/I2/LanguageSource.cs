// Stand-in for I2 Localization's language sources: LanguageSourceData (languages and terms), TermData, LanguageData and the LanguageSource component.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace I2.Loc
{
    public enum eTermType { Text }

    public enum MissingTranslationAction { Empty, Fallback, ShowWarning, ShowTerm }

    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
        public byte Flags;

        public bool IsEnabled() { return (Flags & 1) == 0; }
    }

    /// <summary>One term and its translation in each language of its source (by language index).</summary>
    [Serializable]
    public class TermData
    {
        public string Term = string.Empty;
        public eTermType TermType = eTermType.Text;
        public string[] Languages = new string[0];
        public byte[] Flags = new byte[0];

        /// <summary>
        /// The specialization and editMode arguments are ignored here, so every specialization gets
        /// the one stored text; I2 Localization picks the specialization's own text out of the
        /// stored translation.
        /// </summary>
        public string GetTranslation(int idx, string specialization = null, bool editMode = false)
        {
            return idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
        }

        /// <summary>
        /// Here a negative index is dropped, an index past the end grows Languages and Flags, and
        /// the specialization is ignored. I2 Localization indexes the array directly and stores the
        /// text under the given specialization.
        /// </summary>
        public void SetTranslation(int idx, string translation, string specialization = null)
        {
            if (idx < 0) return;
            if (idx >= Languages.Length)
            {
                Array.Resize(ref Languages, idx + 1);
                Array.Resize(ref Flags, idx + 1);
            }
            Languages[idx] = translation;
        }
    }

    /// <summary>The languages and terms of one source; the loaded sources are LocalizationManager.Sources.</summary>
    [Serializable]
    public class LanguageSourceData
    {
        public List<TermData> mTerms = new List<TermData>();
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<Object> Assets = new List<Object>();
        public bool CaseInsensitiveTerms;
        public MissingTranslationAction OnMissingTranslation = MissingTranslationAction.Fallback;

        /// <summary>Adds the source to the loaded ones and re-localizes everything (as a source does when it wakes).</summary>
        public void Awake()
        {
            LocalizationManager.AddSource(this);
            LocalizationManager.LocalizeAll(true);
        }

        public void OnDestroy()
        {
            LocalizationManager.RemoveSource(this);
        }

        public void AddLanguage(string LanguageName, string LanguageCode)
        {
            if (GetLanguageIndex(LanguageName, false, false) >= 0) return;
            mLanguages.Add(new LanguageData { Name = LanguageName, Code = LanguageCode });
            foreach (TermData term in mTerms)
            {
                if (term.Languages.Length < mLanguages.Count) term.SetTranslation(mLanguages.Count - 1, null);
            }
        }

        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            for (int i = 0; i < mLanguages.Count; i++)
            {
                if ((!SkipDisabled || mLanguages[i].IsEnabled()) && string.Compare(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase) == 0) return i;
            }
            if (AllowDiscartingRegion && language != null)
            {
                string baseLanguage = BaseLanguage(language);
                for (int i = 0; i < mLanguages.Count; i++)
                {
                    if ((!SkipDisabled || mLanguages[i].IsEnabled()) && string.Compare(BaseLanguage(mLanguages[i].Name), baseLanguage, StringComparison.OrdinalIgnoreCase) == 0) return i;
                }
            }
            return -1;
        }

        public int GetLanguageIndexFromCode(string Code, bool exactMatch = true, bool ignoreDisabled = false)
        {
            for (int i = 0; i < mLanguages.Count; i++)
            {
                if (ignoreDisabled && !mLanguages[i].IsEnabled()) continue;
                if (string.Compare(mLanguages[i].Code, Code, StringComparison.OrdinalIgnoreCase) == 0) return i;
            }
            if (!exactMatch && Code != null)
            {
                string baseCode = Code.Split('-')[0];
                for (int i = 0; i < mLanguages.Count; i++)
                {
                    if (ignoreDisabled && !mLanguages[i].IsEnabled()) continue;
                    if (mLanguages[i].Code != null && string.Compare(mLanguages[i].Code.Split('-')[0], baseCode, StringComparison.OrdinalIgnoreCase) == 0) return i;
                }
            }
            return -1;
        }

        public List<string> GetLanguages(bool skipDisabled = true)
        {
            return mLanguages.Where(l => !skipDisabled || l.IsEnabled()).Select(l => l.Name).ToList();
        }

        /// <summary>Adds a term (or returns the existing one), with a slot for each language.</summary>
        public TermData AddTerm(string term)
        {
            return AddTerm(term, eTermType.Text);
        }

        public TermData AddTerm(string NewTerm, eTermType termType, bool SaveSource = true)
        {
            TermData data = GetTermData(NewTerm);
            if (data != null) return data;
            data = new TermData
            {
                Term = NewTerm,
                TermType = termType,
                Languages = new string[mLanguages.Count],
                Flags = new byte[mLanguages.Count],
            };
            mTerms.Add(data);
            return data;
        }

        /// <summary>Adds a term with its translations, given in the order of the source's languages.</summary>
        public TermData AddTerm(string term, params string[] translations)
        {
            TermData data = AddTerm(term);
            for (int i = 0; i < translations.Length; i++) data.SetTranslation(i, translations[i]);
            return data;
        }

        public TermData GetTermData(string term, bool allowCategoryMistmatch = false)
        {
            if (string.IsNullOrEmpty(term)) return null;
            StringComparison comparison = CaseInsensitiveTerms ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (TermData data in mTerms)
            {
                if (string.Equals(data.Term, term, comparison)) return data;
            }
            if (allowCategoryMistmatch)
            {
                string key = GetKeyFromFullTerm(term);
                return mTerms.FirstOrDefault(d => string.Equals(GetKeyFromFullTerm(d.Term), key, comparison));
            }
            return null;
        }

        /// <summary>The term's translation in the current (or given) language; a missing translation falls back as OnMissingTranslation says.</summary>
        public bool TryGetTranslation(string term, out string Translation, string overrideLanguage = null, string overrideSpecialization = null, bool skipDisabled = false, bool allowCategoryMistmatch = false)
        {
            int index = GetLanguageIndex(overrideLanguage ?? LocalizationManager.CurrentLanguage, true, false);
            if (index >= 0 && (!skipDisabled || mLanguages[index].IsEnabled()))
            {
                TermData data = GetTermData(term, allowCategoryMistmatch);
                if (data != null)
                {
                    Translation = data.GetTranslation(index, overrideSpecialization);
                    if (Translation == "---")
                    {
                        Translation = string.Empty;
                        return true;
                    }
                    if (!string.IsNullOrEmpty(Translation)) return true;
                    Translation = null;
                }
                switch (OnMissingTranslation)
                {
                    case MissingTranslationAction.ShowWarning:
                        Translation = "<!-Missing Translation [" + term + "]-!>";
                        return true;
                    case MissingTranslationAction.Fallback:
                        if (data != null)
                        {
                            for (int i = 0; i < mLanguages.Count; i++)
                            {
                                if (i == index || (skipDisabled && !mLanguages[i].IsEnabled())) continue;
                                string fallback = data.GetTranslation(i, overrideSpecialization);
                                if (!string.IsNullOrEmpty(fallback))
                                {
                                    Translation = fallback;
                                    return true;
                                }
                            }
                        }
                        break;
                    case MissingTranslationAction.Empty:
                        Translation = string.Empty;
                        return true;
                    case MissingTranslationAction.ShowTerm:
                        Translation = term;
                        return true;
                }
            }
            Translation = null;
            return false;
        }

        public Object FindAsset(string Name)
        {
            if (string.IsNullOrEmpty(Name)) return null;
            return Assets.FirstOrDefault(a => a != null && a.name == Name);
        }

        public static string GetKeyFromFullTerm(string FullTerm, bool OnlyMainCategory = false)
        {
            if (FullTerm == null) return null;
            int index = OnlyMainCategory ? FullTerm.IndexOf('/') : FullTerm.LastIndexOf('/');
            return index < 0 ? FullTerm : FullTerm.Substring(index + 1);
        }

        private static string BaseLanguage(string language)
        {
            int paren = language.IndexOf('(');
            return (paren < 0 ? language : language.Substring(0, paren)).Trim();
        }
    }

    /// <summary>A component holding a language source; it is loaded while the component exists.</summary>
    public class LanguageSource : MonoBehaviour
    {
        public LanguageSourceData mSource = new LanguageSourceData();

        private void Awake()
        {
            mSource.Awake();
        }

        private void OnDestroy()
        {
            mSource.OnDestroy();
        }
    }
}
