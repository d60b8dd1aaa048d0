/*
 * Empty marker component that runs in edit mode; ParallaxLayer requires it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParallaxLayerEditorHelper : MonoBehaviour
{
}
