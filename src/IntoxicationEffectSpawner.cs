/*
 * While a customer is seated, this shows a looping particle effect matching their alcohol level,
 * plus an optional one-shot effect. Seating subscribes to the customer's alcohol changes and
 * applies their current level. Every change removes the old effect before spawning a new one, and
 * unseating unsubscribes and removes the effect. Spawns finish asynchronously, so each customer's
 * latest pending spawn is tracked, and effects from superseded spawns are eased out when they
 * arrive.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Effect spawner that spawns effects when a <see cref="Customer"/>'s alcohol level changes.
/// </summary>
public class IntoxicationEffectSpawner : MonoBehaviour
{
    [SerializeField] private CustomerBasedEffects _customerBasedEffects = null;

    [SerializeField] private bool _alwaysPlayOneshotEffect = true;
    [SerializeField] private AssetReferenceGameObject _nonLoopingDrankSomethingEffect = null;
    [SerializeField] private AssetReferenceGameObject _tipsyEffect = null;
    [SerializeField] private AssetReferenceGameObject _drunkEffect = null;
    [SerializeField] private AssetReferenceGameObject _wastedEffect = null;

    [SerializeField] private Transform _loopingEffectSpawnSlot = null;
    [SerializeField] private Transform _nonLoopingEffectSpawnSlot = null;

    /// <summary>
    /// Looping effects that have finished spawning and are showing, one per customer.
    /// </summary>
    private Dictionary<Customer, ParticleEvents> _activeParticles = new Dictionary<Customer, ParticleEvents>();
    /// <summary>
    /// The completion callback of each customer's most recent spawn still in flight. Removing an
    /// entry makes that spawn discard its effect when it arrives.
    /// </summary>
    private Dictionary<Customer, UnityAction<ParticleEvents>> _pendingSpawns = new Dictionary<Customer, UnityAction<ParticleEvents>>();

    private void Awake()
    {
        _customerBasedEffects.OnCustomerSeated += BindDelegatesForSeatedCustomer;
        _customerBasedEffects.OnCustomerUnseated += UnbindDelegatesFromSeatedCustomer;
    }

    private void OnDestroy()
    {
        _customerBasedEffects.OnCustomerSeated -= BindDelegatesForSeatedCustomer;
        _customerBasedEffects.OnCustomerUnseated -= UnbindDelegatesFromSeatedCustomer;
    }

    private void BindDelegatesForSeatedCustomer(Customer customer)
    {
        customer.OnCurrentAlcoholChanged += AlcoholChanged;

        // A customer who already has alcohol gets an effect as soon as they are seated, without
        // waiting for a change event.
        if (customer.CurrentAlcoholLevel > 0)
        {
            AlcoholChanged(customer, customer.CurrentAlcoholLevel);
        }
    }

    private void UnbindDelegatesFromSeatedCustomer(Customer customer)
    {
        customer.OnCurrentAlcoholChanged -= AlcoholChanged;

        DespawnCurrentlyActiveEffectForCustomer(customer);
    }

    private void DespawnCurrentlyActiveEffectForCustomer(Customer customer)
    {
        _pendingSpawns.Remove(customer);
        if (_activeParticles.ContainsKey(customer))
        {
            // Looping is switched off so the effect winds down, and the entry is dropped at once
            // so a new effect can take its place.
            _customerBasedEffects.EasedKillParticleObject(_activeParticles[customer]);
            _activeParticles.Remove(customer);
        }
    }

    private void AlcoholChanged(Customer customer, int newVal)
    {
        DespawnCurrentlyActiveEffectForCustomer(customer);

        // The entry is added in a callback once spawning finishes. A spawn that is no longer the
        // latest one for this customer has its effect removed instead.
        UnityAction<ParticleEvents> GetParticlesCallback = null;
        // The closure captures its own variable, so ReferenceEquals can tell whether it is still
        // the latest spawn. If the level changes twice quickly, callback B replaces A. When A's
        // effect arrives it finds B stored and eases itself out. When B's arrives it is stored as
        // active.
        GetParticlesCallback = delegate (ParticleEvents particles) {
            UnityAction<ParticleEvents> latest;
            if (!_pendingSpawns.TryGetValue(customer, out latest) || !ReferenceEquals(latest, GetParticlesCallback))
            {
                _customerBasedEffects.EasedKillParticleObject(particles);
                return;
            }
            _pendingSpawns.Remove(customer);
            _activeParticles[customer] = particles;
        };

        AssetReferenceGameObject particleToSpawn = null;

        // Thresholds are checked from highest to lowest. With sober 2, tipsy 5 and drunk 8, a
        // level of 6 picks _drunkEffect and a level of 1 gets no looping effect.
        if (newVal >= customer.AlcoholDrunkThreshold)
        {
            particleToSpawn = _wastedEffect;
        }
        else if (newVal >= customer.AlcoholTipsyThreshold)
        {
            particleToSpawn = _drunkEffect;
        }
        else if (newVal >= customer.AlcoholSoberThreshold)
        {
            particleToSpawn = _tipsyEffect;
        }
        else
        {
            // Below the sober threshold only the one-shot plays, even when
            // _alwaysPlayOneshotEffect is off.
            SpawnOneshotEffect();
            
            return;
        }

        // Registered before the spawn starts, so the callback finds itself as the latest when it
        // runs.
        _pendingSpawns[customer] = GetParticlesCallback;
        StartCoroutine(_customerBasedEffects.SpawnEffect(particleToSpawn, _loopingEffectSpawnSlot, GetParticlesCallback));

        if (_alwaysPlayOneshotEffect)
        {
            SpawnOneshotEffect();
        }
    }

    private void SpawnOneshotEffect()
    {
        if (_nonLoopingDrankSomethingEffect != null && _nonLoopingDrankSomethingEffect.RuntimeKeyIsValid())
        {
            // No callback is passed, so one-shot effects are never tracked. They are released only
            // through the death event that SpawnEffect attaches.
            StartCoroutine(_customerBasedEffects.SpawnEffect(_nonLoopingDrankSomethingEffect, _nonLoopingEffectSpawnSlot, null));
        }
    }
}
