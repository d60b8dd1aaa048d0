/*
 * Keeps the loading screen open from start until the customer saver's initialization wait
 * completes.
 */
using System.Collections;
using UnityEngine;

public class CustomerSaverWaiter : MonoBehaviour
{
    [SerializeField] private CustomerSaver _customerSaver;
    
    private IEnumerator Start()
    {
        LoadingScreen.Open(this, false);
        yield return _customerSaver.InitializationWait;
        LoadingScreen.Close(this);
    }
}
