/*
 * Moves a holdable object and raises its hover events. Position reads and writes through the
 * Rigidbody2D when one is assigned, otherwise through the Transform. When gamepad listening is on,
 * device changes attach it to the assigned PlayerHold if a gamepad is active and release it
 * otherwise.
 */
using UnityEngine;
using UnityEngine.Events;

public class CanHold : MonoBehaviour
{
    [SerializeField]
    private Rigidbody2D _rigidBody;
    public Vector2 Position
    {
        get
        {
            if (_rigidBody != null)
            {
                return _rigidBody.position;
            }
            return transform.position;
        }

        protected set
        {
            if (_rigidBody != null)
            {
                // Clearing velocity first stops earlier momentum from carrying the body past the
                // requested position.
                _rigidBody.velocity = Vector2.zero;
                _rigidBody.MovePosition(value);
            }
            else
            {
                // Z is taken from the current transform, so only the 2D plane changes.
                transform.position = new Vector3(value.x, value.y, transform.position.z);
            }
        }
    }

    [SerializeField]
    private PlayerHold _playerHold;

    public bool IsHeld;

    [SerializeField]
    private bool _listenForGamepad;

    [SerializeField]
    private UnityEvent _onHover;

    [SerializeField]
    private UnityEvent _onHoverEnd;

    private void Start()
    {
        if (_listenForGamepad)
        {
            InputDeviceManager.Instance.OnInputDeviceChange += AttachIfGamepad;
        }
    }

    private void OnDestroy()
    {
        if (_listenForGamepad)
        {
            InputDeviceManager.Instance.OnInputDeviceChange -= AttachIfGamepad;
        }
    }

    /// <summary>
    /// Used for UnityEvents.
    /// </summary>
    public virtual void AttachIfGamepad()
    {
        // The private overload ignores the previous-device argument, so only the current device
        // type decides.
        AttachIfGamepad(EDeviceType.Invalid, InputDeviceManager.ActiveDeviceType);
    }

    private void AttachIfGamepad(EDeviceType previous, EDeviceType next)
    {
        if (next == EDeviceType.Gamepad)
        {
            // With tryRelease false, PlayerHold does not subscribe to the hold input's cancel. The
            // object stays attached until Release runs.
            _playerHold.Attach(this, false);
        }
        else
        {
            _playerHold.Release();
        }
    }

    public virtual void MoveTo(Vector2 position)
    {
        Position = position;
    }

    public void StartHover()
    {
        _onHover?.Invoke();
    }

    public void StopHover()
    {
        _onHoverEnd?.Invoke();
    }
}
