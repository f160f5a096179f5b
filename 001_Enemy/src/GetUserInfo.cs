/*
 * Looks up a Steam user's persona name through one shared instance that allows a single pending
 * request at a time. GetName asks Steam for the user's information. If Steam reports the data is
 * already held, the name is read at once; otherwise the returned request object is stored as the
 * active request. The persona-change callback registered in the constructor later fills that same
 * object's name when Steam reports the matching ID, then clears the active request so the next
 * GetName can start. Callers keep the returned object and poll its name field, which stays null
 * until filled.
 */
using UnityEngine;
using ZenraVik;

using Steamworks;

public class GetUserInfo
{

	private static GetUserInfo tInstance;
    private NameRequestObj activeRequest;

    protected static Callback<PersonaStateChange_t> m_PersonaStateChange;

	/// <summary>
	/// Registers the persona-change callback only when Steam is initialised, and only once across
	/// instances because m_PersonaStateChange is static; the delegate is kept in the static gl
	/// field.
	/// </summary>
	GetUserInfo()
		{
		if (SteamManager.Initialized)
			{
			if (m_PersonaStateChange == null)
				{
		        if (gl == null)
					{
					gl = OnPersonaStateChange;
		            }
		        m_PersonaStateChange = Callback<PersonaStateChange_t>.Create(gl);
				}
			}	
		}

	public NameRequestObj ActiveRequest
		{
		set
			{
			activeRequest = value;	
		    }
		get
			{
			return activeRequest;	
		    }
		}

    public bool IsBusy
		{
		get
			{
			return(activeRequest!=null);	
			}
	    }

	/// <summary>
	/// Lazily creates the single shared instance, so its constructor runs on the first call from
	/// either GetName or the callback.
	/// </summary>
	private static GetUserInfo Get()
		{
		if (tInstance == null)
			{
			tInstance = new GetUserInfo();
	        }
        return tInstance;
    	}

	/// <summary>
	/// Returns null while another request is pending, so callers must retry later; for example, a
	/// second GetName before the first callback arrives gets null.
	/// </summary>
	public static NameRequestObj GetName(ulong id)
	    {
		NameRequestObj nro = null;
		
		var session = GetUserInfo.Get();

		if (session != null && !session.IsBusy)
			{
			nro = new NameRequestObj(id);


			const bool requireNameOnly = true;

            // With requireNameOnly true only the name is requested. A false result means Steam
            // already has the data, so the name is read immediately and no callback wait is set
            // up.
            var result = SteamFriends.RequestUserInformation (new CSteamID(id), requireNameOnly);
            if (!result) 
				{
				nro.name = SteamFriends.GetFriendPersonaName (new CSteamID (id));
				nro.error = 0;
				session.ActiveRequest = null;
				}
			else
				{	
                ZenraVik.Platform.Log(string.Format("Requested data for persona ID: {0}",id));								
    			session.ActiveRequest = nro;
		        }
			}
	    		
		return nro;
	    }

    /// <summary>
    /// Static delegate passed to Callback.Create, assigned once in the constructor.
    /// </summary>
    private static Callback<PersonaStateChange_t>.DispatchDelegate gl;

    /// <summary>
    /// A persona change for the pending request's ID completes that request and clears it; changes
    /// for other IDs are ignored.
    /// </summary>
    private static void OnPersonaStateChange(PersonaStateChange_t pCallback)
        {
		var session = GetUserInfo.Get();

		if (session != null)
            if (session.ActiveRequest != null && session.ActiveRequest.id == pCallback.m_ulSteamID)
				{
            	CSteamID sid = new CSteamID (pCallback.m_ulSteamID);
            	session.ActiveRequest.error = 0;
				session.ActiveRequest.id = pCallback.m_ulSteamID;
				session.ActiveRequest.name = SteamFriends.GetFriendPersonaName (sid);
				// Clearing the active request makes IsBusy false so the next GetName can proceed;
				// the caller still holds the filled object.
				session.ActiveRequest = null;
                }
     
		}
	  
	/// <summary>
	/// Result holder shared by the caller and the callback: name stays null until filled, and error
	/// is set to 0 on both completion paths.
	/// </summary>
	public class NameRequestObj
	    {
	    public string name;
	    public ulong id;
        public int error;
		public NameRequestObj(ulong id_in)
			{
	        id = id_in;
	        error = 0;
	        name = null;
	        }
	    }

	}
