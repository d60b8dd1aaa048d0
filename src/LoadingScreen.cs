/*
 * Keeps one persistent loading screen that callers open and close through static methods,
 * recording each open against its owner object. The first open since the screen was last closed
 * fires _onOpen and activates _parent. The screen stays open until every recorded owner has
 * closed, at which point _onClose fires. Progress, text and day or night art are forwarded to the
 * single instance, and each static entry point logs and returns when no instance exists.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Peldedex.Logs;

/// <summary>
/// Loadingscreen which gets used during loading scene to hide the game
/// </summary>
public class LoadingScreen : MonoBehaviour
{
   private static LoadingScreen _instance = null;
   /// <summary>
   /// Gets one entry per Open call, so duplicates are kept: after Open(A), Open(A), Open(B) the
   /// list is [A, A, B], and Close(A) leaves [A, B] with the screen still open.
   /// </summary>
   private readonly List<Object> _owners = new List<Object>();

   [SerializeField]
   private GameObject _parent;
   [SerializeField] 
   private Image _progressFillImage;
   [SerializeField] 
   private Image _barBackground;
   [SerializeField] 
   private Sprite _dayVersion;
   [SerializeField] 
   private Sprite _nightVersion;
   [SerializeField]
   private Localize _progressText;
   [SerializeField]
   private CanvasGroup _canvasGroup;
   [SerializeField] 
   private UnityEvent _onOpen;
   [SerializeField]
   private UnityEvent _onClose;
   [SerializeField] 
   private UnityEvent<float> _onUpdateProgress;
   [SerializeField]
   private UnityEvent _onResetProgress;
   
   /// <summary>
   /// Static so that IsOpen can be read without an instance; Awake on the surviving instance resets
   /// it to false.
   /// </summary>
   private static bool _isOpen;
   public static bool IsOpen => _isOpen;
   /// <summary>
   /// True only when the canvas group's alpha is about 1, so it reads false during a fade in or
   /// out.
   /// </summary>
   public static bool IsVisible => Mathf.Approximately(_instance._canvasGroup.alpha, 1f);

   private void Awake()
   {
      if (_instance == null)
      {
         _instance = this;
         DontDestroyOnLoad(this);
         
         // Starts hidden, with zero alpha, inactive content and a closed state.
         _canvasGroup.alpha = 0;
         _parent.SetActive(false);
         _isOpen = false;
      }
      else
      {
         Log.PostWarning("Another loadingscreen is already present in the scene, destroying this game object ({0})", gameObject.name);
         Destroy(gameObject);
      }
   }

   private void OnDestroy()
   {
      if (_instance == this)
      {
         _instance = null;
      }
   }

   public static void Open(Object owner, bool resetProgress = true)
   {
      if (_instance == null)
      {
         Log.PostLog("No instance of loading screen is available, not opening loading screen.");
         return;
      }
      
      _instance.OpenInternal(owner, resetProgress);
   }

   private void OpenInternal(Object owner, bool resetProgress)
   {
      _owners.Add(owner);

      if (resetProgress)
      {
         _onResetProgress?.Invoke();
      }
      
      // _onOpen fires only on the change from closed to open, while later owners can still reset
      // progress.
      if (!_isOpen)
      {
         _onOpen?.Invoke();
      }
      
      _isOpen = true;
      _parent.SetActive(true);
   }

   public static bool IsOnlyOwner(Object owner)
   {
      if (_instance == null)
      {
         Log.PostLog("No instance of loading screen is available, can't check for owner.");
         return false;
      }
      
      return _instance.IsOnlyOwnerInternal(owner);
   }

   private bool IsOnlyOwnerInternal(Object owner)
   {
      // Requires exactly one entry, so an owner that opened twice gives [A, A] and returns false.
      return _owners.Count == 1 && _owners[0] == owner;
   }

   public static void Close(Object owner)
   {
      if (_instance == null)
      {
         Log.PostLog("No instance of loading screen is available, can't close and it probably didn't open");
         return;
      }
      
      _instance.CloseInternal(owner);
   }
   
   private void CloseInternal(Object owner)
   {
      // Unknown owners are ignored, and List.Remove drops only the first matching entry.
      if(!_owners.Contains(owner)) return;
      
      _owners.Remove(owner);

      if (_owners.Count <= 0)
      {
         if (_isOpen)
         {
            _onClose?.Invoke();
         }
         
         // Closing clears _isOpen and fires _onClose but leaves _parent active.
         _isOpen = false;
      }
   }

   public static void SetLoadingBarProgress(float progress)
   {
      if (_instance == null)
      {
         Log.PostLog("No instance of loading screen is available, can't set progress and it probably didn't open");
         return;
      }
      
      _instance._onUpdateProgress?.Invoke(progress);
   }

   public static void SetLoadingBarText(LocalizedString text)
   {
      if (_instance == null)
      {
         Log.PostLog("No instance of loading screen is available, can't set progress text and it probably didn't open");
         return;
      }
      
      _instance._progressText.SetTerm(text.mTerm);
   }
   
   public static void UseNightVersion(bool nightVersion)
   {
      if (_instance == null)
      {
         Log.PostLog("No instance of loading screen is available, can't set progress text and it probably didn't open");
         return;
      }
      
      _instance.UseNightVersionInternal(nightVersion);
   }

   public void UseNightVersionInternal(bool nightVersion)
   {
      if (_barBackground == null)
      {
         return;
      }
      
      if (nightVersion)
      {
         _barBackground.sprite = _nightVersion;
         return;
      }
      
      _barBackground.sprite = _dayVersion;
   }
}
