/*
 * Brings one sprite from the drink-mixing minigame to the front while its tutorial section is
 * active. On entry it finds a StringAccessibleObjectBridge among the generator's children and
 * looks up the configured identifier. It caches that object's SpriteRenderer and original sorting
 * order, then asks the section to send the sprite to front; leaving restores the order. If the
 * bridge is not there yet, a coroutine waits for the generator to gain a child and retries.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;

public class HighlightDrinkMixingElement : MonoBehaviour
{
    [SerializeField] private MiniGameGenerator _miniGameGenerator;
    [SerializeField] private string _elementToHighlight;
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    /// <summary>
    /// Set after the first successful lookup so later entries skip the search; a failed
    /// TryGetComponent leaves it null, so the next entry searches again.
    /// </summary>
    private SpriteRenderer _storedSpriteRenderer;
    /// <summary>
    /// Sorting order captured on the first lookup only, written back by RemoveHighlight.
    /// </summary>
    private int _bufferedSortingOrder;
    private Coroutine _waitRoutine;


    private void Awake()
    {
        _linkedSection.OnSectionEntered += SetHighlighted;
        _linkedSection.OnSectionLeft += RemoveHighlight;
    }

    private void SetHighlighted()
    {
        if (_storedSpriteRenderer != null)
        {
            _linkedSection.SendSpriteToFront(_storedSpriteRenderer);
            return;
        }
        
        StringAccessibleObjectBridge stringBridge = _miniGameGenerator.GetComponentInChildren<StringAccessibleObjectBridge>();
        if (stringBridge == null)
        {
            _waitRoutine = StartCoroutine(WaitForStringBridge());
            return;
        }
        
        GameObject obj = stringBridge.GetObjectByIdentifier(_elementToHighlight);
        if (obj == null || !obj.TryGetComponent(out _storedSpriteRenderer))
        {
            this.PostWarning("No sprite renderer found on object for {0}!", gameObject.name);
            return;
        }

        _bufferedSortingOrder = _storedSpriteRenderer.sortingOrder;
        _linkedSection.SendSpriteToFront(_storedSpriteRenderer);
    }

    private IEnumerator WaitForStringBridge()
    {
        // Example: with 3 children it waits until there are 4, then retries; if the new child
        // holds no bridge, the retry starts another wait.
        int currentChildCount = _miniGameGenerator.transform.childCount;
        yield return new WaitUntil(() => _miniGameGenerator.transform.childCount > currentChildCount);
        
        _waitRoutine = null;
        SetHighlighted();
    }

    private void RemoveHighlight()
    {
        // Leaving before the bridge appears cancels the pending retry, so nothing gets highlighted
        // after the section ends.
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
            _waitRoutine = null;
        }
        
        if (_storedSpriteRenderer == null)
        {
            return;
        }
        
        _storedSpriteRenderer.sortingOrder = _bufferedSortingOrder;
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= SetHighlighted;
        _linkedSection.OnSectionLeft -= RemoveHighlight;
    }
}
