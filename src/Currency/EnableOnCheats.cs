/*
 * Destroys its own GameObject, with any children, as soon as it awakens.
 */
namespace Currency
{
    using UnityEngine;

    public class EnableOnCheats : MonoBehaviour
    {
        private void Awake()
        {
            Destroy(this.gameObject);
        }
    }
}
