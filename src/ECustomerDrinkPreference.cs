/// <summary>
/// Lists how a customer rates a drink, Unknown being the default.
/// </summary>
public enum ECustomerDrinkPreference
{
	Unknown,
	Favourite,
	Liked,
	Disliked
}
