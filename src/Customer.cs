using System;
using System.Collections.Generic;
using I2.Loc;
using PixelCrushers.CustomEnum;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A customer's authored data (identity, sprites, seats, thresholds, drink affection, clues) and,
/// on the copy CustomerLoader instantiates, the day's state (seat, mood, actions, affection,
/// alcohol, served drink). Rules the callers leave open, taken at their plainest:
/// - Each change event is raised only when the value changes, and before the new value is stored,
///   so a listener still reads the old value from the customer (ActiveCustomerEvents and
///   DialogueCustomerDetails rely on this).
/// - Affection and mood live in SaveData, so they are saved with the customer; affection stays
///   within 0..MaximumAffection. OnCurrentAffectionChanged passes the stored (clamped) value and
///   the change that was asked for, which is why AffectionEffectSpawner checks both.
/// - Intoxication tiers: 0 below AlcoholSoberThreshold (sober), 1 from it (tipsy), 2 from
///   AlcoholTipsyThreshold (drunk), 3 from AlcoholDrunkThreshold (wasted), as
///   IntoxicationEffectSpawner picks its effects. IsTipsy, IsDrunk and IsWasted are exactly tiers
///   1, 2 and 3.
/// - Affection tier is the number of affection tier thresholds the affection has reached (0..3).
/// - A served drink adds its alcohol, rounded, even when ruined; only a good drink adds the
///   AffectionGain listed for its recipe in RecipeAffection.
/// - The displayed name is the entry of the displayed names at the index Lua sets, or the true
///   name when there is no such entry.
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObject/Customers/Customer")]
public class Customer : ScriptableObject
{
    public delegate void CustomerBoolEvent(Customer customer, bool newValue);
    public delegate void CustomerIntEvent(Customer customer, int newVal);
    public delegate void CustomerAffectionEvent(Customer customer, int newVal, int valueChanged);
    public delegate void CustomerNameEvent(Customer customer, LocalizedString newName);

    public event CustomerBoolEvent OnMoodChanged;
    public event CustomerIntEvent OnCurrentAlcoholChanged;
    public event CustomerIntEvent OnCurrentActionsChanged;
    public event CustomerAffectionEvent OnCurrentAffectionChanged;
    public event CustomerNameEvent OnDisplayNameChanged;

    /// <summary>
    /// What CustomerSaver keeps of a customer between sessions.
    /// </summary>
    [Serializable]
    public class CustomerData
    {
        public int CustomerID;
        public int CustomerAffection;
        public bool BadMood;
        public List<int> FoundDrinkIds = new List<int>();
        public bool ShouldCountForAchievement = true;

        public CustomerData(int customerId)
        {
            CustomerID = customerId;
        }

        /// <summary>
        /// For the save system's deserializer.
        /// </summary>
        private CustomerData()
        {
        }
    }

    [Header("Identity")]
    /// <summary>
    /// Matches this customer's key in the CustomerDatabase; -1 until one is assigned.
    /// </summary>
    [SerializeField] private int _customerID = -1;
    /// <summary>
    /// The name without spaces, as the dialogue database names the actor and the dialogue paths use.
    /// </summary>
    [SerializeField] private string _customerNameID = string.Empty;
    [SerializeField] private LocalizedString _trueName;
    [SerializeField] private List<LocalizedString> _displayedNames = new List<LocalizedString>();
    [SerializeField] private string _firstName = string.Empty;
    [SerializeField] private string _lastName = string.Empty;
    [SerializeField] private LocalizedString _backgroundInfo;
    [SerializeField] private Color _dialogueLogColour = Color.white;
    [SerializeField] private ETrack _defaultMusicTrack = ETrack.Cafe;
    [SerializeField] private bool _shouldShowCustomer = true;
    [SerializeField] private bool _shouldSaveCustomer = true;

    [Header("Sprites")]
    [SerializeField] private AssetReferenceSprite _profileSprite = null;
    [SerializeField] private AssetReferenceSprite _suspectProfileSprite = null;
    [SerializeField] private AssetReferenceSprite _indicatorSprite = null;
    [SerializeField] private AssetReferenceSprite _saveSprite = null;
    [SerializeField] private SeatToSpriteDictionary _seatingSprites = new SeatToSpriteDictionary();
    [SerializeField] private ExpressionToSpriteDictionary _talkingSprites = new ExpressionToSpriteDictionary();

    [Header("Seating")]
    [SerializeField] private ESeat _seat = ESeat.DefaultSeat;
    [SerializeField] private bool _isMultiConvo = false;
    [SerializeField] private bool _isEavesConvo = false;
    [SerializeField] private TalkingSeatToCustomerIDDictionary _multiConvoCustomers = new TalkingSeatToCustomerIDDictionary();
    [SerializeField] private bool _hasInfiniteActions = false;

