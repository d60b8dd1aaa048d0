/*
 * Loads handout sprites through Addressables whenever the DialogueStarter adds a dialogue
 * database, keyed by each location's name, and releases them all when a database is removed.
 * ShowHandout waits until the named sprite has loaded, then shows it with an optional fade-in.
 * HideHandout fades out and then deactivates the handout object. Fades run as coroutines that step
 * the image colour once per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Peldedex.Logs;

public class HandoutLoader : MonoBehaviour
{
    [SerializeField] private DialogueStarter _dialogueStarter;
    [SerializeField] private GameObject _handoutObject;
    [SerializeField] private Image _handoutImage;

    [SerializeField] private float _fadeInDuration = 2f;
    [SerializeField] private float _fadeOutDuration = 2f;

    private Color _colourWhiteAlpha = Color.white;
    private Color _colourWhiteAlphaless = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// A location's field with this name holds the Addressables key of its handout sprite.
    /// </summary>
    const string HANDOUT_REFERENCE_ITEM_FIELD_NAME = "HandoutReference";

    /// <summary>
    /// Holds every sprite loaded so far; each one is released and the map cleared when a database
    /// is removed.
    /// </summary>
    Dictionary<string, Sprite> _loadedHandouts = new Dictionary<string, Sprite>();

    private void Start()
    {
        _dialogueStarter.OnDialogueDatabaseAdded += DialogueStarted;
        _dialogueStarter.OnDialogueDatabaseRemoved += DialogueEnded;
    }

    private void OnDestroy()
    {
        _dialogueStarter.OnDialogueDatabaseAdded -= DialogueStarted;
        _dialogueStarter.OnDialogueDatabaseRemoved -= DialogueEnded;
    }

    private void DialogueStarted(DialogueDatabase loadedDatabase)
    {
        StartCoroutine(LoadHandouts(loadedDatabase));
    }

    private void DialogueEnded(DialogueDatabase loadedDatabase)
    {
        ReleaseDialogueHandouts();
    }

    private IEnumerator LoadHandouts(DialogueDatabase database)
    {
        foreach(Location location in database.locations)
        {
            Field handoutField = location.AssignedField(HANDOUT_REFERENCE_ITEM_FIELD_NAME);

            // Locations without the field, and names already loaded, are both skipped with the
            // same warning.
            if (handoutField == null || _loadedHandouts.ContainsKey(location.Name))
            {
                this.PostWarning("Failed to find a handout field on location {0}", location.Name);
                continue;
            }

            // Sprites load one at a time; the next load starts only after the previous one
            // finishes.
            AsyncOperationHandle<Sprite> handoutLoadOp = Addressables.LoadAssetAsync<Sprite>(handoutField.value);
            yield return handoutLoadOp;

            _loadedHandouts.Add(location.Name, handoutLoadOp.Result);
        }
    }

    private void ReleaseDialogueHandouts()
    {
        foreach(KeyValuePair<string, Sprite> item in _loadedHandouts)
        {
            Addressables.Release(item.Value);
        }
        _loadedHandouts.Clear();
    }

    public void ShowHandout(string handoutName, bool doFade = true)
    {
        StartCoroutine(InternalShowHandout(handoutName, doFade));
    }

    IEnumerator InternalShowHandout(string handoutName, bool doFade)
    {
        // Waits every frame until the sprite is present, with no limit, so a name that is never
        // loaded keeps this coroutine running.
        yield return new WaitUntil(() => _loadedHandouts.ContainsKey(handoutName));

        _handoutImage.sprite = _loadedHandouts[handoutName];
        _handoutObject.SetActive(true);

        if (doFade)
        {
            // Starts fully transparent so the fade begins from nothing.
            _handoutImage.color = _colourWhiteAlphaless;
            yield return Fade(_fadeInDuration, _colourWhiteAlphaless, _colourWhiteAlpha);
        }
        else
        {
            _handoutImage.color = _colourWhiteAlpha;
        }
    }

	public void HideHandout()
    {
        StartCoroutine(InternalHideHandout());
    }

    IEnumerator InternalHideHandout()
    {
        yield return Fade(_fadeOutDuration, _colourWhiteAlpha, _colourWhiteAlphaless);
        _handoutObject.SetActive(false);
    }

    /// <summary>
    /// Lerps the image colour by elapsed time over duration. Color.Lerp clamps its fraction, so the
    /// last frame lands exactly on endingColour; with a zero duration the loop never runs and the
    /// colour is not touched.
    /// </summary>
    IEnumerator Fade(float duration, Color startingColour, Color endingColour)
    {
        float elapsedTime = 0f;

        while(elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            _handoutImage.color = Color.Lerp(startingColour, endingColour, elapsedTime / duration);
            yield return null;
        }
    }

    public void SetHandoutScale(float scale)
    {
        // The two-argument Vector3 constructor sets z to 0.
        _handoutImage.gameObject.transform.localScale = new Vector3(scale, scale);
    }
}
