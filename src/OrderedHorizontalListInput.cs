/*
 * Wires explicit left/right UI navigation between the Selectables found under each child of
 * _listParent, in sibling order. UpdateNavigation() rebuilds the list and then links each entry to
 * its neighbours, leaving the first with no left target and the last with no right target. The int
 * overload reads the cached list, so it relies on an earlier full rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Navigation = UnityEngine.UI.Navigation;

public class OrderedHorizontalListInput : MonoBehaviour
{
	[SerializeField] private Transform _listParent;


	// ------------
	// Internal
	// ------------
	private List<Selectable> _selectables = new();


	// ------------
	// Main Methods
	// ------------
	public void UpdateNavigation()
	{
		UpdateList();
		for (int i = 0, length = _selectables.Count; i < length; ++i)
			UpdateNavigation(i);
	}

	// -----------
	// Helpers
	// -----------
	private void UpdateList()
	{
		_selectables.Clear();
		foreach (Transform child in _listParent)
		{
			Selectable selectable = child.GetComponentInChildren<Selectable>();
			_selectables.Add(selectable);
		}
	}

	public void UpdateNavigation(int childId)
	{
		Navigation navigation = _selectables[childId].navigation;
		navigation.mode = Navigation.Mode.Explicit;

		navigation.selectOnRight = null;
		navigation.selectOnLeft = null;

		if (childId > 0)
			navigation.selectOnLeft = _selectables[childId - 1];
		if (childId < _selectables.Count - 1)
			navigation.selectOnRight = _selectables[childId + 1];

		_selectables[childId].navigation = navigation;
	}
}
