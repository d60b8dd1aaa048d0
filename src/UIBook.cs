/*
 * Shows a two-page spread. Page prefabs are instantiated through Addressables under the left and
 * right parents on the first Open, and subclasses fill them in LinkPage for the current indexes.
 * NextPage and PreviousPage move both indexes by two after a validation step; subclasses supply
 * the forward check and may override the backward one. Close only hides the book and unlocks the
 * selector.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public abstract class UIBook : MonoBehaviour
{
    protected const int PAGES_PER_SCREEN = 2;

    [SerializeField] private AssetReferenceT<GameObject> _page = null;
    [SerializeField] protected Transform _leftPageParent = null;
    [SerializeField] protected Transform _rightPageParent = null;

    [SerializeField] private GameObjectSelector _selector = null;

    protected GameObject _assignedLeftPage = null;
    protected GameObject _assignedRightPage = null;

    protected int _leftPageIndex = 0;

    /// <summary>
    /// Always one past the left index, so the spread shows pages n and n+1.
    /// </summary>
    protected int _rightPageIndex
    {
        get
        {
            return _leftPageIndex + 1;
        }
    }
    
    virtual public void Open()
    {
        gameObject.SetActive(true);

        if (_selector != null)
        {
            _selector.Lock(true);
        }

        // Instantiation is asynchronous, so a new page is stored and linked only in its callback;
        // an existing page is relinked straight away.
        if (_assignedLeftPage == null)
        {
            StartCoroutine(CreatePage(_leftPageParent, (GameObject createdPage) =>
            {
                _assignedLeftPage = createdPage;
                LinkPage(createdPage, _leftPageIndex);
            }));
        }
        else
        {
            LinkPage(_assignedLeftPage, _leftPageIndex);
        }

        if (_assignedRightPage == null)
        {
            StartCoroutine(CreatePage(_rightPageParent, (GameObject createdPage) =>
            {
                _assignedRightPage = createdPage;
                LinkPage(createdPage, _rightPageIndex);
            }));
        }
        else
        {
            LinkPage(_assignedRightPage, _rightPageIndex);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);

        if (_selector != null)
        {
            _selector.Lock(false);
        }
    }

    private System.Collections.IEnumerator CreatePage(Transform pageParent, UnityEngine.Events.UnityAction<GameObject> creationCallback)
    {
        // Yielding the handle suspends until the instance exists; the callback then gets the
        // instantiated object.
        UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> pagePrefabLoadOp = Addressables.InstantiateAsync(_page.RuntimeKey, pageParent);
        yield return pagePrefabLoadOp;

        creationCallback?.Invoke(pagePrefabLoadOp.Result);
    }

    protected abstract void LinkPage(GameObject page, int pageIndex);

    public void NextPage()
    {
        if (!ValidateNextPage())
        {
            return;
        }

        // From left index 0 this shows pages 2 and 3.
        _leftPageIndex += PAGES_PER_SCREEN;
        LinkPages();
    }

    protected abstract bool ValidateNextPage();

    public void PreviousPage()
    {
        if (!ValidatePreviousPage())
        {
            return;
        }

        _leftPageIndex -= PAGES_PER_SCREEN;
        LinkPages();
    }

    protected void LinkPages()
    {
        LinkPage(_assignedLeftPage, _leftPageIndex);
        LinkPage(_assignedRightPage, _rightPageIndex);
    }

    virtual protected void OnDestroy()
    {
        // Releases the page instances created with InstantiateAsync.
        Addressables.Release<GameObject>(_assignedLeftPage);
        Addressables.Release<GameObject>(_assignedRightPage);
    }

    /// <summary>
    /// With left index 2, going back gives 0; at 0 or 1 it is refused.
    /// </summary>
    virtual protected bool ValidatePreviousPage()
    {
        // Only validate the indexes when going back a page.
        // Some classes might actually need to go to a negative _leftPageIndex in their NextPage() method, so we don't want it
        // to validate that method's call and block it from entering on an invalid negative index.
        return (_leftPageIndex >= PAGES_PER_SCREEN);
    }
}
