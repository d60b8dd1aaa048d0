using UnityEngine;
using Peldedex.Logs;

/// <summary>
/// This script can alter the material of an object when it's selected by a game object selectable, or when that selectable is occupied by a game object selectable occupier, or a group of selectable occupiers.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SwapMaterialOnSelected : MonoBehaviour
{
    /// <summary>
    /// Setting this applies the material at once, so set it only after Start. Start caches the
    /// renderer and overwrites this field.
    /// </summary>
    public Material DefaultMaterial
    {
        get
        {
            return _defaultMaterial;
        }
        set
        {
            _defaultMaterial = value;
            SetDefaultMaterial();
        }
    }
    /// <summary>
    /// The material we'll swap to on selected
    /// </summary>
    [SerializeField] private Material _selectedMaterial;
    /// <summary>
    /// The materail we'll swap to on unselected AND active in selection pointer group
    /// </summary>
    [SerializeField] private Material _interactionDisabledMaterial;
    /// <summary>
    /// the material we'll call default. By default the material of _target.
    /// </summary>
    private Material _defaultMaterial = null;
    /// <summary>
    /// the material this monobehaviour used to manage a swap against
    /// </summary>
    private Material _startingMaterial;
    /// <summary>
    /// The renderer of this monobehaviour, the one we're going to niggle.
    /// </summary>
    private SpriteRenderer _target;

    private GameObjectSelectableOccupier _parentManager;

    private GameObjectSelectable _currentSelectable;

    private void Start()
    {
        _target = GetComponent<SpriteRenderer>();
        // Reading .material gives this renderer its own instance. Default and starting both hold
        // that same instance.
        _defaultMaterial = _target.material;
        _startingMaterial = _target.material;
    }

    /// <summary>
    /// Link all needed events on a prefab occupier
    /// </summary>
    /// <param name="occupier"></param>
    public void LinkEvents(GameObjectSelectableOccupier occupier)
    {
        // Subscribing keeps the material tracking the occupier as it moves between selectables.
        // The direct call treats the current attachment as newly attached.
        _parentManager = occupier;
        _parentManager.OnSelectableParentChanged.AddListener(LinkEvents);
        LinkEvents(null, _parentManager.CurrentSelectableAttachment);
    }

    /// <summary>
    /// set, clear and reset, any current subscriptions between hererucks and theres
    /// </summary>
    /// <param name="oldParent"></param>
    /// <param name="newParent"></param>
    public void LinkEvents(GameObjectSelectable oldParent, GameObjectSelectable newParent)
    {
        //in case the selectable attached to this manager selectablewise unselects it, forward the void of selection.
        if (oldParent != null)
        {
            // The old listeners are removed first so the object stops reacting to the slot it
            // left.
            oldParent.OnSelectionChanged.RemoveListener(UpdateMaterial);
            oldParent.OnSelectionChangedNonInteractable.RemoveListener(UpdateMaterialNonInteractable);
            oldParent.OnOccupyChanged.RemoveListener(UpdateMaterialOccupiedChanged);
        }
        if (newParent != null)
        {
            newParent.OnSelectionChanged.AddListener(UpdateMaterial);
            newParent.OnSelectionChangedNonInteractable.AddListener(UpdateMaterialNonInteractable);
            newParent.OnOccupyChanged.AddListener(UpdateMaterialOccupiedChanged);
        }
        _currentSelectable = newParent;
        // Every re-link resets to the default, dropping any selected look carried over from the
        // previous slot.
        SetDefaultMaterial();
    }
    /// <summary>
    /// Update the material of the target renderer according to the parameter.
    /// </summary>
    /// <param name="selected"></param>
    public void UpdateMaterial(bool selected)
    {
        // A missing selected material falls back to the default rather than keeping the previous
        // one.
        if (selected && SetTargetMaterial(_selectedMaterial))
        {
            return;
        }
        SetDefaultMaterial();
    }

    public void UpdateMaterialNonInteractable(bool selected)
    {
        if (selected && SetTargetMaterial(_interactionDisabledMaterial)) {
            return;            
        }
        SetDefaultMaterial();
    }

    public void UpdateMaterialOccupiedChanged(bool selected)
    {
        // On emptying, the starting material is shown. On occupying, or with no starting material,
        // the default is shown.
        if (selected == false && SetTargetMaterial(_startingMaterial)) {
            return;
        }
        SetDefaultMaterial();
    }

    /// <summary>
    /// With no default set, this warns and leaves the renderer untouched.
    /// </summary>
    private void SetDefaultMaterial()
    {
        if (_defaultMaterial == null)
        {
            this.PostWarning("No default material assigned to SwapMaterialOnSelected on object {0}", this.name);
            return;
        }
        _target.material = _defaultMaterial;
    }

    /// <summary>
    /// Set the material of the attached renderer, unless the material is missing.
    /// </summary>
    private bool SetTargetMaterial(Material material)
    {
        if (material == null)
        {
            return false;
        }
        _target.material = material;
        return true;
    }

    private void OnDestroy()
    {
        // Unity's null check skips this when no occupier was linked or it is already destroyed.
        if (_parentManager)
        {
            _parentManager.OnSelectableParentChanged.RemoveListener(LinkEvents);
        }
        if (_currentSelectable != null)
        {
            _currentSelectable.OnSelectionChanged.RemoveListener(UpdateMaterial);
            _currentSelectable.OnSelectionChangedNonInteractable.RemoveListener(UpdateMaterialNonInteractable);
            _currentSelectable.OnOccupyChanged.RemoveListener(UpdateMaterialOccupiedChanged);
        }
    }
}
