/*
 * Plays a particle effect from the drink-mixing minigame while its tutorial section is active. On
 * entry it finds a StringAccessibleObjectBridge among the generator's children, looks up the
 * configured identifier and plays that object's ParticleSystem, caching it for later entries.
 * Leaving stops the effect. If the bridge is not present yet, a coroutine waits for the generator
 * to gain a child and tries again.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;

public class PlayEffectOnDrinkMixing : MonoBehaviour
{
    [SerializeField] private MiniGameGenerator _miniGameGenerator;
    [SerializeField] private string _effectToPlay;
    [HideInInspector, SerializeField] private TutorialSection _linkedSection;
    
    /// <summary>
    /// Stays null after a failed lookup because TryGetComponent clears it, so the next entry
    /// searches again.
    /// </summary>
    private ParticleSystem _storedParticleSystem;
    private Coroutine _waitRoutine;

    private void Awake()
    {
        _linkedSection.OnSectionEntered += PlayEffect;
        _linkedSection.OnSectionLeft += StopEffect;
    }

    private void PlayEffect()
    {
        if (_storedParticleSystem != null)
        {
            _storedParticleSystem.Play();
            return;
        }

        StringAccessibleObjectBridge stringBridge = _miniGameGenerator.GetComponentInChildren<StringAccessibleObjectBridge>();
        if (stringBridge == null)
        {
            _waitRoutine = StartCoroutine(WaitForStringBridge());
            return;
        }

        GameObject obj = stringBridge.GetObjectByIdentifier(_effectToPlay);
        if (obj == null || !obj.TryGetComponent(out _storedParticleSystem))
        {
            this.PostWarning("No particle system found on object for {0}!", gameObject.name);
            return;
        }
        
        _storedParticleSystem.Play();
    }
    
    private IEnumerator WaitForStringBridge()
    {
        // Example: with 2 children the retry runs once a third child appears.
        int currentChildCount = _miniGameGenerator.transform.childCount;
        yield return new WaitUntil(() => _miniGameGenerator.transform.childCount > currentChildCount);
        
        _waitRoutine = null;
        PlayEffect();
    }
    
    private void StopEffect()
    {
        // Cancels a pending retry, so the effect cannot start after the section has been left.
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
            _waitRoutine = null;
        }
        
        if (_storedParticleSystem == null)
        {
            return;
        }
        
        _storedParticleSystem.Stop();
    }

    private void OnDestroy()
    {
        _linkedSection.OnSectionEntered -= PlayEffect;
        _linkedSection.OnSectionLeft -= StopEffect;
    }
}
