// Stand-in for the Dialogue System's typewriter effects: AbstractTypewriterEffect and TextMeshProTypewriterEffect (types in loop time by raising maxVisibleCharacters).
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    public abstract class AbstractTypewriterEffect : MonoBehaviour
    {
        public float charactersPerSecond = 50f;
        /// <summary>Types the text already in the field when the GameObject is enabled.</summary>
        public bool playOnEnable = true;
        public UnityEvent onBegin = new UnityEvent();
        public UnityEvent onCharacter = new UnityEvent();
        public UnityEvent onEnd = new UnityEvent();

        public abstract bool isPlaying { get; }

        /// <summary>Finishes at once: all the text becomes visible and onEnd is raised.</summary>
        public abstract void Stop();

        public abstract void StartTyping(string text, int fromIndex = 0);

        public virtual void SetSpeed(float charactersPerSecond)
        {
            this.charactersPerSecond = charactersPerSecond;
        }
    }

    /// <summary>Types a TextMeshPro text: maxVisibleCharacters rises by charactersPerSecond in dialogue time.</summary>
    public class TextMeshProTypewriterEffect : AbstractTypewriterEffect
    {
        private const int AllVisible = 99999;

        private TMP_Text m_textComponent;
        private Coroutine m_typing;
        private bool m_isPlaying;
        private int m_startRequest;

        public TMP_Text textComponent
        {
            get
            {
                if (m_textComponent == null) m_textComponent = GetComponent<TMP_Text>();
                return m_textComponent;
            }
        }

        public override bool isPlaying { get { return m_isPlaying; } }

        protected virtual void OnEnable()
        {
            if (!playOnEnable) return;
            int request = ++m_startRequest;
            StartCoroutine(PlayOnEnable(request));
        }

        /// <summary>Disabling ends the typing quietly: the text is left fully visible, without onEnd.</summary>
        protected virtual void OnDisable()
        {
            m_startRequest++;
            m_typing = null;
            if (!m_isPlaying) return;
            m_isPlaying = false;
            if (textComponent != null) textComponent.maxVisibleCharacters = AllVisible;
        }

        private IEnumerator PlayOnEnable(int request)
        {
            yield return null;
            if (request != m_startRequest || m_isPlaying || textComponent == null) yield break;
            if (!string.IsNullOrEmpty(textComponent.text)) StartTyping(textComponent.text);
        }

        public override void StartTyping(string text, int fromIndex = 0)
        {
            m_startRequest++;
            if (m_typing != null) StopCoroutine(m_typing);
            m_typing = null;
            TMP_Text tc = textComponent;
            if (tc == null) return;
            if (text != null && tc.text != text) tc.text = text;
            m_isPlaying = true;
            onBegin.Invoke();
            int total = FormattedText.StripRichText(tc.text).Length;
            if (!isActiveAndEnabled || charactersPerSecond <= 0f || fromIndex >= total)
            {
                Finish();
                return;
            }
            tc.maxVisibleCharacters = Mathf.Max(0, fromIndex);
            m_typing = StartCoroutine(Type(Mathf.Max(0, fromIndex), total));
        }

        /// <summary>
        /// This stub types at a steady rate and plays no sound. The Dialogue System's typewriter
        /// also acts on codes in the text, such as \. and \, for pauses, and can play audio clips
        /// as characters appear.
        /// </summary>
        private IEnumerator Type(int fromIndex, int total)
        {
            float progress = fromIndex;
            int visible = fromIndex;
            while (visible < total)
            {
                yield return null;
                progress += charactersPerSecond * DialogueTime.deltaTime;
                int now = Mathf.Min(total, (int)progress);
                for (int i = visible; i < now; i++) onCharacter.Invoke();
                visible = now;
                if (textComponent != null) textComponent.maxVisibleCharacters = visible;
            }
            m_typing = null;
            Finish();
        }

        public override void Stop()
        {
            if (m_typing != null) StopCoroutine(m_typing);
            m_typing = null;
            if (m_isPlaying) Finish();
        }

        private void Finish()
        {
            if (textComponent != null) textComponent.maxVisibleCharacters = AllVisible;
            m_isPlaying = false;
            onEnd.Invoke();
        }
    }
}
