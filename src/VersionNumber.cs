/*
 * Writes Application.version into the attached TMP text when the component starts.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class VersionNumber : MonoBehaviour
{
    private void Start()
    {
        GetComponent<TMP_Text>().text = Application.version;
    }
}
