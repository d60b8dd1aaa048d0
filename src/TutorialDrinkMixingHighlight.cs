/*
 * Makes a named part of one recipe entry pulse and draw above the tutorial blackout while its
 * section is active, and undoes that when the section is left. The entry lives in a RecipeMenu
 * that may not exist yet. The first call therefore starts a coroutine that waits for the menu to
 * be the main window stack's top window, then for the entry whose localize term matches
 * _recipeToTarget. It caches that entry and repeats the call. Later calls use the cached entry
 * directly.
 */
using I2.Loc;
using Peldedex.Logs;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(TutorialSection))]
public class TutorialDrinkMixingHighlight : MonoBehaviour
{
    [SerializeField] private LocalizedString _recipeToTarget = string.Empty;
    [SerializeField] private string _bridgedObjectName = string.Empty;

    [HideInInspector][SerializeField] private TutorialSection _linkedSection = null;
    /// <summary>
    /// Cached by WaitForRecipeToSpawn; null until that coroutine finds the entry.
    /// </summary>
    private RecipePageEntry _recipePageEntry = null;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += ActivateHighlight;
        _linkedSection.OnSectionLeft += DisableHighlight;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= ActivateHighlight;
        _linkedSection.OnSectionLeft -= DisableHighlight;
    }

    private void ActivateHighlight()
    {
        SetHighlightActive(true);
    }

    private void SetHighlightActive(bool active)
    {
        if (_recipePageEntry == null)
        {
            StartCoroutine(WaitForRecipeToSpawn(active));
            return;
        }

        GameObject bridgedObject = _recipePageEntry.GetComponent<StringAccessibleObjectBridge>().GetObjectByIdentifier(_bridgedObjectName);
        if (bridgedObject == null || !bridgedObject.TryGetComponent(out UIPulseColour pulseHandler))
        {
            this.PostWarning("No appropriate object with name {0} found in StringAccessibleObjectBridge!", _bridgedObjectName);
            return;
        }

        Canvas components;
        if (active)
        {
            pulseHandler.StartPulsing();

            if (!bridgedObject.TryGetComponent(out components))
            {
                // SendCanvasToFront works on a Canvas, so one is added to the object when it has
                // none.
                components = bridgedObject.AddComponent<Canvas>();
            }
            _linkedSection.SendCanvasToFront(components);
        }
        else
        {
            pulseHandler.StopPulsing();

            if (bridgedObject.TryGetComponent(out components))
            {
                // Removing the Canvas returns the object to its parent canvas's draw order.
                Destroy(components);
            }
        }
    }

    private IEnumerator WaitForRecipeToSpawn(bool activeAfterDone)
    {
        UIWindowStack mainWindowStack = UICanvas.GetCanvasWindowStack(ECanvasType.Main);
        RecipeMenu recipeMenu = null;

        yield return new WaitUntil(() => { return mainWindowStack.TopWindow != null && mainWindowStack.TopWindow.TryGetComponent(out recipeMenu); });
        // The assignment inside the condition stores the entry as soon as the lookup succeeds.
        yield return new WaitUntil(() => { return (_recipePageEntry = recipeMenu.GetEntryByLocalizeTerm(_recipeToTarget.mTerm)) != null; });
        SetHighlightActive(activeAfterDone);
    }

    private void DisableHighlight()
    {
        SetHighlightActive(false);
    }
}
