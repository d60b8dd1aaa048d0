/*
 * Turns DialogueStarter's conversation start and end into OnCustomerSeated and OnCustomerUnseated
 * events, which the effect spawners subscribe to. It also does the shared particle work for them.
 * SpawnEffect instantiates an addressable effect and ties its release to the effect's death event.
 * KillParticleObject releases an effect at once. EasedKillParticleObject first switches looping
 * off so running effects can wind down.
 */
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using Peldedex.Logs;
using UnityEngine.AddressableAssets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Sends out events when a <see cref="Customer"/> is sat at Dialogue with the Player,
/// and spawns and kills the particle effects used for them.
/// </summary>
public class CustomerBasedEffects : MonoBehaviour
{
    public UnityAction<Customer> OnCustomerSeated { get; set; } = null;
    public UnityAction<Customer> OnCustomerUnseated { get; set; } = null;

    private void Awake()
    {
        DialogueStarter.OnConversationStarted += SendConversationStartEvent;
        DialogueStarter.OnConversationEnded += SendConversationEndEvent;
    }

    private void OnDestroy()
    {
        DialogueStarter.OnConversationStarted -= SendConversationStartEvent;
        DialogueStarter.OnConversationEnded -= SendConversationEndEvent;
    }

    private void SendConversationStartEvent(Customer customer, Conversation _, bool __)
    {
        OnCustomerSeated?.Invoke(customer);
    }

    private void SendConversationEndEvent(Customer customer, Conversation _, bool __)
    {
        OnCustomerUnseated?.Invoke(customer);
    }

    /// <summary>
    /// Must be run through StartCoroutine. If the reference has no valid runtime key, it ends at
    /// once and the callback never fires.
    /// </summary>
    public IEnumerator SpawnEffect(AssetReferenceGameObject effect, Transform parent, UnityAction<ParticleEvents> callback)
    {
        if (!effect.RuntimeKeyIsValid())
        {
            yield break;
        }

        AsyncOperationHandle<GameObject> instantiateOperation = effect.InstantiateAsync(parent);

        yield return instantiateOperation;

        // The callback only receives effects that carry a ParticleEvents component. Without one,
        // only a warning is posted.
        if (instantiateOperation.Result.TryGetComponent(out ParticleEvents particleEvents))
        {
            // Once the spawned system has played and stopped being alive, ParticleEvents raises
            // this event, and the instance is released with no further action from the caller.
            particleEvents.OnParticleSystemDied += KillParticleObject;

            callback?.Invoke(particleEvents);
        }
        else
        {
            this.PostWarning("Spawned particle system, but ParticleEvents component was not found!");
        }
    }

    public void KillParticleObject(ParticleEvents particleEvents)
    {
        // Releases an instance made by InstantiateAsync, which also destroys its GameObject.
        Addressables.ReleaseInstance(particleEvents.gameObject);
    }

    public void EasedKillParticleObject(ParticleEvents particleEvents)
    {
        ParticleSystem system = particleEvents.GetLinkedSystem();

        // Clears the loop flag on each child system so it stops emitting after its current cycle
        // instead of being cut off.
        foreach (ParticleSystem child in system.GetComponentsInChildren<ParticleSystem>())
        {
            if (child.main.loop)
            {
                // ParticleSystem.main returns a struct, so child.main.loop cannot be assigned
                // directly. A local copy is taken, and setting it writes through to the system.
                ParticleSystem.MainModule childMain = child.main;
                childMain.loop = false;
            }
        }

        if (system.main.loop)
        {
            ParticleSystem.MainModule systemMain = system.main;
            systemMain.loop = false;
            return;
        }

        KillParticleObject(particleEvents);
    }
}
