using UnityEngine;
using Steamworks;

namespace ZenraVik {
public class User
{
	public User()
		{
		}

	string Platform_GetName ()
		{
		var name = "unknown";
		if (SteamManager.Initialized)
			{
			name = Steamworks.SteamFriends.GetPersonaName();
            }
		return name;
		}

    void Platform_Start ()
	{
	}


    void Platform_Update()
    {
    }

    static User Platform_GetDefaultUser()
	{
		return new User();
	}

    static void Platform_InstallCallbacks()
        {
        }

    static void Platform_RemoveCallbacks()
        {
        }

    public static bool Platform_HaveUsersChanged()
   	    {
        return false;
		}
		
	public static User Create ()
		{
		User newUser = null;
		
		#if UNITY_STANDALONE		
		newUser = new User();		
		#endif   
		     		
		return newUser;
		}
	
	public string GetName ()
		{
		if (ZenraVik.Platform.IsDemoMode())
		    {
            return ZenraVik.Platform.GetDemoUsername();
		    }
		else
		    {
            return Platform_GetName();		    
		    }
		}
		
    public void Start()
     	{
    	Platform_Start();
    	}

    public void Update()
     	{
    	Platform_Update();
    	}		

    public void GUIDisplay(Rect area)
    	{  
        GUI.Box(area, new GUIContent());
        GUIStyle gs = new GUIStyle();
    	gs.fontSize = 13;
        gs.normal.textColor = new Color(1f, 1f, 0.8f);
     	gs.alignment = TextAnchor.MiddleCenter;
    	GUI.Label(area,"Username: " + GetName(),gs);	
    	}

	public static User GetDefaultUserIfPresent()
		{
		return Platform_GetDefaultUser();
		}
		
	public static void InstallCallbacks()
		{
		Platform_InstallCallbacks();
		}
}
}
