using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Customers/Database")]
public class CustomerDatabase : ScriptableObject
{
    /// <summary>
    /// Maps a customer id to its customer asset reference.
    /// </summary>
    public IndexToCustomerAssetReferenceDictionary Objects;
}