    [Header("Affection")]
    [SerializeField] private int _maximumAffection = 100;
    /// <summary>
    /// Ascending; reaching the n-th value puts the customer in affection tier n.
    /// </summary>
    [SerializeField] private List<int> _affectionTierThresholds = new List<int> { 25, 50, 75 };
    [SerializeField] private List<AffectionPerRecipe> _recipeAffection = new List<AffectionPerRecipe>();

    [Header("Intoxication")]
    [SerializeField] private int _alcoholSoberThreshold = 3;
    [SerializeField] private int _alcoholTipsyThreshold = 6;
    [SerializeField] private int _alcoholDrunkThreshold = 9;

    [Header("Clues")]
    [SerializeField, Clue] private List<int> _softClueIds = new List<int>();
    [SerializeField, Clue] private List<int> _caseClueIds = new List<int>();

    private CustomerData _saveData;
    private int _displayedNameIndex = 0;
    private int _actionCount = int.MinValue;
    private int _currentAlcoholLevel = 0;
    private Dictionary<ESeat, Sprite> _loadedSeatingSprites = new Dictionary<ESeat, Sprite>();
    private Dictionary<EExpression, Sprite> _loadedTalkingSprites = new Dictionary<EExpression, Sprite>();

    public int CustomerID => _customerID;
    public string CustomerNameID => _customerNameID;
    public LocalizedString TrueName => _trueName;
    public LocalizedString DisplayedName => GetDisplayedNameAt(_displayedNameIndex);
    public string FirstName => _firstName;
    public string LastName => _lastName;
    public LocalizedString BackgroundInfo => _backgroundInfo;
    public Color DialogueLogColour => _dialogueLogColour;
    public ETrack DefaultMusicTrack => _defaultMusicTrack;
    public bool ShouldShowCustomer => _shouldShowCustomer;
    public bool ShouldSaveCustomer => _shouldSaveCustomer;

    public AssetReferenceSprite ProfileSprite => _profileSprite;
    public AssetReferenceSprite SuspectProfileSprite => _suspectProfileSprite;
    public AssetReferenceSprite IndicatorSprite => _indicatorSprite;
    public AssetReferenceSprite SaveSprite => _saveSprite;
    public SeatToSpriteDictionary SeatingSprites => _seatingSprites;
    public ExpressionToSpriteDictionary TalkingSprites => _talkingSprites;

    /// <summary>
    /// Loaded by CustomerLoader, which also releases them.
    /// </summary>
    public Sprite LoadedProfileSprite { get; set; }
    public Sprite LoadedSuspectProfileSprite { get; set; }
    public Dictionary<ESeat, Sprite> LoadedSeatingSprites => _loadedSeatingSprites;
    public Dictionary<EExpression, Sprite> LoadedTalkingSprites => _loadedTalkingSprites;

    /// <summary>
    /// The loaded seating sprite for the current seat, or null while it is not loaded.
    /// </summary>
    public Sprite CurrentSeatingSprite => _loadedSeatingSprites.TryGetValue(CurrentSeat, out Sprite sprite) ? sprite : null;

    /// <summary>
    /// The customer's own seat; CurrentSeat is where the day put them.
    /// </summary>
    public ESeat Seat => _seat;
    public ESeat CurrentSeat { get; set; } = ESeat.DefaultSeat;
    public bool IsMultiConvo => _isMultiConvo;
    public bool IsEavesConvo => _isEavesConvo;
    public TalkingSeatToCustomerIDDictionary MultiConvoCustomers => _multiConvoCustomers;
    public bool HasInfiniteActions => _hasInfiniteActions;

    public bool CanBeSpokenTo { get; set; } = true;
    public bool Served { get; set; }
    public bool Ruined { get; set; }
    /// <summary>
    /// int.MinValue while no drink has been served.
    /// </summary>
    public int DrinkID { get; set; } = int.MinValue;

    public CustomerData SaveData
    {
        get
        {
            if (_saveData == null)
            {
                _saveData = new CustomerData(_customerID);
            }
            return _saveData;
        }
        set { _saveData = value; }
    }

    /// <summary>
    /// int.MinValue while the count has not been set for this day.
    /// </summary>
    public int ActionCount
    {
        get => _actionCount;
        set
        {
            if (value == _actionCount)
            {
                return;
            }

            OnCurrentActionsChanged?.Invoke(this, value);
            _actionCount = value;
        }
    }

