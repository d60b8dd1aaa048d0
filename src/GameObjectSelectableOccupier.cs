using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Moves an object into a selectable slot, flies it there over several frames and parents it on
/// arrival. The slot is marked occupied from the moment of connecting.
/// </summary>
public class GameObjectSelectableOccupier : MonoBehaviour
{
    [SerializeField] public GameObjectSelector GameObjectSelector;
    [SerializeField] private GameObjectSelectable _originalSelectable = null;
    [SerializeField] private bool _alwaysReturn = false;
    [SerializeField] private bool _disconnectOnInteract = false;
    [SerializeField] private float _flyBackSpeed = 10f;

    public UnityEvent<GameObjectSelectable, GameObjectSelectable> OnSelectableParentChanged;
    public UnityEvent OnDisconnect;
    public UnityEvent OnConnectAsyncCompleted;

    private List<IEnumerator> _returnBlockers = new List<IEnumerator>();
    /// <summary>
    /// The currently attached SelectableGameObjectSelectable, can be the original
    /// </summary>
    private GameObjectSelectable _currentSelectableAttachment;
    private bool _occupying;

    # region Properties & Initialisation

    //properties
    public GameObjectSelectable CurrentSelectableAttachment { get { return _currentSelectableAttachment; } }
    
    void Start()
    {
        if (_originalSelectable != null)
        {
            _originalSelectable.Occupy(true);
            _occupying = true;

            if (_disconnectOnInteract)
            {
                _originalSelectable.OnInteract.AddListener(Disconnect);
            }
            _currentSelectableAttachment = _originalSelectable;
            // The old parent is null on the first attachment, so listeners can tell start-up apart
            // from a move.
            OnSelectableParentChanged?.Invoke(null, _currentSelectableAttachment);
        }
    }
    #endregion

    #region SelectableTriggered

    /// <summary>
    /// Disconnect from the GameObjectSelectable we are currently attached to.
    /// </summary>
    /// <param name="fromDestroy">Are we destroyed by Unity? Then we have to assume any references are missing</param>
    private void Disconnect(bool fromDestroy)
    {
        if (_currentSelectableAttachment == null)
        {
            this.PostWarning("Trying to disconnect from non existant selectable");
            return;
        }
        // The slot is freed before the events fire, so listeners already see it as unoccupied.
        _currentSelectableAttachment.Occupy(false);
        _occupying = false;
        // When Unity is destroying this object, re-parenting is skipped because the hierarchy may
        // already be torn down.
        if (!fromDestroy)
        {
            transform.SetParent(null);
        }
        if (_disconnectOnInteract)
        {
            _currentSelectableAttachment.OnInteract.RemoveListener(Disconnect);
        }
        
        OnDisconnect?.Invoke();
        OnSelectableParentChanged?.Invoke(_currentSelectableAttachment ,null);
    }

    // unity event compat
    private void Disconnect()
    {
        Disconnect(false);
    }

    public void ConnectToOriginal(GameObject discard)
    {
        //return to your original selection, but if there's no original selection for this occupier, DESTROY YOURSELF
        if (_originalSelectable)
        {
            Connect(_originalSelectable);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ConnectToActiveSelection(GameObject discard)
    {
        // if the current game object selector has a current selection, connect to whatever that is,
        // otherwise, just connect to my current one, whatever you're parented to
        if (GameObjectSelector.ActiveSelection != null) {
            Connect(GameObjectSelector.ActiveSelection);
        } else {
            Connect(_currentSelectableAttachment);
        }
    }

    /// <summary>
    /// Connect this occupier to a new GameObjectSelectable
    /// </summary>
    /// <param name="newCurrent"></param>
    public void Connect(GameObjectSelectable newCurrent)
    {
        // With _alwaysReturn, any other target is redirected to the original. With no original
        // set, the object destroys itself instead.
        if (_alwaysReturn && newCurrent != _originalSelectable)
        {
            ConnectToOriginal(null);
            return;
        }
        if (newCurrent == null)
        {
            this.PostWarning("No new attachment for this occupier, unable to connect");
            return;
        }
        // This fires before the field changes, so listeners receive the previous attachment as the
        // first argument.
        OnSelectableParentChanged?.Invoke(_currentSelectableAttachment, newCurrent);
        // A connect without a disconnect first frees the slot this occupier still holds.
        if (_occupying && _currentSelectableAttachment != null && _currentSelectableAttachment != newCurrent)
        {
            _currentSelectableAttachment.Occupy(false);
            _currentSelectableAttachment.OnInteract.RemoveListener(Disconnect);
        }
        _currentSelectableAttachment = newCurrent;
        _currentSelectableAttachment.Occupy(true);
        _occupying = true;
        GameObjectSelector.SetSelected(_currentSelectableAttachment);

        // Attachment, occupancy and selection change at once. The flight and parenting follow in
        // later frames.
        StartCoroutine(AsyncConnect());
    }

    private IEnumerator AsyncConnect()
    {
        // Each blocker runs to completion in the order added before the flight starts. Clearing
        // afterwards makes blockers apply to one connect only.
        foreach (var blocker in _returnBlockers)
        {
            yield return blocker;
        }

        _returnBlockers.Clear();

        float time = 0;
        var startPos = transform.position;
        // time grows by deltaTime * _flyBackSpeed, so at the default 10 the flight takes about 0.1
        // s. The last step may overshoot 1, which Lerp clamps and the localPosition snap then
        // settles.
        while (time < 1)
        {
            time += Time.deltaTime * _flyBackSpeed;
            transform.position = Vector2.Lerp(startPos, _currentSelectableAttachment.transform.position, time);
            yield return null;
        }

        transform.SetParent(_currentSelectableAttachment.transform);
        transform.localPosition = Vector3.zero;

        if (_disconnectOnInteract)
        {
            // The interact listener is added only after arrival, so interacting mid-flight does
            // not disconnect.
            _currentSelectableAttachment.OnInteract.AddListener(Disconnect);
        }

        OnConnectAsyncCompleted?.Invoke();
    }

    public void AddReturnBlock(IEnumerator block)
    {
        _returnBlockers.Add(block);
    }
    public void RemoveReturnBlock(IEnumerator block)
    {
        _returnBlockers.Remove(block);
    }
    public void SetOriginalSelectable(GameObjectSelectable original)
    {
        _originalSelectable = original;
    }
    #endregion
}
