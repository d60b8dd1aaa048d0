/*
 * Drives one off-screen indicator for a seated customer. It shows the customer's profile sprite,
 * loaded through Addressables, and sits on the left or right screen edge whenever the seat is
 * outside the camera view. Each frame, the seat's world x is paired with a y chosen by
 * IndicatorPosition and projected to screen space. The indicator hides when that point is on
 * screen and appears, mirrored on the right side, when it is off. Pressing its button passes the
 * seat transform back to the callback given at setup, and the indicator deactivates itself
 * whenever the seat stops being interactable.
 */
using System.Collections;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Indicator : MonoBehaviour
{
    [SerializeField] private CanvasGroup _group;
    [SerializeField] private Image _customerProfileImage;
    
    [SerializeField] private UIButton _centerCameraButton;
    
    private Transform _seatTransform;
    private GameObjectSelectable _selectableSeat;
    
    private Vector2 _rightAnchor = new Vector2(1f, 0.5f);
    private Vector2 _leftAnchor = new Vector2(0f, 0.5f);
    
    private EIndicatorAnchorPosition _anchorPosition;

    /// <summary>
    /// World y supplied through SetTrackedY, used in place of the seat's own y so that stacked
    /// indicators do not overlap.
    /// </summary>
    private float _trackedYPosition;

    private UnityAction<Transform> _buttonCallback;

    private Coroutine _spriteCoroutine;
    
    private void OnDestroy()
    {
        // Returns the Addressables sprite, stops a sprite load that is still in flight and
        // detaches from the seat's interactable event.
        if (_customerProfileImage.sprite != null) UnityEngine.AddressableAssets.Addressables.Release(_customerProfileImage.sprite);
        if (_spriteCoroutine != null)
        {
            CoroutineAssistant.StopAssistedCoroutine(_spriteCoroutine);
            _spriteCoroutine = null;
        }
        
        if (_selectableSeat != null) _selectableSeat.OnInteractableChanged.RemoveListener(SetDisabledIfNotInteractable);
    }

    public void SetupForCustomer(Customer customer, Seat seat, UnityAction<Transform> buttonCallback)
    {
        // Loading runs on the CoroutineAssistant, and the handle is kept so OnDestroy can stop it.
        _spriteCoroutine = CoroutineAssistant.AssistCoroutine(SetupSprite(customer));

        _seatTransform = seat.transform;
        _selectableSeat = seat.GetComponent<GameObjectSelectable>();
        _selectableSeat.OnInteractableChanged.AddListener(SetDisabledIfNotInteractable);

        _buttonCallback = buttonCallback;
        if (_centerCameraButton != null)
        {
            _centerCameraButton.OnPressed += ThrowCenterCameraCallback;
        }
    }

    private IEnumerator SetupSprite(Customer customer)
    {
        // Customers without a valid sprite key keep whatever sprite the image already had.
        if (!customer.IndicatorSprite.RuntimeKeyIsValid()) yield break;
        
        var loadOperation = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Sprite>(customer.IndicatorSprite.AssetGUID);
        yield return loadOperation;

        _customerProfileImage.sprite = loadOperation.Result;
        _spriteCoroutine = null;
    }


    private void ThrowCenterCameraCallback(UIButton button)
    {
        _buttonCallback?.Invoke(_seatTransform);
    }

    public void SetTrackedY(float y)
    {
        _trackedYPosition = y;
    }
    
    private void Update()
    {
        if (_seatTransform == null) return;
        
        Vector2 worldPosition = _seatTransform.position;
        worldPosition.y = _trackedYPosition;
            
        Vector2 treadPosition = Camera.main.WorldToScreenPoint(worldPosition);
            
        // State changes only on transitions, so the group is not reset every frame; a point
        // exactly at 0 or at Screen.width changes nothing.
        if (treadPosition.x > 0 && treadPosition.x < Screen.width)
        {
            if (_anchorPosition != EIndicatorAnchorPosition.Center)
            {
                _group.alpha = 0;
                _group.blocksRaycasts = false;
                _anchorPosition = EIndicatorAnchorPosition.Center;
            }
        }

        if (treadPosition.x < 0 && _anchorPosition != EIndicatorAnchorPosition.Left)
        {
            ShowIndicator(EIndicatorAnchorPosition.Left);
        }
            
        if (treadPosition.x > Screen.width && _anchorPosition != EIndicatorAnchorPosition.Right)
        {
            ShowIndicator(EIndicatorAnchorPosition.Right);
        }
                
        // Only the y follows the projected point; the x comes from the edge anchor.
        Vector2 newPosition = transform.position;
        newPosition.y = treadPosition.y;
        transform.position = newPosition;
    }

    private void SetAnchor(Vector2 anchor)
    {
        RectTransform rectTransform = transform as RectTransform;
        rectTransform.anchorMin = anchor;
        rectTransform.anchorMax = anchor;
    }

    private void SetAngle()
    {
        // Left restores the normal scale, while right mirrors the indicator on x.
        if (_anchorPosition == EIndicatorAnchorPosition.Left)
        {
            transform.localScale = Vector3.one;
            return;
        }

        if (_anchorPosition == EIndicatorAnchorPosition.Right)
        {
            Vector3 flipped = Vector3.one;
            flipped.x = -flipped.x;
            transform.localScale = flipped;
        }
    }

    private void ShowIndicator(EIndicatorAnchorPosition anchorPosition)
    {
        _group.alpha = 1;
        _group.blocksRaycasts = true;
        _anchorPosition = anchorPosition;
        SetAnchor(anchorPosition == EIndicatorAnchorPosition.Left ? _leftAnchor : _rightAnchor);
        SetAngle();
    }
    
    private void SetDisabledIfNotInteractable(bool interactable)
    {
        // Deactivating the object also stops Update until the seat becomes interactable again.
        gameObject.SetActive(interactable);
    }
}
