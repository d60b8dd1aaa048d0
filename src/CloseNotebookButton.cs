/*
 * Closes the assigned notebook whenever the UIButton on the same GameObject is pressed,
 * subscribing in Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class CloseNotebookButton : MonoBehaviour
{
    [SerializeField] private Notebook _notebook;

    private void Awake()
    {
        GetComponent<UIButton>().OnPressed += CloseNotebook; 
    }

    private void OnDestroy()
    {
        GetComponent<UIButton>().OnPressed -= CloseNotebook;
    }

    private void CloseNotebook(UIButton button)
    {
        _notebook.Close();
    }
}
