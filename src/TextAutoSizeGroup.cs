/*
 * Keeps a group of TextMeshPro texts at one shared font size. A reference text is chosen and
 * auto-sized by TextMeshPro within _minSize and _maxSize, and its resulting fontSize is copied
 * onto every reference and follower entry. Sizing runs on Awake and again at the end of a frame in
 * which a reference text raised TMP's text-changed event. A single pending coroutine batches those
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TextAutoSizeGroup : MonoBehaviour
{
    /// <summary>
    /// Invalid selects no reference, so regeneration only logs a warning.
    /// </summary>
    public enum EReferenceEntryCheckMode
    {
        Invalid,
        PreferredWidth,
        CheckAll
    }

    [SerializeField]
    private EReferenceEntryCheckMode    _referenceEntryCheckMode        = EReferenceEntryCheckMode.PreferredWidth;

    [SerializeField]
    private List<TMP_Text>              _referenceAutoSizeEntries;

    [SerializeField]
    private List<TMP_Text>              _autoSizeFollowerEntries;

    [SerializeField]
    private int _minSize = 18;

    [SerializeField]
    private int _maxSize = 36;

    private Coroutine _delayedRegenerationRoutine;

    private void Awake()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(RegenerateSizesIfNecessary);
        
        RegenerateTextSizes();
    }

    private void OnDestroy()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(RegenerateSizesIfNecessary);
    }

    /// <summary>
    /// The text is added to both lists, so it competes as a reference and also receives the shared
    /// size. With immediateUpdate the resize is only scheduled for the end of the frame, not
    /// applied at once.
    /// </summary>
    public void AddText(TMP_Text text, bool immediateUpdate = true)
    {
        if (text == null)
            return;

        if(_referenceAutoSizeEntries == null)
            _referenceAutoSizeEntries = new List<TMP_Text>();

        if(_autoSizeFollowerEntries == null)
            _autoSizeFollowerEntries = new List<TMP_Text>();

        _referenceAutoSizeEntries.Add(text);
        _autoSizeFollowerEntries.Add(text);

        if(immediateUpdate)
            RegenerateSizesIfNecessary(text);
    }

    private IEnumerator DelayedRegenerateTextSizes()
    {
        yield return new WaitForEndOfFrame();

        RegenerateTextSizes();

        _delayedRegenerationRoutine = null;
    }

    private void RegenerateTextSizes()
    {
        TMP_Text referenceEntry = null;

        switch (_referenceEntryCheckMode)
        {
            case EReferenceEntryCheckMode.PreferredWidth:
            {
                referenceEntry = GetLargestWidthReferenceEntry();
                break;
            }
            case EReferenceEntryCheckMode.CheckAll:
            {
                referenceEntry = GetLargestReferenceEntry();
                break;
            }
        }

        // Reached in Invalid mode, with an empty reference list, or in PreferredWidth mode when no
        // width exceeds zero.
        if (referenceEntry == null)
        {
            Peldedex.Logs.MonoBehaviourExtension.PostWarning(this, "No appropriate auto size reference entry found on {0}!", name);
            return;
        }

        float   finalFontSize = referenceEntry.fontSize;

        foreach (var entry in _referenceAutoSizeEntries)
        {
            entry.fontSize = finalFontSize;
        }

        foreach (var entry in _autoSizeFollowerEntries)
        {
            entry.fontSize = finalFontSize;
        }
    }

    /// <summary>
    /// Picks the reference with the greatest preferredWidth and keeps the first on ties, so widths
    /// 120, 300 and 250 select the second. Only that entry is auto-sized, so the widest text alone
    /// sets the shared size.
    /// </summary>
    private TMP_Text GetLargestWidthReferenceEntry()
    {
        TMP_Text referenceEntry = null;
        float largestFound = 0f;

        foreach (var entry in _referenceAutoSizeEntries)
        {
            float currentPreferredWidth = entry.preferredWidth;

            if (currentPreferredWidth > largestFound)
            {
                largestFound = currentPreferredWidth;
                referenceEntry = entry;
            }
        }

        // Sync the text, and let it figure out what size it would prefer to be, to have a "leading" size to attach other texts to.
        if (referenceEntry != null)
        {
            referenceEntry.fontSizeMax = _maxSize;
            referenceEntry.fontSizeMin = _minSize;
            referenceEntry.enableAutoSizing = true;
            referenceEntry.ForceMeshUpdate();
            // Auto-sizing is switched off again so the computed fontSize stays as a fixed value.
            referenceEntry.enableAutoSizing = false;
        }

        return referenceEntry;
    }

    /// <summary>
    /// Auto-sizes every reference entry and returns the one that ended with the smallest font size,
    /// so sizes 30, 22 and 28 select the second. The start value _maxSize + 1 lets any size within
    /// the range win the first comparison.
    /// </summary>
    private TMP_Text GetLargestReferenceEntry()
    {
        TMP_Text referenceEntry = null;
        float smallestFound = _maxSize + 1;

        foreach (var entry in _referenceAutoSizeEntries)
        {
            entry.fontSizeMax = _maxSize;
            entry.fontSizeMin = _minSize;
            entry.enableAutoSizing = true;
            entry.ForceMeshUpdate(false, false);
            entry.enableAutoSizing = false;

            if(entry.fontSize < smallestFound)
            {
                referenceEntry = entry;
                smallestFound = entry.fontSize;
            }
        }

        return referenceEntry;
    }

    /// <summary>
    /// Receives TMP's text-changed events for all texts, and AddText also calls it directly.
    /// </summary>
    private void RegenerateSizesIfNecessary(UnityEngine.Object obj)
    {
        // If we're already running this check, don't start another coroutine!
        if (_delayedRegenerationRoutine != null)
            return;

        // We care only for TMP_Text events of the reference entries!
        TMP_Text    tmpEntry = obj as TMP_Text;

        if (!_referenceAutoSizeEntries.Contains(tmpEntry))
            return;

        _delayedRegenerationRoutine = StartCoroutine(DelayedRegenerateTextSizes());
    }
}
