using PixelCrushers.CustomEnum;
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Setup and hold the information relevant to playtime of the mini-game in the more practical sense than the MiniGameSequence anims
/// </summary>
public class MiniGameSetup : MonoBehaviour
{
    public delegate void GameEvent(bool success);
    public GameEvent OnGameFinished = null;
    public delegate void SegmentComplete();
    public SegmentComplete OnPointHit = null;
    public SegmentComplete OnPlayerStart = null;

    [SerializeField] private LineRenderer _lineRenderer = null;

    [Header("Player")]
    [SerializeField] private CursorDraggableAlongLine _cursorDraggable = null;

    [Header("Opponent")]
    [SerializeField] private CursorDraggableAlongLine _computerControlled = null;
    [SerializeField] private FollowingLineRenderer _computerFollowingLine = null;
    [SerializeField] private float _opponentInitialWaitTime = 0;
    [SerializeField] private float _opponentVelocity = 0;

    [Header("UI")]
    [SerializeField] private MiniGameUI _ui = null;

    [Header("Events")]
    [SerializeField] private UnityEvent _onSetupComplete = null;
    [SerializeField] private UnityEvent _onEnable = null;
    [SerializeField] private UnityEvent _onComputerStart = null;

    [Header("Manager")]
    [SerializeField] private PlayerHold _playerHold;

    private Action<bool> _miniGameFinishedCallback = null;
    private Action _miniGameCancelledCallback = null;

    private bool _result = false;
    private float _waitTimeEnd = 0;
    private bool _miniGameActive = false;
    private bool _resetOnFailure = false;
    private float _calculatedVelocity = -1f;

    /// <summary>
    /// The public setup bit of the mini-game. Also binds a method to OnDragStarted on the CursorDraggableAlongLine so that everything begins once the player touches the line.
    /// </summary>
    /// <param name="pointCollection"></param>
    /// <param name="targetDrink"></param>
    /// <param name="completeMiniGameCallback"></param>
    /// <param name="cancelMiniGameCallback"></param>
    public void Set(PointCollection pointCollection, DrinkRecipe targetDrink, Action<bool> completeMiniGameCallback, Action cancelMiniGameCallback)
    {
        // In case the player has come back to the menu and restarted the mini-game
        _computerControlled.gameObject.SetActive(false);
        _computerFollowingLine.gameObject.SetActive(false);
        _miniGameActive = false;

        _miniGameFinishedCallback = completeMiniGameCallback;
        _miniGameCancelledCallback = cancelMiniGameCallback;

        // The position count must be set before SetPositions so every point in the collection is
        // kept.
        _lineRenderer.positionCount = pointCollection.Points.Count;
        _lineRenderer.SetPositions(pointCollection.Points.ToArray());

        _ui.Set(targetDrink, UILoadComplete);

        // The handler is removed before being added, so repeating Set keeps a single subscription
        // and one drag start begins the computer movement only once.
        _cursorDraggable.OnDragStarted -= StartComputerControlledMovement;
        _cursorDraggable.OnDragStarted += StartComputerControlledMovement;
    }

    /// <summary>
    /// Used for the easier mode.
    /// </summary>
    /// <param name="resetOnFailure"></param>
    public void SetResetOnFailure(bool resetOnFailure)
    {
        _resetOnFailure = resetOnFailure;
    }

    private void UILoadComplete()
    {
        _onSetupComplete?.Invoke();
    }

    public void OnEnable()
    {
        _onEnable?.Invoke();
        _cursorDraggable.ResetOnLine();
        _computerControlled.ResetOnLine();
    }

    /// <summary>
    /// Enabling the opponent and starting them off onto the track.
    /// This also calls the external call to let the player move on their own.
    /// </summary>
    private void StartComputerControlledMovement()
    {

        // Hacky to do this here, but just use an index 0 to say that the first star should appear on player progress.
        _ui.SwapStarVisualPlayer(0);

        _miniGameActive = true;
        _waitTimeEnd = Time.time + _opponentInitialWaitTime;

        // The velocity is worked out again on every start, so the current path and chaser speed
        // option are always used.
        _calculatedVelocity = -1f;
        if (_calculatedVelocity <= 0f)
        {
            // 100 is the average on the mixer. Anything higher will make the chaser faster.
            float multi = PlayerPrefs.GetFloat(ESliderOptions.ChaserSpeed.ToString(), 100) / 100f; 
            // Speed is turned into progress per second along the path. For example, a velocity of
            // 10 at 100% on a path of length 20 gives 0.5, so the full path takes 2 s.
            _calculatedVelocity = _opponentVelocity * multi / _computerControlled.CalculateLength();
        }

        OnPlayerStart?.Invoke();
    }

    private void Update()
    {
        // Nothing moves until the round is active and the initial wait has passed.
        if (!_miniGameActive || _waitTimeEnd > Time.time)
        {
            return;
        }

        // The chaser and its line are switched on only on the first frame after the wait.
        if (_waitTimeEnd < Time.time && !_computerControlled.gameObject.activeSelf)
        {
            _onComputerStart?.Invoke();
            _computerControlled.gameObject.SetActive(true);
            _computerFollowingLine.gameObject.SetActive(true);
        }
        
        _computerControlled.AdvanceProgress(_calculatedVelocity * Time.deltaTime);

        // The chaser has to get strictly past the player to win; an equal position counts for the
        // player, and the finish check comes after this one.
        if (_computerControlled.Progress > _cursorDraggable.Progress)
        {
            if (_resetOnFailure)
            {
                ResetMiniGame();
            }
            else
            {
                FinishMiniGame(false);
            }
        }
        else if (_cursorDraggable.Progress >= 1)
        {
            FinishMiniGame(true);
        }
    }

    private void ResetMiniGame()
    {
        _computerControlled.gameObject.SetActive(false);
        _computerFollowingLine.gameObject.SetActive(false);

        _miniGameActive = false;
        _cursorDraggable.IsHeld = false;

        // The setup-complete event is raised again so the round can be restarted as if it were
        // loading fresh.
        _onSetupComplete?.Invoke();
    }

    private void FinishMiniGame(bool won)
    {
        if (won)
        {
            SingleAchievementEvent.Trigger(ESingleAchievement.MiniGame);
        }

        _cursorDraggable.IsHeld = false;
        if (_playerHold != null)
        {
            _playerHold.IsAllowedInput = false;
        }
        _miniGameActive = false;
        _result = won;
        OnGameFinished?.Invoke(won);
    }

    public void ThrowPointHit()
    {
        OnPointHit?.Invoke();
    }

    public void EndMiniGame()
    {
        _miniGameFinishedCallback?.Invoke(_result);
    }

    public void CancelMiniGame()
    {
        // Cancelling is ignored while a round is in progress.
        if (!_miniGameActive)
        {
            _miniGameCancelledCallback?.Invoke();
        }
    }

    public void EnablePlayerHold(bool enable)
    {
        if (_playerHold != null)
        {
            _playerHold.IsAllowedInput = enable;
        }
    }
}
