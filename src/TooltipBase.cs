/*
 * Shows a tooltip with a localized title and message, and places one of its corners or edge
 * midpoints on a target point in canvas reference units. Open converts the point, shows the canvas
 * and sets the text terms; one frame later it rebuilds the layout and applies the pivot and
 * anchored position. OpenChaseMode also makes Update re-project a world transform every frame.
 * WantToClose hides the canvas at the end of the frame, so an Open in the same frame cancels that
 * hide.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UICanvasGroup), typeof(RectTransform))]
public abstract class TooltipBase : MonoBehaviour
{
    /// <summary>
    /// Selects which point of the tooltip rect sits on the target; Invalid gets a centred pivot and
    /// no shift.
    /// </summary>
    public enum ETooltipAnchor
    {
        Invalid = 0,
        LeftTop,
        LeftMiddle,
        LeftBottom,
        MiddleTop,
        MiddleBottom,
        RightTop,
        RightMiddle,
        RightBottom
    }

    [SerializeField] private Localize _title = null;
    [SerializeField] private Localize _message = null;
    [SerializeField] private CanvasScaler _canvasScaler = null;

    [SerializeField, HideInInspector] private UICanvasGroup _canvasGroup = null;
    [SerializeField, HideInInspector] private RectTransform _rectTransform = null;

    [SerializeField, HideInInspector] private Camera _mainCamera = null;

    /// <summary>
    /// Optional; when set, its layout is force-rebuilt one frame after the text changes.
    /// </summary>
    [SerializeField] private RectTransform _layoutObject = null;

    /// <summary>
    /// Non-null only in chase mode; Update follows this transform using _chaseOffset and
    /// _lastKnownAnchor.
    /// </summary>
    private Transform _chaseTransform = null;
    private Vector2 _chaseOffset = Vector2.zero;
    private ETooltipAnchor _lastKnownAnchor = ETooltipAnchor.Invalid;

    private Coroutine _delayedDisableRoutine = null;

    public void WantToClose()
    {
        // want to close
        // start a thing that lets the activation happen
        if (_delayedDisableRoutine == null &&
            gameObject.activeInHierarchy)
        {
            // Keeping the handle means at most one hide is pending; StartCoroutine needs the
            // object active in the hierarchy, hence the check.
            _delayedDisableRoutine = StartCoroutine(DelayedStartDisable());
        }
    }

    private System.Collections.IEnumerator DelayedStartDisable()
    {
        // wait until after the gameobject has been activated before deactivating it.
        yield return new WaitForEndOfFrame();
        _canvasGroup.HideCanvas();
    }

    public void Open(LocalizedString title, LocalizedString message, ETooltipAnchor anchor, Vector2 targetPosition, Vector2 targetOffset, bool worldPosition = false)
    {
        _chaseTransform = null;

        // Cancels a hide requested earlier in the same frame, so a close followed by an open
        // within one frame keeps the tooltip visible.
        if (_delayedDisableRoutine != null)
        {
            StopCoroutine(_delayedDisableRoutine);
            _delayedDisableRoutine = null;
        }

        // World positions get the offset before projection, so it is in world units; screen
        // positions get it after scaling, in reference units.
        if (worldPosition)
        {
            targetPosition = _mainCamera.WorldToScreenPoint(targetPosition + targetOffset);
        }

        // Converts screen pixels to the scaler's reference units by height: with reference height
        // 1080 on a 2160-pixel screen the ratio is 0.5, so (1000, 800) becomes (500, 400).
        float scaleRatio = (float)_canvasScaler.referenceResolution.y / (float)Screen.height;
        targetPosition = new Vector2(scaleRatio * targetPosition.x, scaleRatio * targetPosition.y);

        if (!worldPosition)
        {
            targetPosition += targetOffset;
        }
        
        _canvasGroup.ShowCanvas();

        _title.SetTerm(title.mTerm);
        _message.SetTerm(message.mTerm);

        StartCoroutine(DelayedRebuild());

        // Both branches position the tooltip one frame later through coroutines with identical
        // bodies; an inactive object is activated first so its coroutine can run.
        if (gameObject.activeSelf)
        {
            // if it's already active, we need to move it
            StartCoroutine(MoveToTargetLocation(targetPosition, anchor));
        }
        else
        {
            gameObject.SetActive(true);
            StartCoroutine(SnapToTargetPosition(targetPosition, anchor));
        }
    }

    public void OpenChaseMode(LocalizedString title, LocalizedString message, TooltipBase.ETooltipAnchor anchor, Transform targetTransform, Vector2 targetOffset)
    {
        // Open clears _chaseTransform, so chase state must be assigned after it; the Vector3
        // position is passed as a Vector2, which drops z.
        Open(title, message, anchor, targetTransform.position, targetOffset, true);

        _chaseTransform = targetTransform;
        _chaseOffset = targetOffset;
        _lastKnownAnchor = anchor;
    }

    private void Update()
    {
        if (_chaseTransform == null)
        {
            return;
        }

        // Recomputed every frame with the same height scaling as Open; the offset is in world
        // units here as well.
        Vector2 targetPosition = _mainCamera.WorldToScreenPoint((Vector2)_chaseTransform.position + _chaseOffset);

        float scaleRatio = (float)_canvasScaler.referenceResolution.y / (float)Screen.height;
        targetPosition = new Vector2(scaleRatio * targetPosition.x, scaleRatio * targetPosition.y);

        StartCoroutine(SnapToTargetPosition(targetPosition, _lastKnownAnchor));
    }

    /// <summary>
    /// Shifts the point so the edges named by the anchor land on it for the rect's current pivot: a
    /// left anchor adds width times pivot.x, the distance from the left edge to the pivot, so width
    /// 200 with pivot.x 0.5 adds 100; middle axes stay unchanged.
    /// </summary>
    private Vector2 ConvertToAnchoredTargetPosition(ETooltipAnchor anchor, Vector2 targetPosition)
    {
        Vector2 invertPivot = Vector2.one - _rectTransform.pivot;

        switch (anchor)
        {
            case ETooltipAnchor.LeftTop:
                targetPosition.x += _rectTransform.sizeDelta.x * _rectTransform.pivot.x;
                targetPosition.y -= _rectTransform.sizeDelta.y * invertPivot.y;

                break;
            case ETooltipAnchor.LeftMiddle:
                targetPosition.x += _rectTransform.sizeDelta.x * _rectTransform.pivot.x;

                break;
            case ETooltipAnchor.LeftBottom:
                targetPosition += _rectTransform.sizeDelta * _rectTransform.pivot;

                break;
            case ETooltipAnchor.MiddleTop:
                targetPosition.y -= _rectTransform.sizeDelta.y * invertPivot.y;

                break;
            case ETooltipAnchor.MiddleBottom:
                targetPosition.y += _rectTransform.sizeDelta.y * _rectTransform.pivot.y;

                break;
            case ETooltipAnchor.RightTop:
                targetPosition -= _rectTransform.sizeDelta * invertPivot;

                break;
            case ETooltipAnchor.RightMiddle:
                targetPosition.x -= _rectTransform.sizeDelta.x * invertPivot.x;

                break;
            case ETooltipAnchor.RightBottom:
                targetPosition.x -= _rectTransform.sizeDelta.x * invertPivot.x;
                targetPosition.y += _rectTransform.sizeDelta.y * _rectTransform.pivot.y;

                break;
        }

        return targetPosition;
    }

    private Vector2 ConvertToPivot(ETooltipAnchor anchor)
    {
        switch (anchor)
        {
            case ETooltipAnchor.LeftTop: return new Vector2(0f, 1f);
            case ETooltipAnchor.LeftMiddle: return new Vector2(0f, 0.5f);
            case ETooltipAnchor.LeftBottom: return new Vector2(0f, 0f);
            case ETooltipAnchor.MiddleTop: return new Vector2(0.5f, 1f);
            case ETooltipAnchor.MiddleBottom: return new Vector2(0.5f, 0f);
            case ETooltipAnchor.RightTop: return new Vector2(1f, 1f);
            case ETooltipAnchor.RightMiddle: return new Vector2(1f, 0.5f);
            case ETooltipAnchor.RightBottom: return new Vector2(1f, 0f);
        }

        return new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Waits one frame so placement reads the rect size after the new text is laid out; the pivot
    /// is set before the shift because the shift reads it.
    /// </summary>
    private System.Collections.IEnumerator SnapToTargetPosition(Vector2 targetPosition, ETooltipAnchor anchor)
    {
        yield return null;

        _rectTransform.pivot = ConvertToPivot(anchor);
        _rectTransform.anchoredPosition = ConvertToAnchoredTargetPosition(anchor, targetPosition);
    }

    private System.Collections.IEnumerator MoveToTargetLocation(Vector2 targetLocation, ETooltipAnchor anchor)
    {
        yield return null;

        _rectTransform.pivot = ConvertToPivot(anchor);
        _rectTransform.anchoredPosition = ConvertToAnchoredTargetPosition(anchor, targetLocation);
    }

    private System.Collections.IEnumerator DelayedRebuild()
    {
        // wait for the text to have propagated before rebuilding it
        // this lets the text fields internally calculate their own size and stuff
        yield return null;

        if (_layoutObject != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutObject);
        }
    }
}
