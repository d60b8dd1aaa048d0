/*
 * Timeline clip asset that, for each playable it creates, resolves the text field and Localize
 * component through the graph's exposed references and hands them, with the subtitle term, to an
 * I2LocalizeTimelineBehaviour.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

public class I2LocalizeTimelineAsset : PlayableAsset
{
    [SerializeField]
    private ExposedReference<TMP_Text> _textField = default;
    [SerializeField]
    private ExposedReference<Localize> _localize = default;
    [SerializeField]
    private LocalizedString _subtitle = null;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<I2LocalizeTimelineBehaviour>.Create(graph);
        var hb = playable.GetBehaviour();
        hb.Textfield = _textField.Resolve(graph.GetResolver());
        hb.SubtitleText = _localize.Resolve(graph.GetResolver());
        hb.Subtitle = _subtitle;

        return playable;
    }
}
