/*
 * Posts a randomly chosen log, warning or error to the Peldedex log. Posts come at random
 * intervals between the two range values.
 */
using UnityEngine;

using Peldedex.Logs;

public class LogSample : MonoBehaviour
{
    [SerializeField] float _minRange = 0.5f;
    [SerializeField] float _maxRange = 4.0f;

    private float _nextPost = 0;

    void Update()
    {
        if (_nextPost < Time.time)
        {
            // The integer Random.Range excludes its upper bound, so only cases 0 to 2 can occur.
            switch(Random.Range(0, 3))
            {
                case 0:
                    this.PostLog("Random log at timestamp {0}", Time.time);
                    break;

                case 1:
                    this.PostWarning("Random warning at timestamp {0}", Time.time);
                    break;

                case 2:
                    this.PostError("Random error at timestamp {0}", Time.time);
                    break;
            }

            // _nextPost starts at 0, so the first Update posts. After that, each post schedules
            // the next one between 0.5 and 4 seconds later with the default ranges.
            _nextPost = Time.time + Random.Range(_minRange, _maxRange);
        }
    }
}
