using UnityEngine;

/// <summary>
/// The singleton for the different gamemodes
/// </summary>
public class GamemodeChanger : MonoBehaviour
{
	public delegate void ChangedGamemodeEvent(EScenetype oldGamemode, EScenetype newGamemode);

	public ChangedGamemodeEvent OnChangedGamemode;
	private static GamemodeChanger _instance;
	private EScenetype _currentGamemode;

	public static GamemodeChanger Instance
	{
		get { return _instance; }
	}

	public EScenetype CurrentGamemode
	{
		get { return _currentGamemode; }
	}
	
	private void Awake()
	{
		//Only the first instance is kept, any other one is destroyed
		if(_instance == null)
		{
			_instance = this;
		}
		else
		{
			// Destroys only this component; the GameObject remains.
			Destroy(this);
		}
	}

	private void Start()
	{
		// The first change reports the enum's default value as the old mode.
		ChangeGamemode(EScenetype.Dialogue);
	}

	/// <summary>
	/// Change the gamemode
	/// </summary>
	public void ChangeGamemode(EScenetype gamemode)
	{
		EScenetype oldGamemode = _currentGamemode;

		_currentGamemode = gamemode;

		OnChangedGamemode?.Invoke(oldGamemode, _currentGamemode);
	}
}
