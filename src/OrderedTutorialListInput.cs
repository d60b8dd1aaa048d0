/*
 * DisableChildren deactivates each direct child of the serialized list parent transform.
 */
using UnityEngine;

public class OrderedTutorialListInput: MonoBehaviour
{
	#region Fields
	
	[SerializeField] private Transform _listParent;
	
	#endregion
	
	#region Methods

	public void DisableChildren()
	{
		foreach (Transform child in _listParent)
		{
			child.gameObject.SetActive(false);
		}
	}
	#endregion
}
