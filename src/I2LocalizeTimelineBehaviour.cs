/*
 * Timeline behaviour that, on every processed frame, points the Localize component at the
 * subtitle's term and empties the text field when that term converts to a null string.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

public class I2LocalizeTimelineBehaviour : PlayableBehaviour
{
    public TMP_Text Textfield;
    public Localize SubtitleText;
    public LocalizedString Subtitle = null;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Only SubtitleText is checked; Textfield must also be assigned for the clearing branch to
        // work.
        if (SubtitleText != null)
        {
            SubtitleText.SetTerm(Subtitle.mTerm);
            if ((string)Subtitle == null)
            {
                Textfield.text = "";
            }
        }
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        base.OnPlayableDestroy(playable);
    }

    public override void OnGraphStop(Playable playable)
    {
        base.OnGraphStop(playable);
    }
}
