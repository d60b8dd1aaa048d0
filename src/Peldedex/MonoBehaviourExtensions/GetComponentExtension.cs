using UnityEngine;

namespace Peldedex.MonoBehaviourExtensions
{
    /// <summary>
    /// Extension methods for fetching components a MonoBehaviour may already have been given in the
    /// inspector.
    /// </summary>
    public static class GetComponentExtension
    {
        /// <summary>
        /// Returns current when it is set (and not destroyed), otherwise this object's component of
        /// type T, or null when it has none.
        /// </summary>
        public static T GetComponentIfNull<T>(this MonoBehaviour beh, T current) where T : Component
        {
            if (current != null)
            {
                return current;
            }

            return beh.GetComponent<T>();
        }
    }
}
