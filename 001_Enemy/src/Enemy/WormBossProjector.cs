using UnityEngine;

namespace Enemy
{
public class WormBossProjector : BaseUnit
{

	public PlayerMovement ourPlayer;

	void Awake()
	{
		dummyUnit = true;
		thePlayer = ourPlayer;
	}
	// Use this for initialization
	void Start () 
	{
		base.Start ();
	}

	// Update is called once per frame
	void Update () 
	{
		base.Update ();
	}
}
}
