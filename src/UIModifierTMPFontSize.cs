/*
 * On a matching platform, changes the font size of a set of TextMeshPro texts. Texts with
 * auto-sizing enabled get their min and max range changed, and the others get their fixed size
 * changed. Afterwards, a layout group on the first text's parent is switched off for one frame and
 * back on, so it arranges its children again with the new sizes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIModifierTMPFontSize : PlatformSpecificBehaviour
{
    [Header("Target")]
    [SerializeField]
    private TMP_Text[]      _texts;

    [Header("Direct Size")]
    [SerializeField]
    private EModificationMode       _directModifierMode = EModificationMode.Replace;

    [SerializeField]
    private float           _directFontSize;

    [Header("Auto Size")]
    [SerializeField]
    private EModificationMode       _autoSizingModifierMode = EModificationMode.Replace;

    [SerializeField]
    private Vector2         _minMaxAutoFontSize = Vector2.zero;

    public override void Execute()
    {
        // A null first element also triggers this, and the whole array is then replaced by one
        // holding this object's own TMP_Text, which the loop skips if absent.
        if(_texts == null || _texts.Length == 0 || _texts[0] == null)
        {
            
            _texts = new TMP_Text[1];
            _texts[0] = GetComponent<TMP_Text>();
        }

        foreach (TMP_Text text in _texts)
        {
            if (text == null)
                continue;

            if (text.enableAutoSizing)
            {
                ApplyAutoSizeChanges(text);
            }
            else
            {
                ApplyDirectSizeChanges(text);
            }
        }

        // Only the first text's parent is checked for a layout group.
        if (_texts[0] != null && _texts[0].transform.parent != null)
        {
            HorizontalOrVerticalLayoutGroup layoutGroup = _texts[0].transform.parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
            
            if(layoutGroup != null)
            {
                CoroutineAssistant.AssistCoroutine(DelayLayout(layoutGroup));
            }
        }
    }

    private IEnumerator DelayLayout(HorizontalOrVerticalLayoutGroup layout)
    {
        layout.enabled = false;
        yield return null;
        layout.enabled = true;
    }

    /// <summary>
    /// x is the minimum and y the maximum, so Add with (-2, 4) turns a range of 18 to 36 into 16 to
    /// 40.
    /// </summary>
    private void ApplyAutoSizeChanges(TMP_Text text)
    {
        switch (_autoSizingModifierMode)
        {
            case EModificationMode.Replace:
            {
                text.fontSizeMin    = _minMaxAutoFontSize.x;
                text.fontSizeMax    = _minMaxAutoFontSize.y;
                break;
            }
            case EModificationMode.Add:
            {
                text.fontSizeMin    += _minMaxAutoFontSize.x;
                text.fontSizeMax    += _minMaxAutoFontSize.y;
                break;
            }
        }
    }

    private void ApplyDirectSizeChanges(TMP_Text text)
    {
        switch (_directModifierMode)
        {
            case EModificationMode.Replace:
            {
                text.fontSize = _directFontSize;
                break;
            }
            case EModificationMode.Add:
            {
                text.fontSize += _directFontSize;
                break;
            }
        }
    }
}
