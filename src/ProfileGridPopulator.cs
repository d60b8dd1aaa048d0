/*
 * Shows customer profiles on a UIGrid page by page and passes on profile selection. The first
 * enable either assigns the current list at once or waits for the customer loader. In the second
 * case it collects the met customers marked to be shown, fills page 0 and hooks up the page
 * buttons. Profiles added later by id go to the end of the list and are drawn only if their slot
 * is on the page being shown. Grid entries get an empty attachment holding a ProfileUI when first
 * needed, and that attachment is hidden when its slot lies past the end of the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UIGrid))]
public class ProfileGridPopulator : MonoBehaviour
{
	public delegate void ProfileSelectionEvent(Customer customer);
	public ProfileSelectionEvent OnProfileSelected;

	[SerializeField] private bool _populateMetCustomers = true;
	[SerializeField] private UIButton _previousPageButton;
	[SerializeField] private UIButton _nextPageButton;
	
	[SerializeField] private TextAutoSizeGroup _profileNameAutoSizeGroup;

	private List<Customer> _customersOnGrid = new List<Customer>();
	
	public bool DonePopulatingProfile { get; private set; }
	
	private CustomerLoader _customerLoader;
	private UIGrid _grid;
	private bool _enabled = false;
	private int _currentPageId = 0;

	private void Awake()
	{
		_grid = GetComponent<UIGrid>();
		_customerLoader = FindObjectOfType<CustomerLoader>();
	}

	private void OnEnable()
	{
		// _enabled makes the setup run once for the component's lifetime, including when
		// AddCustomerIdProfile calls OnEnable directly.
		if (_enabled)
		{
			return;
		}

		_enabled = true;
		
		if (_grid == null)
		{
			_grid = GetComponent<UIGrid>();
		}

		if (_customerLoader == null)
		{
			_customerLoader = FindObjectOfType<CustomerLoader>();
		}
		
		if (_populateMetCustomers == false)
		{
			// The list is still empty at this point, so this only hides entries that already have
			// attachments.
			AssignProfilesToGrid();
		}
		else
		{
			StartCoroutine(WaitForCustomerLoader());
		}
	}

	IEnumerator WaitForCustomerLoader()
	{
		DonePopulatingProfile = false;
		// Waits on the loader's InitializationWait before reading AllMetCustomers;
		// DonePopulatingProfile stays false until the grid and buttons are set.
		yield return _customerLoader.InitializationWait;

		foreach (var customer in _customerLoader.AllMetCustomers)
		{
			if (customer.ShouldShowCustomer)
				_customersOnGrid.Add(customer);
		}
		
		SortCharactersInOrderOfAppearance();
		AssignProfilesToGrid();
		InitializeButtons();
		DonePopulatingProfile = true;
	}

	private void OnDestroy()
	{
		Clear();
	}

	public void AddCustomerIdProfile(int customerId)
	{
		if (!_enabled) 
			OnEnable();
		
		Customer customer = null;

		// An unknown id still appends a null customer, which takes a slot and counts toward
		// paging.
		if (_customerLoader.Customers.ContainsKey(customerId))
		{
			customer = _customerLoader.Customers[customerId];
		}
		
		_customersOnGrid.Add(customer);
		
		int index = _customersOnGrid.Count - 1;
		
		// The slot comes from the list position. Example: size 6, index 8 gives page 1, entry 2,
		// written on the grid only when that page is showing.
		int pageId = index / _grid.Size;
		int entryId = index - (pageId * _grid.Size);

		if (_nextPageButton != null && _previousPageButton != null)
			SetPageButtons();

		// Slots on other pages are drawn when that page is assigned.
		if (pageId != _currentPageId)
			return;
		
		GridEntry entry = _grid.GetTransformForId(entryId).GetComponent<GridEntry>();

		if (!entry.Attached)
		{
			GameObject newEmpty = _grid.CreateEmptyAttachmentOnGridEntry(entry);
			_grid.AttachToEntry(newEmpty.transform, entry);
		}
					
		ProfileUI profileUI = entry.Attachment.GetComponent<ProfileUI>();
		profileUI.Setup(customer, null, null);
		profileUI.SetCallback(OnProfileSelectedCallback);
	}

	private void SortCharactersInOrderOfAppearance()
	{
	}

	private void AssignNextPage(UIButton button)
	{
		AssignProfilesToGrid(++_currentPageId);
		SetPageButtons();
	}
	
	private void AssignPreviousPage(UIButton button)
	{
		AssignProfilesToGrid(--_currentPageId);
		SetPageButtons();
	}
	
	private void InitializeButtons()
	{
		if (_nextPageButton != null && _previousPageButton != null)
		{
			_nextPageButton.OnPressed += AssignNextPage;
			_previousPageButton.OnPressed += AssignPreviousPage;
			SetPageButtons();
		}
	}
	
	private void SetPageButtons()
	{
		_nextPageButton.Interactable = _customersOnGrid.Count > _grid.Size * (_currentPageId + 1);
		_nextPageButton.gameObject.SetActive(_customersOnGrid.Count > _grid.Size * (_currentPageId + 1));
		
		_previousPageButton.Interactable = _currentPageId > 0;
		_previousPageButton.gameObject.SetActive(_currentPageId > 0);
	}

	/// <summary>
	/// Slot i on a page reads list index i + page * size; slots past the end of the list have their
	/// attachment hidden, not destroyed.
	/// </summary>
	private void AssignProfilesToGrid(int pageId = 0)
	{
		for (int i = 0; i < _grid.Size; i++)
		{
			GridEntry entry = _grid.GetTransformForId(i).GetComponent<GridEntry>();
			int index = i + (pageId * _grid.Size);

			if (index < _customersOnGrid.Count)
			{
				// An empty attachment is created once per entry and reused by later pages.
				if (!entry.Attached)
				{
					GameObject newEmpty = _grid.CreateEmptyAttachmentOnGridEntry(entry);
					_grid.AttachToEntry(newEmpty.transform, entry);
				}
					
				ProfileUI profileUI = entry.Attachment.GetComponent<ProfileUI>();
				profileUI.Setup(_customersOnGrid[index], null, null);
				profileUI.SetCallback(OnProfileSelectedCallback);
				if (_profileNameAutoSizeGroup != null)
				{
					_profileNameAutoSizeGroup.AddText(profileUI.GetNameText(), true);
				}
			}
			else
			{
				if (entry.Attached)
				{
					entry.Attachment.SetActive(false);
				}
			}
		}
	}

	private void OnProfileSelectedCallback(Customer customer)
	{
		OnProfileSelected?.Invoke(customer);
	}

	/// <summary>
	/// Unhooks the page buttons and empties the list; attachments already on the grid are left as
	/// they are.
	/// </summary>
	public void Clear()
	{
		DeinitializeButtons();
		_customersOnGrid.Clear();
	}
	
	public void DeinitializeButtons()
	{
		if (_nextPageButton != null && _previousPageButton != null)
		{
			_nextPageButton.OnPressed -= AssignNextPage;
			_previousPageButton.OnPressed -= AssignPreviousPage;
			SetPageButtons();
		}
	}
}
