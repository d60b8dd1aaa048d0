/*
 * Abstract base for a seat holding at most one customer. LinkCustomer stores the customer and id,
 * marks the selectable occupied and routes interaction to PressedCustomer, which starts a
 * conversation; UnlinkCustomer reverses this, and the calendar's next-day event clears the seat.
 * OnCustomerLinked fires on both, with null after unlinking. EnableSeat sets a forced-off flag
 * that SetInteractable respects.
 */
using Peldedex.Logs;

using UnityEngine;

[RequireComponent(typeof(GameObjectSelectable))]
[RequireComponent(typeof(SwapMaterialOnSelected))]
public abstract class Seat : MonoBehaviour
{
	public delegate void CustomerSeatEvent(Customer customer);
	public CustomerSeatEvent OnCustomerLinked;

    [SerializeField] private ESeat _seatNumber;
    [SerializeField] private CalendarManager _calendarManager;
    [SerializeField] protected CustomerEventStarter _customerEventStarter;
    [SerializeField] protected DialogueStarter _dialogueStarter;

    /// <summary>
    /// int.MinValue marks an empty seat for the id comparisons in IsCustomerSeated.
    /// </summary>
    protected int _customerID = int.MinValue;
    protected Customer _customer;

    protected GameObjectSelectable _gameObjectSelectable;
    private SwapMaterialOnSelected _swapMaterialOnSelected;

    protected bool _forcedUnInteractable;

    public ESeat SeatNumber => _seatNumber;
    public Customer LinkedCustomer => _customer;

    protected virtual void Awake()
    {
        _gameObjectSelectable = GetComponent<GameObjectSelectable>();
        _swapMaterialOnSelected = GetComponent<SwapMaterialOnSelected>();
    }

    protected virtual void Start()
    {
        _calendarManager.OnNextDayStarted += ClearCustomer;
    }

    protected virtual void ClearCustomer()
    {
        UnlinkCustomer();
    }

    public virtual void LinkCustomer(int customerID, Customer customer)
    {
        // A taken seat keeps its current customer; the new one is only logged as a warning.
        if (_customer != null)
        {
            this.PostWarning("Tried to seat a customer ({0}) on an already taken seat {1}!", customer.TrueName, _seatNumber.ToString());
            return;
        }

        _customer = customer;
        _customerID = customerID;

        _gameObjectSelectable.OnInteract.AddListener(PressedCustomer);
        _gameObjectSelectable.Occupy(true);

        _swapMaterialOnSelected.LinkEvents(null, _gameObjectSelectable);

        OnCustomerLinked?.Invoke(_customer);
    }

    public void SetInteractable(bool interactable) 
    {
        // A seat disabled through EnableSeat stays uninteractable whatever is passed here.
        _gameObjectSelectable.SetInteractable(interactable && !_forcedUnInteractable);
    }

    public bool IsCustomerSeated(Customer customer)
    {
        return customer.CustomerID == _customerID;
    }

    public bool IsCustomerSeated(int customerID)
    {
        return customerID == _customerID;
    }

    public virtual void UnlinkCustomer()
    {
        _customer = null;
        _customerID = int.MinValue;

        _gameObjectSelectable.OnInteract.RemoveListener(PressedCustomer);
        _gameObjectSelectable.SetInteractable(false);
        _gameObjectSelectable.Occupy(false);

        _swapMaterialOnSelected.LinkEvents(_gameObjectSelectable, null);

        OnCustomerLinked?.Invoke(_customer);
    }

    protected virtual void PressedCustomer() 
    {
        // Starts a conversation only when none is running, the seat is interactable and no
        // customer event is playing.
        if (!PixelCrushers.DialogueSystem.DialogueManager.isConversationActive && _gameObjectSelectable.IsInteractable && !_customerEventStarter.PlayingEvents)
        {
            _dialogueStarter.StartConversation(_customerID, _customer, false);
        }
    }

    public void EnableSeat(bool enabled) 
    {
        _forcedUnInteractable = !enabled;

        // On an empty seat only the flag changes; it takes effect through later SetInteractable
        // calls.
        if(_customer != null) 
        {
            _gameObjectSelectable.SetInteractable(enabled);
        }
    }
}
