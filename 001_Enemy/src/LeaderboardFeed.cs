/*
 * Queues leaderboard page requests, sends them to Steam one at a time and fills the target
 * Leaderboard row by row. RequestLeaderboardDataFromRank skips ranks that are already covered and
 * drops queued requests that the new one makes stale. Update runs every frame, submits the queue
 * head when nothing is active and abandons an active request after ten seconds. The download
 * callback starts a coroutine that inserts the entries, then calls LeaderboardUpdated and clears
 * activeRequest so the next request can go. Each coroutine compares activeRequest with the request
 * it captured and discards its rows once the two differ.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using ZenraVik;

public class LeaderboardFeed
{
	/// <summary>
	/// Width of the rank window used to match a new rank against queued requests; the active
	/// request is matched with the narrower k_entryRequestCount window instead.
	/// </summary>
	const int k_retrievelCount = 13;
	
    public const int k_entryRequestCount = 9;   // controls how many rows are requested from steam
	
	const int k_maxRequests = 8;
	LogAccess log;


    /// <summary>
    /// Pending requests in arrival order; Update submits the head once activeRequest is null.
    /// </summary>
    Queue<Request>  requestQueue;

	// As we step through steam's entries, we fill out the leaderboard
	// struct.  After each one we tell the leaderboard its filled out 
	// another entry (so it can notify the UI if it's watching)
	// When a request is complete, we notify the leaderboard that the
	// request is complete via LeaderboardUpdated.
	public class Request
	{
		public Leaderboard	leaderboard;	// leaderboard we're requesting data for
		public int 			rank;			// the request is made from a particular rank (when it's zero, the request is for "relative" to the player
		public Leaderboard.Filter	filter;		// the type of request we're making (for friends, globals, etc)
		
		public int 			friendsRank;	// the ranking of the active user on this leaderboard.
		
		public string 		individual_xuid;

		/// <summary>
		/// Stamped at construction and again by SubmitRequest, so the ten-second timeout counts
		/// from submission rather than from queueing.
		/// </summary>
		public float		timeRequestMade;

		public Request(Leaderboard l, int r, Leaderboard.Filter f, string xuid_of_individual)
		{
			leaderboard = l;	
			rank = r;
			filter = f;
			individual_xuid = xuid_of_individual;
			friendsRank = 0;
			timeRequestMade = Time.realtimeSinceStartup;
		}
		
	}
	/// <summary>
	/// The request Steam is working on, or whose entries are being filled; null means Update may
	/// submit the next queued request.
	/// </summary>
	Request activeRequest;
	/// <summary>
	/// True from the moment a Steam download is issued until its results are handled; while it is
	/// true, Platform_SubmitRequest issues no new download.
	/// </summary>
	bool requestInProgress;

	const float k_RequestTimeout = 10.0f;
    float timeOfLastPlayerRequest;

    CallResult<LeaderboardScoresDownloaded_t> m_scoresDownloaded =
        new CallResult<LeaderboardScoresDownloaded_t>();

	// We only need one LeaderboardFeed object
	public static LeaderboardFeed Create()
	{
		LeaderboardFeed instance = new LeaderboardFeed();
		instance.requestQueue = new Queue<Request>(10);
		instance.log = new LogAccess(Platform.GetDefaultLog(), Color.yellow);
		return instance;
	}

	/// <summary>
	/// A queued request is stale when it belongs to another leaderboard, or when both requests name
	/// explicit ranks at least k_entryRequestCount apart. For example, a new rank of 20 against a
	/// queued rank of 10 gives a delta of 10, so the queued one is stale, while a queued rank of 15
	/// gives 5 and is kept. Rank 0 on either side is never stale on the same board.
	/// </summary>
	bool IsRequestStale(Request currentRequest, Request pendingOldRequest)
	{
		bool bIsStale = false;
		
		// Different type of lists - redundant request
		if (currentRequest.leaderboard != pendingOldRequest.leaderboard)
		{
			bIsStale = true;
		}
		else
		{
			if (currentRequest.rank != 0 && pendingOldRequest.rank != 0)
			{
				int delta = Mathf.Abs(currentRequest.rank - pendingOldRequest.rank);
				if (delta >= k_entryRequestCount)
				{
					log.Print("Stale request for rank {0}", pendingOldRequest.rank);
					bIsStale = true;
				}
			}
		}

		return bIsStale;
	}
	
	/// <summary>
	/// The active request matches when the filter agrees and the rank falls in [active rank, active
	/// rank + 9). A queued request must also share the leaderboard and uses the 13-wide window, so
	/// a queued request from rank 10 covers ranks 10 to 22.
	/// </summary>
	public bool IsRankAlreadyRequested(Leaderboard leaderboard, int rank, Leaderboard.Filter filter)
	{
		bool bIsAlreadyRequested = false;
		
		if (activeRequest != null
			&& (activeRequest.filter == filter) 
			&& rank >= activeRequest.rank && rank < (activeRequest.rank + k_entryRequestCount))
		{
			bIsAlreadyRequested = true;
		}
		else
		{
			if (requestQueue.Count > 0)
			{
				foreach (Request requestedItem in requestQueue)
				{
					if (rank >= requestedItem.rank
					    && rank < (requestedItem.rank + k_retrievelCount)
					    && filter == requestedItem.filter
					    && leaderboard == requestedItem.leaderboard ) 
					{
						bIsAlreadyRequested = true;
						break;
					}
				}
			}
		}
		
		return bIsAlreadyRequested;
	}
	
	public void ClearActiveRequest()
	{
		activeRequest = null;
	}
	
	/// <summary>
	/// A download already in flight can still call back, but its callback finds activeRequest null
	/// and discards the result.
	/// </summary>
	public void ClearLeaderboardRequests() 
	{
		requestQueue.Clear();
		activeRequest = null;
		Reset();
	}

	/// <summary>
	/// Returns without queueing when the rank is already covered. Otherwise it purges stale queued
	/// requests, drops the oldest entry if the queue is at k_maxRequests and adds the new request
	/// at the tail for Update to submit.
	/// </summary>
	public bool RequestLeaderboardDataFromRank(Leaderboard leaderboard, int rank, Leaderboard.Filter filter)
	{
		bool bNewRequest = false;
		
		if (! IsRankAlreadyRequested( leaderboard, rank, filter))
		{
			Request request = new Request(leaderboard, rank, filter, null);
			
			if (requestQueue.Count > 0)
			{
				// We have multiple requests in the queue, purge the stale ones that are no longer required
				List<Request> currentList = new List<Request>();
				
				currentList.AddRange(requestQueue);
				requestQueue.Clear();
				
				for (int i = currentList.Count - 1; i >= 0; i--)
					if (IsRequestStale(request, currentList[i]) )
					{
						currentList.RemoveAt(i);
					}

				foreach (Request requestedItem in currentList)
				{
					requestQueue.Enqueue(requestedItem);
				}
			}

			// After the purge every queued request is non-stale, so this loop dequeues the head,
			// puts it back at the tail and stops; on an empty queue it does nothing.
			while (requestQueue.Count > 0)
			{
				Request queuedRequest = requestQueue.Dequeue();
				if (! IsRequestStale(request, queuedRequest) )
				{
					requestQueue.Enqueue(queuedRequest);
					break;
				}
			}

			if (requestQueue.Count == k_maxRequests)
			{
				// trim the oldest requests off the queue
				requestQueue.Dequeue();
			}
			
			requestQueue.Enqueue(request);
		}
		return bNewRequest;
	}



	// Submit the request to Steam
	void SubmitRequest(Request request)
	{
		// The request becomes active before it is sent because Platform_SubmitRequest may refuse
		// it and clear activeRequest at once, and the Steam callbacks compare against it.
		activeRequest = request;
		activeRequest.timeRequestMade = Time.realtimeSinceStartup;
		Platform_SubmitRequest(request);
	}

	// Unity doesn't appear to give us a reset hook, let's journey this way!
	public void Reset()
	{
	}


	// The feed needs to be updated (as part of Unity's update loop) so it
	// can process any pending requests it might have
	public void Update()
	{
		Platform_Update();

		// If nothing is active, and there's a pending request, get to work!
		if (requestQueue.Count > 0)
		{
			if (activeRequest == null)
			{
				SubmitRequest( requestQueue.Dequeue() );
			}
			else
			{
				float timeRequestTook = Time.realtimeSinceStartup - activeRequest.timeRequestMade;
				if (timeRequestTook > k_RequestTimeout)
				{
					if(activeRequest.leaderboard != null)
					{
						activeRequest.leaderboard.LeaderboardUpdated();

						Platform.Platform_LeaderboardTimeout();
					}

					Platform.Log(UnityEngine.Color.cyan, "Active request timed out...{0} {1} {2}", activeRequest.leaderboard.trackID, activeRequest.leaderboard.trackDifficulty, activeRequest.filter);
			
					requestInProgress = false;
					activeRequest = null;
				}
			}
		}
	}


	/// <summary>
	/// Fills a friends request. It first inserts the top three friend rows, then up to
	/// k_entryRequestCount rows from the requested rank, numbering each row by its position in the
	/// friends list (index + 1) and passing the global rank alongside. For rank 0 the second pass
	/// starts at index 0, so rows 1 to 3 are inserted again; for rank 10 with 15 entries it covers
	/// ranks 10 to 15.
	/// </summary>
	IEnumerator FillFriendEntriesRoutine(LeaderboardScoresDownloaded_t scoresData)
	{
		// Captured so that every later step can tell whether this request is still the active one;
		// once activeRequest changes, no more rows are inserted and the final notify is skipped.
		Request request = activeRequest;
		int[] Details = new int[2];

		for (int index = 0; index < scoresData.m_cEntryCount && index < Mathf.Min(3, scoresData.m_cEntryCount); index++)
		{
			int rank = index + 1;
			LeaderboardEntry_t lbEntry;
			
			if (SteamUserStats.GetDownloadedLeaderboardEntry( scoresData.m_hSteamLeaderboardEntries, index, out lbEntry, Details, 2))
			{
				var currentLocalPilotIndex = Details[0];
				var numPositions = Details[1];

				if ((lbEntry.m_steamIDUser.m_SteamID == SteamUser.GetSteamID().m_SteamID) && activeRequest != null && activeRequest == request)
				{
					activeRequest.leaderboard.SetPlayersRank(rank, Leaderboard.Filter.friends);
				}

				GetUserInfo.NameRequestObj nameRequest = GetUserInfo.GetName(lbEntry.m_steamIDUser.m_SteamID);

				// Name lookups finish later, so the coroutine yields one frame at a time until the
				// name arrives; activeRequest may change meanwhile, which is why it is rechecked
				// afterwards.
				while (nameRequest.name == null)
				{
					yield return null;
				}
				if (activeRequest != null && activeRequest == request)
				{
					activeRequest.leaderboard.InsertEntry (rank, lbEntry.m_nGlobalRank, nameRequest.name, lbEntry.m_nScore, currentLocalPilotIndex, numPositions, lbEntry.m_steamIDUser.m_SteamID);
				}
			}
		}

		if (activeRequest != null && activeRequest == request && activeRequest.rank <= scoresData.m_cEntryCount)
		{
			int startIndex = Mathf.Max(1, activeRequest.rank); // rank cannot be smaller than 1
			if (startIndex <= scoresData.m_cEntryCount)
			{
				int endIndex = Mathf.Max(0, activeRequest.rank - 1);
				for (int index = endIndex; index < Mathf.Min(endIndex + k_entryRequestCount, scoresData.m_cEntryCount); index++)
				{
					LeaderboardEntry_t lbEntry;
					
					if (SteamUserStats.GetDownloadedLeaderboardEntry( scoresData.m_hSteamLeaderboardEntries, index, out lbEntry, Details, 2))
					{
						var rank = index + 1;
						var currentLocalPilotIndex = Details[0];
						var numPositions = Details[1];

						if ((lbEntry.m_steamIDUser.m_SteamID == SteamUser.GetSteamID().m_SteamID) && activeRequest != null && activeRequest == request)
						{
							activeRequest.leaderboard.SetPlayersRank(rank, Leaderboard.Filter.friends);
						}

						GetUserInfo.NameRequestObj nameRequest = GetUserInfo.GetName(lbEntry.m_steamIDUser.m_SteamID);
						
						while (nameRequest.name == null)
						{
							yield return null;
						}
						if (activeRequest != null && activeRequest == request)
						{
							activeRequest.leaderboard.InsertEntry (rank, lbEntry.m_nGlobalRank, nameRequest.name, lbEntry.m_nScore, currentLocalPilotIndex, numPositions, lbEntry.m_steamIDUser.m_SteamID);
						}
					}
				}
			}
		}

		if (activeRequest != request)
		{
			yield break;
		}

		if (activeRequest != null)
		{
			activeRequest.leaderboard.LeaderboardUpdated();
		}

		// Releasing the active slot here lets Update submit the next queued request.
		requestInProgress = false;
		activeRequest = null;
	}

	/// <summary>
	/// Proceeds only when the result's leaderboard handle equals the active request's. totalEntries
	/// then becomes the friend entry count, and filling runs as a coroutine on the Platform object
	/// because this class is not a MonoBehaviour.
	/// </summary>
	void OnLeaderboardFriendScoreResults( LeaderboardScoresDownloaded_t pCallback, bool failure )
	{
		if (!failure) 
		{
			if (activeRequest != null && activeRequest.leaderboard.theSteamLeaderboard.m_SteamLeaderboard == pCallback.m_hSteamLeaderboard.m_SteamLeaderboard)
			{
				activeRequest.leaderboard.totalEntries = pCallback.m_cEntryCount;
				Platform platform = Platform.Get();
				platform.StartCoroutine ( FillFriendEntriesRoutine(pCallback) );
			}
			else
			{
				if (activeRequest != null)
				{
					// even though this request is outdated and can't be fulfilled, it's still wise to call Updated() so any active coroutines can time out
					// I wish I knew why this happens sometimes
					activeRequest.leaderboard.LeaderboardUpdated();
				}
				requestInProgress = false;
				activeRequest = null;
			}
		} 
		else 
		{
			Debug.LogError("SteamLeaderboard: failed to retrieve scores!");
			// On failure only requestInProgress is cleared; activeRequest stays set until the
			// timeout in Update removes it.
			requestInProgress = false;
		}
	}
	
	/// <summary>
	/// Inserts every downloaded row, numbered by its global rank. The local user's row sets their
	/// global rank, and an empty download records that rank as 0.
	/// </summary>
	IEnumerator FillGlobalEntriesRoutine(LeaderboardScoresDownloaded_t scoresData)
	{
		Platform.Log(Color.magenta, "GlobalEntriesRoutine: entry count {0}", scoresData.m_cEntryCount );
		Request request = activeRequest;

		int[] Details = new int[2];
		
		for (int index = 0; index < scoresData.m_cEntryCount; index++)
		{
			LeaderboardEntry_t lbEntry;
			
			if (SteamUserStats.GetDownloadedLeaderboardEntry( scoresData.m_hSteamLeaderboardEntries, index, out lbEntry, Details, 2))
			{
				var currentLocalPilotIndex = Details[0];
				var numPositions = Details[1];

				if ((lbEntry.m_steamIDUser.m_SteamID == SteamUser.GetSteamID().m_SteamID) && activeRequest != null && activeRequest == request)
				{
					activeRequest.leaderboard.SetPlayersRank(lbEntry.m_nGlobalRank, Leaderboard.Filter.global);
				}
				
				GetUserInfo.NameRequestObj nameRequest = GetUserInfo.GetName(lbEntry.m_steamIDUser.m_SteamID);
				
				while (nameRequest.name == null)
				{
					yield return null;
				}
				
				if (activeRequest != null && activeRequest == request)
				{
					activeRequest.leaderboard.InsertEntry (lbEntry.m_nGlobalRank, lbEntry.m_nGlobalRank, nameRequest.name, lbEntry.m_nScore, currentLocalPilotIndex, numPositions, lbEntry.m_steamIDUser.m_SteamID);
				}
			}
		}

		if(scoresData.m_cEntryCount == 0)
		{
			activeRequest.leaderboard.SetPlayersRank(0, Leaderboard.Filter.global);
		}

		if (activeRequest != request)
		{
			yield break;
		}

		if (activeRequest != null)
		{
			activeRequest.leaderboard.LeaderboardUpdated();
		}
		
		requestInProgress = false;
		activeRequest = null;
	}
	
	/// <summary>
	/// Same flow as the friends callback, but totalEntries becomes the size of the whole Steam
	/// leaderboard, which Platform_SubmitRequest later compares against requested ranks.
	/// </summary>
	void OnLeaderboardGlobalScoreResults( LeaderboardScoresDownloaded_t pCallback, bool failure )
	{
		if (!failure) 
		{
			if (activeRequest != null && activeRequest.leaderboard.theSteamLeaderboard.m_SteamLeaderboard == pCallback.m_hSteamLeaderboard.m_SteamLeaderboard)
			{
				activeRequest.leaderboard.totalEntries = SteamUserStats.GetLeaderboardEntryCount(pCallback.m_hSteamLeaderboard);
				Platform platform = Platform.Get();
				platform.StartCoroutine ( FillGlobalEntriesRoutine(pCallback) );
			}
			else
			{
				if (activeRequest != null)
				{
					// even though this request is outdated and can't be fulfilled, it's still wise to call Updated() so any active coroutines can time out
					// I wish I knew why this happens sometimes
					activeRequest.leaderboard.LeaderboardUpdated();
				}
				requestInProgress = false;
				activeRequest = null;
			}
		} 
		else 
		{
			Debug.LogError("SteamLeaderboard: failed to retrieve scores!");
			requestInProgress = false;
		}
	}


	//--------------------------------------------------
	//--------------------------------------------------
	// PLATFORM SPECIFIC FUNCTIONS FOLLOW
	//--------------------------------------------------
	//--------------------------------------------------
	void Platform_Update()
	{
	}
	
	/// <summary>
	/// Rank 0 asks for rows around the player and is limited to one request per k_RequestTimeout
	/// seconds. A totalEntries of -1 counts as a Steam board of unknown size with no rank bound,
	/// while 0 or another negative value means an offline board. A request that is throttled, out
	/// of range, offline or not prepared ends at once with LeaderboardUpdated.
	/// </summary>
	void Platform_SubmitRequest(Request request)
	{
		const int rankGlobal = 0;
		if (request.rank == rankGlobal)
		{
			if (Time.realtimeSinceStartup - timeOfLastPlayerRequest < k_RequestTimeout)
			{
				request.leaderboard.LeaderboardUpdated();
				requestInProgress = false;
				activeRequest = null;
				return;
			}
			timeOfLastPlayerRequest = Time.realtimeSinceStartup;
		}

		int totalEntries = request.leaderboard.totalEntries;
		bool bIsSteamLeaderboard = (totalEntries > 0) || (totalEntries == -1);
		bool bIsOfflineLeaderboard = !bIsSteamLeaderboard;

		bool requestSteamLeaderboard = request.leaderboard.PrepareSteamLeaderboard();

		// Suppose the board is prepared and totalEntries is positive and at least the rank, but a
		// download is in flight or the difficulty is chilloutDifficulty. Then neither branch runs,
		// and the request stays active without a download until Update times it out.
		if (requestSteamLeaderboard && !requestInProgress
		    && Platform.GetCurrentDifficulty() != GameDifficulty.chilloutDifficulty)
        {
			SteamLeaderboard_t steamLb = request.leaderboard.theSteamLeaderboard;

			if (bIsSteamLeaderboard && (totalEntries >= request.rank || totalEntries == -1))
			{
				// Make head API call to download leaderboard entries
				Platform.Log(Color.magenta, string.Format ("LeaderboardFeed: requesting data for {0} id: {1}... rank:{2}  filter:{3}", request.leaderboard.SteamLeaderboardID(), request.leaderboard.theSteamLeaderboard.m_SteamLeaderboard, request.rank, request.filter));
			    SteamAPICall_t apiCall;
			    if (request.filter == Leaderboard.Filter.global)
				{
				    if (request.rank == rankGlobal)  
				    {
				        Platform.Log(Color.white, string.Format("Request for ranks around user..."));
                        apiCall = SteamUserStats.DownloadLeaderboardEntries(steamLb,
                             ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -4, 4);
				    }
				    else 
				    {
				        Platform.Log(Color.white, string.Format("Request for ranks from {0}...", request.rank));
				        apiCall = SteamUserStats.DownloadLeaderboardEntries(steamLb,
				            ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, request.rank,
				            request.rank + k_entryRequestCount);
				    }
                    m_scoresDownloaded.Set( apiCall, OnLeaderboardGlobalScoreResults );
				}
				else
				{
					apiCall = SteamUserStats.DownloadLeaderboardEntries(steamLb, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 0);
					m_scoresDownloaded.Set( apiCall, OnLeaderboardFriendScoreResults );
				}
				requestInProgress = true;
			}
			else
			{
				Platform.Log("There aren't enough ranking entries on the board to fullfil this request!");
				request.leaderboard.LeaderboardUpdated();
				requestInProgress = false;
				activeRequest = null;
			}
		}
		else if(bIsOfflineLeaderboard || request.rank > totalEntries || !requestSteamLeaderboard)
		{
			request.leaderboard.LeaderboardUpdated();		
			requestInProgress = false;
			activeRequest = null;
		}
	}
}
