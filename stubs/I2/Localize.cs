// Stand-in for I2.Loc's Localize, LocalizedString and LocalizeDropdown: terms shown in the current language on the text, image or dropdown beside them.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace I2.Loc
{
    /// <summary>A serialized term; converting it to a string gives its translation in the current language.</summary>
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;
        public bool mRTL_IgnoreArabicFix;
        public int mRTL_MaxLineLength;
        public bool mRTL_ConvertNumbers;
        public static implicit operator string(LocalizedString s) { return s.ToString(); }

        public static implicit operator LocalizedString(string term) { return new LocalizedString { mTerm = term }; }

        /// <summary>The translation in the current language, or null when no loaded source has the term.</summary>
        public override string ToString()
        {
            return LocalizationManager.GetTranslation(mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers, true);
        }
    }

    /// <summary>Shows a term in the current language on the TMP_Text or Image of its GameObject.</summary>
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;
        [NonSerialized] public string FinalTerm;
        [NonSerialized] public string FinalSecondaryTerm;
        public bool AlwaysForceLocalize;

        /// <summary>The component to localize; when unset, the TMP_Text or Image on this GameObject.</summary>
        public Object mTarget;

        /// <summary>Objects (sprites) a translation can name.</summary>
        public List<Object> TranslatedObjects = new List<Object>();

        [NonSerialized] public string LastLocalizedLanguage;

        public static string MainTranslation;
        public static string SecondaryTranslation;
        public static string CallBackTerm;
        public static string CallBackSecondaryTerm;
        public static Localize CurrentLocalizeComponent;

        /// <summary>Raised after each localization pass of this component (the project's addition).</summary>
        public event Action<Localize> OnLocalizeDone;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) FinalTerm = mTerm = primary;
            OnLocalize(true);
        }

        /// <summary>Localizes the target; unless forced, only when enabled and the language changed since the last pass.</summary>
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || gameObject == null || !gameObject.activeInHierarchy)) return;
            string language = LocalizationManager.CurrentLanguage;
            if (string.IsNullOrEmpty(language)) return;
            if (!AlwaysForceLocalize && !Force && LastLocalizedLanguage == language) return;
            LastLocalizedLanguage = language;

            FinalTerm = mTerm;
            FinalSecondaryTerm = mTermSecondary;
            bool hasPrimary = !string.IsNullOrEmpty(FinalTerm);
            bool hasSecondary = !string.IsNullOrEmpty(FinalSecondaryTerm);
            if (!hasPrimary && !hasSecondary) return;

            CallBackTerm = FinalTerm;
            CallBackSecondaryTerm = FinalSecondaryTerm;
            MainTranslation = !hasPrimary || FinalTerm == "-" ? null : LocalizationManager.GetTranslation(FinalTerm, false);
            SecondaryTranslation = !hasSecondary || FinalSecondaryTerm == "-" ? null : LocalizationManager.GetTranslation(FinalSecondaryTerm, false);

            CurrentLocalizeComponent = this;
            try
            {
                DoLocalize(MainTranslation);
            }
            finally
            {
                CurrentLocalizeComponent = null;
            }
            OnLocalizeDone?.Invoke(this);
        }

        private void DoLocalize(string mainTranslation)
        {
            if (mainTranslation == null) return;
            var text = mTarget as TMPro.TMP_Text ?? (mTarget == null ? GetComponent<TMPro.TMP_Text>() : null);
            if (text != null)
            {
                if (text.text != mainTranslation) text.text = mainTranslation;
                return;
            }
            var image = mTarget as UnityEngine.UI.Image ?? (mTarget == null ? GetComponent<UnityEngine.UI.Image>() : null);
            if (image != null)
            {
                Sprite sprite = FindTranslatedObject<Sprite>(mainTranslation);
                if (sprite != null && image.sprite != sprite) image.sprite = sprite;
            }
        }

        /// <summary>The object a translation names: from TranslatedObjects, then the loaded sources' assets.</summary>
        public T FindTranslatedObject<T>(string value) where T : Object
        {
            if (string.IsNullOrEmpty(value)) return null;
            string shortName = value.Substring(value.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            foreach (Object obj in TranslatedObjects)
            {
                if (obj is T typed && obj != null && (obj.name == value || obj.name == shortName)) return typed;
            }
            return (LocalizationManager.FindAsset(value) ?? LocalizationManager.FindAsset(shortName)) as T;
        }
    }

    /// <summary>Fills the TMP_Dropdown beside it with the translations of its terms.</summary>
    public class LocalizeDropdown : MonoBehaviour
    {
        public List<string> _Terms = new List<string>();

        private void Start()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        private void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        public void OnLocalize()
        {
            if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return;
            if (string.IsNullOrEmpty(LocalizationManager.CurrentLanguage) || _Terms.Count == 0) return;
            UpdateLocalization();
        }

        public void UpdateLocalization()
        {
            UpdateLocalizationTMPro();
        }

        public void UpdateLocalizationTMPro()
        {
            var dropdown = GetComponent<TMPro.TMP_Dropdown>();
            if (dropdown == null) return;
            dropdown.options.Clear();
            foreach (string term in _Terms)
            {
                string translation = LocalizationManager.GetTranslation(term);
                dropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(translation ?? string.Empty));
            }
            dropdown.RefreshShownValue();
        }
    }
}