    public bool BadMood
    {
        get => SaveData.BadMood;
        set
        {
            if (value == SaveData.BadMood)
            {
                return;
            }

            OnMoodChanged?.Invoke(this, value);
            SaveData.BadMood = value;
        }
    }

    public int MaximumAffection => _maximumAffection;

    public int CurrentAffection
    {
        get => SaveData.CustomerAffection;
        set
        {
            int oldAffection = SaveData.CustomerAffection;
            if (value == oldAffection)
            {
                return;
            }

            int newAffection = Mathf.Clamp(value, 0, _maximumAffection);
            OnCurrentAffectionChanged?.Invoke(this, newAffection, value - oldAffection);
            SaveData.CustomerAffection = newAffection;
        }
    }

    public int CurrentAffectionTier => GetAffectionTierFor(CurrentAffection);

    public int CurrentAlcoholLevel
    {
        get => _currentAlcoholLevel;
        set
        {
            if (value == _currentAlcoholLevel)
            {
                return;
            }

            OnCurrentAlcoholChanged?.Invoke(this, value);
            _currentAlcoholLevel = value;
        }
    }

    public int AlcoholSoberThreshold => _alcoholSoberThreshold;
    public int AlcoholTipsyThreshold => _alcoholTipsyThreshold;
    public int AlcoholDrunkThreshold => _alcoholDrunkThreshold;

    public bool IsTipsy => GetIntoxicationTierFor(_currentAlcoholLevel) == 1;
    public bool IsDrunk => GetIntoxicationTierFor(_currentAlcoholLevel) == 2;
    public bool IsWasted => GetIntoxicationTierFor(_currentAlcoholLevel) == 3;

    public IEnumerable<AffectionPerRecipe> RecipeAffection => _recipeAffection;
    public IEnumerable<int> SoftClueIds => _softClueIds;
    public List<int> CaseClueIds => _caseClueIds;

    public int GetAffectionTierFor(int affection)
    {
        int tier = 0;
        foreach (int threshold in _affectionTierThresholds)
        {
            if (affection >= threshold)
            {
                tier++;
            }
        }
        return tier;
    }

    public int GetIntoxicationTierFor(int alcoholLevel)
    {
        if (alcoholLevel >= _alcoholDrunkThreshold)
        {
            return 3;
        }
        if (alcoholLevel >= _alcoholTipsyThreshold)
        {
            return 2;
        }
        if (alcoholLevel >= _alcoholSoberThreshold)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The sober, tipsy and drunk thresholds as text, in that order, for the intoxication tooltip.
    /// </summary>
    public List<string> GetIntoxicationThresholds()
    {
        return new List<string>
        {
            _alcoholSoberThreshold.ToString(),
            _alcoholTipsyThreshold.ToString(),
            _alcoholDrunkThreshold.ToString()
        };
    }

    public void ApplyRecipeValues(DrinkRecipe drink, bool ruined)
    {
        CurrentAlcoholLevel += Mathf.RoundToInt(drink.Alcohol);

        if (ruined)
        {
            return;
        }

        foreach (AffectionPerRecipe affection in _recipeAffection)
        {
            if (affection.RecipeID == drink.ID)
            {
                CurrentAffection += affection.AffectionGain;
                return;
            }
        }
    }

    /// <summary>
    /// Restores the state of a conversation that was saved while it ran. A saved drink id means the
    /// customer had been served; an unset action count leaves the day's count as it is.
    /// </summary>
    public void SetupActiveCustomer(ActiveCustomerData activeCustomerData)
    {
        BadMood = activeCustomerData.BadMood;
        CurrentAlcoholLevel = activeCustomerData.CurrentAlcoholLevel;
        if (activeCustomerData.CurrentAction != int.MinValue)
        {
            ActionCount = activeCustomerData.CurrentAction;
        }
        DrinkID = activeCustomerData.DrinkID;
        Ruined = activeCustomerData.RuinedDrink;
        Served = activeCustomerData.DrinkID != int.MinValue;
        CurrentSeat = activeCustomerData.SeatNumber;
    }

    public void SetDisplayedNameIndex(int nameIndex)
    {
        if (nameIndex == _displayedNameIndex)
        {
            return;
        }

        OnDisplayNameChanged?.Invoke(this, GetDisplayedNameAt(nameIndex));
        _displayedNameIndex = nameIndex;
    }

    private LocalizedString GetDisplayedNameAt(int nameIndex)
    {
        if (nameIndex >= 0 && nameIndex < _displayedNames.Count)
        {
            return _displayedNames[nameIndex];
        }
        return _trueName;
    }
}
