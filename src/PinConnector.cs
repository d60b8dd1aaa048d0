/*
 * Draws a line between clue pins with a LineRenderer, whose last vertex follows the mouse or
 * virtual cursor, and checks the joined clues against a combination asset loaded through
 * Addressables. Pins join through ConnectPins or when a drag is released over a hovered pin. Two
 * or more pins trigger validation, which colours the line partial, wrong or correct, records the
 * attempt in the saver and, on success, unlocks the resulting clue. A wrong or correct result sets
 * _pauseLink, which freezes the line and ignores new pins until DisconnectPins resets everything.
 * Selectable input is blocked from the first pin until clue colours are reset.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;

[RequireComponent(typeof(LineRenderer))]
public class PinConnector : MonoBehaviour
{
    [SerializeField] private InputActionReference _releaseDrag;
    [SerializeField] private DatabaseClueLoader _clueLoader;
    [SerializeField] private AssetReferenceT<ClueCombinationContainer> _clueCombinationAssetReference;
    [SerializeField] private LoadSequencer _failSequence;
    [SerializeField] private LoadSequencer _successSequence;
    [SerializeField] private GameObject _clueBoard;
    [SerializeField] private UnlockedClues _unlockedClues;
    [SerializeField] private UnlockedClueSaver _unlockedClueSaver;
    [SerializeField] private Camera _camera;
    [Header("Materials")] [SerializeField] private Material _correct;
    [SerializeField] private Material _partial;
    [SerializeField] private Material _wrong;
    [SerializeField] private Color _correctColour = Color.green;
    [SerializeField] private Color _failedColour = Color.red;

    [Header("Input")] [SerializeField] private VirtualMouseControl _virtualMouse;
    [SerializeField] private InputActionReference _mouseReleaseInputAction;
    [SerializeField] private bool _useCancel;
    [SerializeField] private SelectableInputOverrider _selectableInputOverrider;
    
    [Header("Failed connection")] [SerializeField] private float _duration = 0.2f;
    [SerializeField] private float _amountOfShakes = 5;
    [SerializeField] private float _degreeOfRotation = 5;

    [Header("Events")] [SerializeField] private UnityEngine.Events.UnityEvent OnStartedConnection;
    [SerializeField] private UnityEngine.Events.UnityEvent OnFurtherConnection;
    [SerializeField] private UnityEngine.Events.UnityEvent OnStoppedConnection;

    private LineRenderer _pinLineRenderer;
    /// <summary>
    /// Pins joined so far, in order. Their clue Ids form the combination that is validated.
    /// </summary>
    private List<Pin> _activePinConnection = new List<Pin>();
    /// <summary>
    /// Pin under the pointer during a drag, added by CheckConnection on release.
    /// </summary>
    private Pin _potentialPin;
    private bool _pauseLink;
    public event UnityEngine.Events.UnityAction OnPinsConnected;

    /// <summary>
    /// Last cursor position in world space, written by Update and read by MovementSpeed.
    /// </summary>
    private Vector2 _lastPosition = Vector2.one;
    
    private ClueCombinationContainer _clueCombinationContainer;

    /// <summary>
    /// One vertex follows the cursor before any pin is joined, so a line counts as connecting only
    /// from its second vertex.
    /// </summary>
    public bool Connecting => _pinLineRenderer.positionCount > 1;

    /// <summary>
    /// Squared world distance per second since the last Update. Moving 0.5 units in a 0.02 second
    /// frame gives 0.25 / 0.02 = 12.5. Devices other than mouse or gamepad give 0.
    /// </summary>
    public float MovementSpeed
    {
        get
        {
            Vector2 lineMovement = Vector2.zero;
            if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
            {
                lineMovement = (Vector2)_camera.ScreenToWorldPoint(Mouse.current.position.value) - _lastPosition;
            }
            else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
            {
                lineMovement = (Vector2)_camera.ScreenToWorldPoint(_virtualMouse.Position) - _lastPosition;
            }

            return lineMovement.sqrMagnitude / Time.deltaTime;
        }
    }

    private void Start()
    {
        _pinLineRenderer = GetComponent<LineRenderer>();

        // The release handler hooks either canceled or performed on the same action, and OnDestroy
        // removes it from the same event by the same setting.
        if (_useCancel)
        {
            _mouseReleaseInputAction.action.canceled += StopPinConnectionByInput;
        }
        else
        {
            _mouseReleaseInputAction.action.performed += StopPinConnectionByInput;
        }

        _mouseReleaseInputAction.action.Enable();

        _releaseDrag.action.performed += CheckConnection;
        _releaseDrag.action.Enable();

        StartCoroutine(LoadClueCombination());
    }

    /// <summary>
    /// ValidateConnection waits for this result, so connections made before the load finishes are
    /// checked once it is done.
    /// </summary>
    private IEnumerator LoadClueCombination()
    {
        var popupLoadOp = Addressables.LoadAssetAsync<ClueCombinationContainer>(_clueCombinationAssetReference.RuntimeKey);
        yield return popupLoadOp;
        _clueCombinationContainer = popupLoadOp.Result;
    }
    private void OnDestroy()
    {
        if (_useCancel)
        {
            _mouseReleaseInputAction.action.canceled -= StopPinConnectionByInput;
        }
        else
        {
            _mouseReleaseInputAction.action.performed -= StopPinConnectionByInput;
        }

        // The asset is released only if it finished loading.
        if (_clueCombinationContainer != null)
        {
            Addressables.Release(_clueCombinationContainer);
        }

        _releaseDrag.action.performed -= CheckConnection;
    }

    /// <summary>
    /// Moves the trailing vertex onto a pin. Before the first pin it does nothing unless forced. On
    /// a non-mouse device, when the line has one vertex per pin, a vertex is added first so the pin
    /// gets its own point. With a mouse, the cursor vertex added by Update is reused.
    /// </summary>
    public void SoftConnectPin(Pin pin, bool force = false)
    {
        if (_pauseLink)
        {
            return;
        }

        if (_activePinConnection.Count == 0 && !force)
        {
            return;
        }

        if ((InputDeviceManager.ActiveDeviceType != EDeviceType.Mouse) &&
            (_pinLineRenderer.positionCount == _activePinConnection.Count))
        {
            _pinLineRenderer.positionCount++;
        }

        _pinLineRenderer.SetPosition(_pinLineRenderer.positionCount - 1, (Vector2)pin.transform.position);
    }

    public void ConnectPins(Pin pin)
    {
        if (_pauseLink)
        {
            return;
        }

        // A pin that is already joined is ignored, so one clue cannot appear twice in a
        // combination.
        if (_activePinConnection.Contains(pin))
        {
            return;
        }

        _selectableInputOverrider.CanUseSelectableInput = false;

        // Colours and the line are updated before the pin is added, which is why SoftConnectPin is
        // forced here to handle the first pin while the list is still empty.
        ColourClues(pin.Clue);
        SoftConnectPin(pin, true);
        _activePinConnection.Add(pin);

        if (_activePinConnection.Count > 1)
        {
            OnFurtherConnection?.Invoke();
            StartCoroutine(ValidateConnection());
        }
        else
        {
            OnStartedConnection?.Invoke();
        }
    }

    /// <summary>
    /// The Ids are copied before waiting, so pins added while the container loads are not part of
    /// this check. A pin without a clue contributes -1.
    /// </summary>
    private IEnumerator ValidateConnection()
    {
        var clueCombinationIds = new List<int>();

        foreach (Pin pin in _activePinConnection)
        {
            clueCombinationIds.Add(pin.Clue);
        }
        
        yield return new WaitUntil(() => _clueCombinationContainer != null);
        
        int resultClue = _clueCombinationContainer.ValidateCombination(clueCombinationIds, out bool partialMatch);
        UpdateConnectionMatch(resultClue, partialMatch, clueCombinationIds);
    }

    /// <summary>
    /// A negative result with a partial match only recolours the line and leaves it open for more
    /// pins. No partial match is a failure, whatever the result. A partial match with a result of 0
    /// or more is a success. Failure and success both pause the link and record the Ids in the
    /// saver.
    /// </summary>
    private void UpdateConnectionMatch(int resultClue, bool partialMatch, List<int> clueCombinationIds)
    {
        if (resultClue < 0 & partialMatch)
        {
            SetLineMaterial(_partial);
        }
        else if (!partialMatch)
        {
            _failSequence.Load();
            _pauseLink = true;
            FailedConnectionTween();
            SetLineMaterial(_wrong);
            _unlockedClueSaver.AddFailedConnection(clueCombinationIds);
        }
        else
        {
            _successSequence.Load();
            _pauseLink = true;
            CreateResult(resultClue);
            SetLineMaterial(_correct);
            _unlockedClueSaver.AddSuccesConnection(clueCombinationIds, resultClue);
        }

        ResetCluesColour();
        OnPinsConnected?.Invoke();
    }

    private void SetLineMaterial(Material material)
    {
        _pinLineRenderer.material = material;
    }

    /// <summary>
    /// Ignored while the link is paused, so a failed or successful line stays visible until
    /// DisconnectPins is called.
    /// </summary>
    private void StopPinConnectionByInput(InputAction.CallbackContext context)
    {
        if (!_pauseLink && (_activePinConnection.Count >= 1))
        {
            OnFurtherConnection?.Invoke();
            DisconnectPins();
        }
    }

    /// <summary>
    /// Returns to the idle state: no vertices, no pins, no candidate, not paused. ResetCluesColour
    /// then re-enables selectable input.
    /// </summary>
    public void DisconnectPins()
    {
        _pinLineRenderer.positionCount = 0;
        _potentialPin = null;
        _pauseLink = false;
        _activePinConnection.Clear();
        OnStoppedConnection?.Invoke();

        ResetCluesColour();
    }

    private void CreateResult(int resultClueId)
    {
        _unlockedClues.UnlockAsync(_clueLoader.GetClueKey(resultClueId));
    }

    /// <summary>
    /// Keeps a trailing vertex after the joined pins and moves it to the cursor each frame. With no
    /// pins, this creates a single vertex, so Connecting stays false until a pin adds a second one.
    /// </summary>
    private void Update()
    {
        if (_pauseLink)
        {
            return;
        }

        if (_activePinConnection.Count == _pinLineRenderer.positionCount)
        {
            _pinLineRenderer.positionCount++;
        }

        if (InputDeviceManager.ActiveDeviceType == EDeviceType.Mouse)
        {
            Vector2 pos = _camera.ScreenToWorldPoint(Mouse.current.position.value);

            _lastPosition = pos;
            _pinLineRenderer.SetPosition(_pinLineRenderer.positionCount - 1, pos);
        }
        else if (InputDeviceManager.ActiveDeviceType == EDeviceType.Gamepad)
        {
            Vector2 pos = _camera.ScreenToWorldPoint(_virtualMouse.Position);

            _lastPosition = pos;
            _pinLineRenderer.SetPosition(_pinLineRenderer.positionCount - 1, pos);
        }
    }

    /// <summary>
    /// Searches inactive children as well, because the pin may be hidden, and gives it this
    /// connector.
    /// </summary>
    public void EnablePin(RectTransform clueObject)
    {
        var pin = clueObject.GetComponentInChildren<Pin>(true);
        if (pin != null)
        {
            pin.SetConnector(this);
            pin.gameObject.SetActive(true);
        }
    }

    public void DisablePin(RectTransform clueObject)
    {
        // Without the includeInactive flag only an active pin is found, so an already hidden pin
        // is left alone.
        var pin = clueObject.GetComponentInChildren<Pin>();
        if (pin != null)
        {
            pin.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds one sequence per joined clue: _amountOfShakes random rotations, then a return to
    /// zero, each taking _duration / _amountOfShakes. With the defaults that is five steps of 0.04
    /// seconds plus the return, 0.24 seconds in all.
    /// </summary>
    private void FailedConnectionTween()
    {
        foreach (Pin pin in _activePinConnection)
        {
            var shake = DOTween.Sequence();
            for (int i = 0; i < _amountOfShakes; i++)
            {
                var forwards = pin.AttachedClue.gameObject.transform
                    .DORotate(SetRotationTarget(), _duration / _amountOfShakes);
                shake.Append(forwards);
            }

            var backwards = pin.AttachedClue.gameObject.transform.DORotate(Vector3.zero, _duration / _amountOfShakes);
            shake.Append(backwards);

            shake.Play();
        }
    }

    /// <summary>
    /// Picks a random Z angle between -_degreeOfRotation and _degreeOfRotation; each step gets its
    /// own when the sequence is built.
    /// </summary>
    private Vector3 SetRotationTarget()
    {
        return new Vector3(0f, 0f, (Random.Range(-_degreeOfRotation, _degreeOfRotation)));
    }

    /// <summary>
    /// On drag release, the hovered pin joins if it is new. Two or more pins are validated and
    /// anything less clears the line.
    /// </summary>
    private void CheckConnection(InputAction.CallbackContext context)
    {
        if (_potentialPin != null && !_activePinConnection.Contains(_potentialPin))
        {
            _activePinConnection.Add(_potentialPin);
        }

        if (_activePinConnection.Count > 1)
        {
            OnFurtherConnection?.Invoke();
            StartCoroutine(ValidateConnection());
        }
        else
        {
            DisconnectPins();
        }
    }

    public void AddPinConnection(Pin pin)
    {
        _potentialPin = pin;
    }

    public void RemovePinConenction()
    {
        _potentialPin = null;
    }

    /// <summary>
    /// Uses the selected clue's saved history to tint board clues it was tried with: red for failed
    /// attempts and green for successful ones. A clue listed as both failed and successful is shown
    /// as failed. Nothing is tinted without a board or a saved entry.
    /// </summary>
    private void ColourClues(int selectedClueId)
    {
        if (_clueBoard == null)
        {
            return;
        }

        SavedClueEntry savedEntry = _unlockedClueSaver.GetSavedClueEntryFromId(selectedClueId);

        if (savedEntry == null)
        {
            return;
        }

        foreach (var clueUI in _clueBoard.GetComponentsInChildren<ClueUI>())
        {
            int clueID = clueUI.Clue.Id;

            if (savedEntry.FailedConnectedClueIds.Contains(clueID))
            {
                clueUI.SetBackgroundColour(_failedColour);
            }
            else if (savedEntry.SuccessConnectedClueIds.Contains(clueID))
            {
                clueUI.SetBackgroundColour(_correctColour);
            }
        }
    }

    private void ResetCluesColour()
    {
        if (_clueBoard == null)
        {
            return;
        }

        // Selectable input comes back one frame later, so it stays blocked for the rest of the
        // current frame.
        StartCoroutine(DelayedReEnable());

        foreach (var clueUI in _clueBoard.GetComponentsInChildren<ClueUI>())
        {
            clueUI.SetBackgroundColour(Color.white);
        }
    }

    private IEnumerator DelayedReEnable()
    {
        yield return null;
        _selectableInputOverrider.CanUseSelectableInput = true;
    }
}
