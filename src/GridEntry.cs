/*
 * Grid slot that counts as attached whenever its Attachment reference is set.
 */
using UnityEngine;

public class GridEntry : MonoBehaviour
{
    public GridEntryAttachmentEvent OnAttach;

    public GameObject Attachment;
    public bool Attached => Attachment != null;
    public delegate void GridEntryAttachmentEvent(Transform attachment);
}
