/*
 * Polls the screen size every frame and raises OnScreenSizeChanged with the new width and height.
 * With a positive wait, each change restarts a delay, so a continuous resize produces one event
 * after the size settles. Start sends one event with the initial size.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScreenSizeChangeTracker : MonoBehaviour
{
    //-------------------------------------------------
    // Event Declarations, Delegates
    //-------------------------------------------------
    public event UnityAction<int, int> OnScreenSizeChanged;

    //--------------------------------------
    // Initialization
    //--------------------------------------
    private int _bufferedScreenWidth;
    private int _bufferedScreenHeight;

    [SerializeField] private float _waitDurationAfterResize = 0.1f;
    /// <summary>
    /// Created only when the wait is positive and reused for every delayed send.
    /// </summary>
    private WaitForSeconds _waiter;
    private Coroutine _delayedSendEvent;

    //--------------------------------------
    // Methods
    //--------------------------------------
    #region Methods

    private void Start()
    {
        _bufferedScreenWidth = Screen.width;
        _bufferedScreenHeight = Screen.height;

        if (_waitDurationAfterResize > 0f)
        {
            _waiter = new WaitForSeconds(_waitDurationAfterResize);
        }

        // Listeners that subscribed in Awake receive this initial size.
        OnScreenSizeChanged?.Invoke(_bufferedScreenWidth, _bufferedScreenHeight);
    }

    private void Update()
    {
        CheckForScreenUpdate();
    }

    private void CheckForScreenUpdate()
    {
        if (_bufferedScreenWidth == Screen.width && _bufferedScreenHeight == Screen.height)
        {
            return;
        }

        _bufferedScreenWidth = Screen.width;
        _bufferedScreenHeight = Screen.height;

        // Every further change restarts the delay: with 0.1 s, changes less than 0.1 s apart
        // produce one event, 0.1 s after the last change.
        if (_delayedSendEvent != null)
        {
            StopCoroutine(_delayedSendEvent);
            _delayedSendEvent = null;
        }

        if (_waitDurationAfterResize > 0f)
        {
            _delayedSendEvent = StartCoroutine(DelayedSendEvent());
        }
        else
        {
            // A zero or negative wait sends the event at once.
            OnScreenSizeChanged?.Invoke(_bufferedScreenWidth, _bufferedScreenHeight);
        }
    }

    private System.Collections.IEnumerator DelayedSendEvent()
    {
        yield return _waiter;
        // Reads the buffered fields when it fires, so listeners get the latest size.
        OnScreenSizeChanged?.Invoke(_bufferedScreenWidth, _bufferedScreenHeight);
    }

    #endregion
}
