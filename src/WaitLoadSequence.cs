using System.Collections;
using UnityEngine;

/// <summary>
/// Easy and simple wait for a loadsequence
/// </summary>
public class WaitLoadSequence : MonoBehaviour, IHasLoadSequence
{
    [SerializeField]
    private float _time = 1f;
    public IEnumerator Load()
    {
        // WaitForSeconds uses scaled time, so this wait stalls while Time.timeScale is 0.
        yield return new WaitForSeconds(_time);
    }
}
