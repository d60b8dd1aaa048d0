/*
 * Fades an image in and out with DOTween. It turns its own GameObject on before fading in and off
 * once fading out has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CustomerSeatingFade : MonoBehaviour
{
    public Image FadeIOImage => _fadeIOImage;
    [SerializeField] Image _fadeIOImage;
    [SerializeField] float _fadeInDuration = 0.5f;
    [SerializeField] float _fadeOutDuration = 1f;

    public float FadeInDuration => _fadeInDuration;
    public float FadeOutDuration => _fadeInDuration;
    /// <summary>
    /// The duration DoFadeOut actually tweens over.
    /// </summary>
    public float RealFadeOutDuration => _fadeOutDuration;

    public void DoFadeIn()
    {
        gameObject.SetActive(true);
        _fadeIOImage.DOFade(1, _fadeInDuration);
    }

    public void DoFadeOut()
    {
        // Deactivation happens only in OnComplete, so the object stays active while the image
        // fades to 0. A tween killed before finishing leaves it active.
        _fadeIOImage.DOFade(0, _fadeOutDuration).OnComplete(() => gameObject.SetActive(false));
    }
}
