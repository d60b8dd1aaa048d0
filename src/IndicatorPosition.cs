/*
 * Creates, places and releases the off-screen indicators for seated customers. CustomerSeater's
 * seated and left events control their lifetime. Each eligible seat gets an
 * Addressables-instantiated indicator, and a null dictionary entry marks one that is still
 * loading, so duplicates and early releases can be handled. Once loaded, each indicator gets a
 * vertical slot, stored as a BlockedPosition, that is pushed up or down until it no longer
 * overlaps another indicator on the same screen side. The camera controller's move-enabled event
 * shows or hides all indicators, and pressing one moves the camera target toward its seat.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Vertical span of one indicator, centred on TrackedY with the given height; OptimalY keeps the
/// starting y.
/// </summary>
public struct BlockedPosition
{
    public float Height;
    public float OptimalY;
    public float TrackedY;
    public EIndicatorAnchorPosition Anchor;

    public BlockedPosition(float height, float y, EIndicatorAnchorPosition anchor)
    {
        Height = height;
        OptimalY = y;
        TrackedY = y;
        Anchor = anchor;
    }

    public float YMax => TrackedY + Height * .5f;
    public float YMin => TrackedY - Height * .5f;

    /// <summary>
    /// Blocking needs the same side, plus the other's centre or one of its edges strictly inside
    /// this span. With height 3 and TrackedY 0, the span is -1.5 to 1.5. Another indicator at y 2
    /// blocks because its YMin of 0.5 is inside, but one at y 3 only touches at 1.5 and does not
    /// block.
    /// </summary>
    public bool IsBlocking(BlockedPosition other)
    {
        if (Anchor != other.Anchor) return false;
        if (YMin < other.TrackedY && other.TrackedY < YMax) return true;
        if (YMin < other.YMin && other.YMin < YMax) return true;
        if (YMin < other.YMax && other.YMax < YMax) return true;
        return false;
    }

    public void Move(float difference)
    {
        TrackedY += difference;
    }
}

public class IndicatorPosition : MonoBehaviour
{
    [SerializeField] private CustomerSeater _seater;
    [SerializeField] private CameraController _cameraController;
    
    [SerializeField] private AssetReferenceGameObject _indicatorPrefab;
    
    private Dictionary<Seat, GameObject> _indicatorsPerSeat = new Dictionary<Seat, GameObject>();
    private Dictionary<Seat, BlockedPosition> _positionPerSeat = new Dictionary<Seat, BlockedPosition>();
    
    /// <summary>
    /// Remembered so that indicators which finish loading later match the current visibility.
    /// </summary>
    private bool _showingIndicators = true;

    private void Start()
    {
        _seater.OnCustomerSeated += CreateIndicator;
        _seater.OnCustomerLeft += ReleaseIndicator;
        _cameraController.OnCameraMoveEnabled += ShowSeatIndicators;
    }
    
    private void OnDestroy()
    {
        _seater.OnCustomerSeated -= CreateIndicator;
        _seater.OnCustomerLeft -= ReleaseIndicator;
        _cameraController.OnCameraMoveEnabled -= ShowSeatIndicators;
    }

    private const float INDICATOR_WORLD_HEIGHT = 3f;
    private const float INDICATOR_MOVE_OFFSET = 0.1f;
    
    public struct CustomerSeat
    {
        public Seat Seat;
        public Customer Customer;
    }

    private void CreateIndicator(Customer customer, Seat seat)
    {
        // A seat with an entry, loaded or still loading, gets no second indicator.
        if (_indicatorsPerSeat.ContainsKey(seat))
        {
            this.PostWarning("We already have an indicator for this seat");
            return;
        }

        if (!customer.CanBeSpokenTo) return;

        // The null placeholder reserves the seat while the prefab instantiates.
        _indicatorsPerSeat.Add(seat, null);
        CoroutineAssistant.AssistCoroutine(InstantiateIndicator(SetupIndicator, customer, seat));
    }

    private IEnumerator InstantiateIndicator(UnityAction<Customer, Seat, GameObject> callback, Customer customer, Seat seat)
    {
        var gameObjectLoadOp = _indicatorPrefab.InstantiateAsync(transform);
        yield return gameObjectLoadOp;

        GameObject newIndicator = gameObjectLoadOp.Result;
        callback?.Invoke(customer, seat, newIndicator);
    }

    private void SetupIndicator(Customer customer, Seat seat, GameObject indicatorObject)
    {
        _indicatorsPerSeat[seat] = indicatorObject;
        indicatorObject.SetActive(_showingIndicators);

        Indicator indicator = indicatorObject.GetComponent<Indicator>();
        indicator.SetupForCustomer(customer, seat, SetCameraTarget);

        CalculateTrackedWorldPositions(seat, indicator);
    }

    private void ReleaseIndicator(Customer customer, Seat seat)
    {
        // A loaded indicator is released and both of its entries are removed; seats with no entry
        // are ignored.
        if (_indicatorsPerSeat.ContainsKey(seat) && _indicatorsPerSeat[seat] != null)
        {
            Addressables.Release(_indicatorsPerSeat[seat]);
            _indicatorsPerSeat.Remove(seat);
            _positionPerSeat.Remove(seat);
        }
        else if(_indicatorsPerSeat.ContainsKey(seat) && _indicatorsPerSeat[seat] == null)
        {
            // While the indicator is still loading, the release waits until SetupIndicator has
            // stored the object.
            CoroutineAssistant.AssistCoroutine(ReleaseWhenLoaded(customer, seat));
        }
    }

    private IEnumerator ReleaseWhenLoaded(Customer customer, Seat seat)
    {
        yield return new WaitUntil(() => _indicatorsPerSeat[seat] != null);
        ReleaseIndicator(customer, seat);
    }

    private void ShowSeatIndicators(bool show)
    {
        foreach (KeyValuePair<Seat,GameObject> pair in _indicatorsPerSeat)
        {
            if (pair.Value != null)
            {
                pair.Value.SetActive(show);
            }
        }

        _showingIndicators = show;
    }

    private void CalculateTrackedWorldPositions(Seat newlyLinkedSeat, Indicator ui)
    {
        Vector2 originalWorldPosition = newlyLinkedSeat.transform.position;
        
        // Seats at positive world x get a right-edge indicator, and all others a left-edge one.
        BlockedPosition newBlockedPosition = new BlockedPosition(INDICATOR_WORLD_HEIGHT, originalWorldPosition.y, originalWorldPosition.x > 0 ? EIndicatorAnchorPosition.Right : EIndicatorAnchorPosition.Left);

        newBlockedPosition = ShiftBlockedPosition(newBlockedPosition);
        
        // The new slot is stored only after shifting, so it is never compared with itself.
        _positionPerSeat.Add(newlyLinkedSeat, newBlockedPosition);
        
        ui.SetTrackedY(newBlockedPosition.TrackedY);
    }

    /// <summary>
    /// The first call moves the new slot clear of the first blocker found, with a 0.1 gap. It goes
    /// above the blocker when the blocker's bottom is lower, and below it otherwise. Example: a
    /// blocker at 0 spans -1.5 to 1.5, and a new slot at 1 spans -0.5 to 2.5, so the new one moves
    /// by 1.5 + 0.5 + 0.1 = 2.1, to 3.1. Recursive calls keep the moved slot fixed and instead push
    /// whatever it now overlaps further in the same direction, chaining on from there.
    /// </summary>
    private BlockedPosition ShiftBlockedPosition(BlockedPosition blockedPosition, bool wasMoved = false, int movementDirection = 0, Seat key = null)
    {
        foreach (KeyValuePair<Seat, BlockedPosition> seatPair in _positionPerSeat)
        {
            // The key skips the stored slot that is currently being pushed.
            if (key != null && seatPair.Key == key) continue;

            if (!seatPair.Value.IsBlocking(blockedPosition)) continue;
                
            if (wasMoved)
            {
                BlockedPosition newBlockedPosition = seatPair.Value;
                if (movementDirection >= 0)
                {
                    newBlockedPosition.Move(blockedPosition.YMax - seatPair.Value.YMin + INDICATOR_MOVE_OFFSET); 
                }
                else
                {
                    newBlockedPosition.Move(blockedPosition.YMin - seatPair.Value.YMax - INDICATOR_MOVE_OFFSET);
                }
                _positionPerSeat[seatPair.Key] = newBlockedPosition;
                _positionPerSeat[seatPair.Key] = ShiftBlockedPosition(_positionPerSeat[seatPair.Key], true, movementDirection, seatPair.Key);
                // Stored slots exist only for loaded indicators, so the pushed indicator can be
                // updated straight away.
                _indicatorsPerSeat[seatPair.Key].GetComponent<Indicator>().SetTrackedY(_positionPerSeat[seatPair.Key].TrackedY);
                // Only the first blocker is handled at each level, and the loop ends right after
                // writing to the dictionary it is enumerating.
                break;
            }

            if (seatPair.Value.YMin < blockedPosition.YMin)
            {
                blockedPosition.Move(seatPair.Value.YMax - blockedPosition.YMin + INDICATOR_MOVE_OFFSET);
                movementDirection = 1;
            }
            else
            {
                blockedPosition.Move(seatPair.Value.YMin - blockedPosition.YMax - INDICATOR_MOVE_OFFSET);
                movementDirection = -1;
            }

            blockedPosition = ShiftBlockedPosition(blockedPosition, true, movementDirection);
            break;
        }

        return blockedPosition;
    }

    private void SetCameraTarget(Transform seat)
    {
        ParallaxLayer layer = seat.GetComponentInParent<ParallaxLayer>();
        if (layer == null)
        {
            this.PostWarning("This seat is not on a parallax layer, this should not happen");
            return;
        }
        
        Vector3 newCameraPosition = _cameraController.CameraTarget;
        // Only x is replaced; the other axes of the current camera target are kept.
        newCameraPosition.x = Parallax.GetCameraXPositionForLayerOffset(layer, seat.position, newCameraPosition);
        _cameraController.MoveCameraTarget(newCameraPosition, false);
    }
}
