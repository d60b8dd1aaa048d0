/*
 * ScriptableObject asset describing one clue: localized name and description, a type, a large
 * image and a linked customer id. Values are set in the inspector, while Id is serialized but
 * hidden there.
 */
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Clues/Clue")]
public class Clue : ScriptableObject
{
    [SerializeField]
    private LocalizedString _name;

    [SerializeField]
    private LocalizedString _description;

    public LocalizedString Name { get { return _name; } }
    public LocalizedString Description { get { return _description; } }

    [field: SerializeField]
    [field: HideInInspector]
    public int Id { get; private set; } = -1;

    [SerializeField]
    private EClueType _type;
    public EClueType Type { get { return _type; } }

    [SerializeField]
    private Sprite _bigImage;
    public Sprite BigImage { get { return _bigImage; } }

    [SerializeField]
    [Customer]
    private int _linkedCustomer = -1;
    public int LinkedCustomerId { get { return _linkedCustomer; } }
}
