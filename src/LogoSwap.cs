/*
 * For language codes "zh" and "ja", swaps this Image's sprite for a logo loaded through
 * Addressables; for any other code it puts back the starting sprite. Awake stores that sprite,
 * subscribes to language changes and applies the current language once. Each load keeps its handle
 * alive so the shown sprite stays valid, and OnDestroy releases the last kept handle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LogoSwap : MonoBehaviour
{
    [SerializeField] private AssetReferenceT<Sprite> _chineseLogo = null;
    [SerializeField] private AssetReferenceT<Sprite> _japaneseLogo = null;

    private Image _linkedImage = null;
    private Sprite _startingSprite = null;
    /// <summary>
    /// The default handle is invalid until a load finishes, and the IsValid checks rely on that.
    /// </summary>
    private AsyncOperationHandle<Sprite> _loadedHandle;

    private void Awake()
    {
        _linkedImage = GetComponent<Image>();
        _startingSprite = _linkedImage.sprite;

        SettingsManager.OnLanguageChanged += SwapImage;

        SwapImage();
    }

    private void OnDestroy()
    {
        SettingsManager.OnLanguageChanged -= SwapImage;

        if (_loadedHandle.IsValid())
        {
            Addressables.Release(_loadedHandle);
        }
    }

    void SwapImage()
    {
        if (I2.Loc.LocalizationManager.CurrentLanguageCode == "zh")
        {
            CoroutineAssistant.AssistCoroutine(LoadImage(_chineseLogo));
            return;
        }
        else if (I2.Loc.LocalizationManager.CurrentLanguageCode == "ja")
        {
            CoroutineAssistant.AssistCoroutine(LoadImage(_japaneseLogo));
            return;
        }

        // The last loaded logo's handle stays held until the next load or until destruction.
        _linkedImage.sprite = _startingSprite;
    }

    IEnumerator LoadImage(AssetReferenceT<Sprite> toLoad)
    {
        AsyncOperationHandle<Sprite> spriteLoader = Addressables.LoadAssetAsync<Sprite>(toLoad);

        yield return spriteLoader;

        _linkedImage.sprite = spriteLoader.Result;

        // The handle is kept while its Result is shown, and the previously kept handle is released.
        if (_loadedHandle.IsValid())
        {
            Addressables.Release(_loadedHandle);
        }
        _loadedHandle = spriteLoader;

        yield break;
    }
}
