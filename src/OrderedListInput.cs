using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Navigation = UnityEngine.UI.Navigation;

/// <summary>
/// Links the active children of a list top to bottom in sibling order with explicit navigation.
/// </summary>
public class OrderedListInput : MonoBehaviour
{
	[SerializeField] private Transform _listParent;


	// ------------
	// Internal
	// ------------
	private List<Selectable> _selectables = new();

	public void OrderChildren(Func<Transform, Transform, bool> orderCalculation)
	{
		// Insertion-style sort on siblings: when a pair is out of order the child moves up and i
		// steps back to recheck it, but never below index 1.
		for (int i = 1, length = _listParent.childCount; i < length && i > 0; ++i)
		{
			// Equal neighbours stay as they are, so the sort always ends.
			if (orderCalculation.Invoke(_listParent.GetChild(i), _listParent.GetChild(i - 1)) ||
				!orderCalculation.Invoke(_listParent.GetChild(i - 1), _listParent.GetChild(i)))
				continue;

			_listParent.GetChild(i).SetSiblingIndex(i - 1);
			i = Math.Max(0, i - 2);
		}
	}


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
			// Hidden rows are skipped so navigation jumps over them.
			if (!child.gameObject.activeInHierarchy)
				continue;

			Selectable selectable = child.GetComponentInChildren<Selectable>();
			_selectables.Add(selectable);
		}
	}

	public void UpdateNavigation(int childId)
	{
		Navigation navigation = _selectables[childId].navigation;
		navigation.mode = Navigation.Mode.Explicit;

		navigation.selectOnUp = null;
		navigation.selectOnDown = null;

		// First and last items have no up or down target, so navigation does not wrap.
		if (childId > 0)
			navigation.selectOnUp = _selectables[childId - 1];
		if (childId < _selectables.Count - 1)
			navigation.selectOnDown = _selectables[childId + 1];

		_selectables[childId].navigation = navigation;
	}
}
