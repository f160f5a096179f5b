/*
 * Shows or hides scene objects according to the chosen player count. Start collects every
 * PlayerDesignation and MultiplayerSwitch in the scene, and the first Update applies the states
 * once. SetOnePlayer or SetTwoPlayer must therefore run before that first Update for the choice to
 * take effect. PlayerDesignation objects stay active when their number is at most maxPlayer.
 * MultiplayerSwitch objects follow their actionOnChildren setting.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Player/PlayerManager")]
public class PlayerManager : MonoBehaviour 
{
	public PlayerNumber maxPlayer;

	private PlayerDesignation [] playerArray;
	private MultiplayerSwitch [] multiplayerSwitches;

    private bool statesSet = false;

	public void SetOnePlayer(GameObject target)
		{
		maxPlayer = PlayerNumber.playerOne;

		}
		
	public void SetTwoPlayer(GameObject target)
		{
        maxPlayer = PlayerNumber.playerTwo;		
        }

	void Start ()
		{
		// FindObjectsOfType returns only active objects, so anything already inactive at Start is
		// never toggled by this manager.
		playerArray = FindObjectsOfType(typeof(PlayerDesignation)) as PlayerDesignation[];
        multiplayerSwitches = FindObjectsOfType(typeof(MultiplayerSwitch)) as MultiplayerSwitch[];		
		}

    void SetStates()
        {
		if (playerArray != null)
			{
		    foreach (var pd in playerArray)
			    {
                // The enum comparison uses the underlying values, so an object stays active when
                // its player number does not exceed maxPlayer.
                pd.transform.gameObject.SetActive(pd.GetPlayerID() <= maxPlayer);
                }
			}

		if (multiplayerSwitches != null)
			{
			// Only playerTwo counts as multiplayer; any other maxPlayer value takes the
			// single-player branch.
			bool mplayer = (maxPlayer == PlayerNumber.playerTwo);
		    foreach (var pd in multiplayerSwitches)
			    {
			    var obj = pd.transform.gameObject;
			    if (mplayer)
					{
			        if (pd.actionOnChildren == MultiplayerSwitch.MultiplayerAction.disabledForMultiplayer)
						{
				        // CurrentMode caches the last applied state, so SetActive is called only
				        // when the state changes; a switch still at notSet is always set.
				        if (pd.CurrentMode != MultiplayerSwitch.MultiplayerMode.disabled) 
						    {
           	                obj.SetActive(false);
						    pd.CurrentMode = MultiplayerSwitch.MultiplayerMode.disabled;
				    		}
			        	}
			        else
					    {
				          if (pd.CurrentMode != MultiplayerSwitch.MultiplayerMode.enabled)
						      {
						      obj.SetActive(true);
						      
						      pd.CurrentMode = MultiplayerSwitch.MultiplayerMode.enabled;
						      }
				        }
					}
				else
					{
			        // Single-player reverses the rule: disabledForMultiplayer objects are enabled
			        // and enabledForMultiplayer objects are disabled.
			        if (pd.actionOnChildren == MultiplayerSwitch.MultiplayerAction.disabledForMultiplayer)
						{
				        if (pd.CurrentMode != MultiplayerSwitch.MultiplayerMode.enabled)
						    {
	                        obj.SetActive(true);
						    pd.CurrentMode = MultiplayerSwitch.MultiplayerMode.enabled;
    						}
						}
			        else
						{
				        if (pd.CurrentMode != MultiplayerSwitch.MultiplayerMode.disabled)
			                {
						    obj.SetActive(false);
						    pd.CurrentMode = MultiplayerSwitch.MultiplayerMode.disabled;
						    }
						}
					
			        }
				}
			}
        }

	void Update ()
		{
		// Runs only once, after every Start has filled the arrays; changing maxPlayer afterwards
		// does not reapply states.
		if (!statesSet) 
			{
			SetStates();
			statesSet = true;
			}
		}
}
