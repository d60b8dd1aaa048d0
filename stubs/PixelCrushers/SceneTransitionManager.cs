// Stand-in for PixelCrushers.SceneTransitionManager: the coroutines the Save System runs around a scene load.
using System.Collections;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>
    /// SaveSystem runs LeaveScene(sceneName) before it loads a scene, calls OnLoading while the load
    /// runs, and runs EnterScene once the scene is loaded and the saved data applied.
    /// </summary>
    public class SceneTransitionManager : MonoBehaviour
    {
        public virtual IEnumerator LeaveScene()
        {
            yield break;
        }

        /// <summary>The project's addition: leaving for a named scene. By default the same as LeaveScene().</summary>
        public virtual IEnumerator LeaveScene(string sceneName)
        {
            return LeaveScene();
        }

        /// <summary>Called each frame while the scene loads, with the load's progress (0-1).</summary>
        public virtual void OnLoading(float progress)
        {
        }

        public virtual IEnumerator EnterScene()
        {
            yield break;
        }
    }
}
