/*
 * Caches one track's leaderboard rows for one difficulty and filter, and looks up the matching
 * Steam leaderboard handle. Ranks 1 to 3 sit in a fixed array and every other inserted row goes
 * into a queue that keeps only the 32 newest. FindFromRank reads these and, on a miss, returns a
 * placeholder and asks Platform to fetch rows, which come back through InsertEntry.
 * PrepareSteamLeaderboard is polled until it returns true, and it starts an asynchronous
 * FindLeaderboard whose answer lands in OnLeaderboardFindResult. A change of difficulty or filter,
 * or a new search, calls Reset, which empties the cache and drops pending Platform requests.
 */
using UnityEngine;
using Steamworks;

using ZenraVik;
using System.Collections.Generic;

// purpose:
// -> each Track has 3 leaderboards, one for Normal Difficulty etc.


public class Leaderboard
{
    public int trackID;
    public GameDifficulty trackDifficulty;
    public Filter filter;

    /// <summary>
    /// Read-and-clear flag: it returns true once after Create, Reset or LeaderboardUpdated, then
    /// false until one of those sets it again.
    /// </summary>
    public bool HasRefreshedSinceILastChecked()
    {
        bool refreshed = hasRefreshedSinceLastAsked;
        hasRefreshedSinceLastAsked = false;
        return refreshed;
    }

    private bool hasRefreshedSinceLastAsked = true;

    /// <summary>
    /// Holds rank n at index n - 1; a null slot means that rank is not loaded.
    /// </summary>
    private LeaderboardEntry[] topTierArray;

    const int topTierCount = 3;
    const int midTierCount = 32;

    /// <summary>
    /// Holds rows of every other rank in insertion order. Ranks are not kept unique here.
    /// </summary>
    private Queue<LeaderboardEntry> midTierQueue;
    private int playersRankFriends = -1;
    private int playersRankGlobal = -1;
    /// <summary>
    /// Any filter other than friends reads the global rank. A negative result means unknown and
    /// also sends a request from rank 0, so callers should treat it as not yet known and ask again.
    /// </summary>
    public int GetPlayersRank(Filter filter)
    {
        int retPlayerRank = playersRankGlobal;
        if (filter == Filter.friends)
        {
            retPlayerRank = playersRankFriends;
        }

        if (retPlayerRank < 0)
        {
            Platform.RequestLeaderboardDataFromRank(this, 0, filter);
        }

        return retPlayerRank;
    }
    public void SetPlayersRank(int rank, Filter filter)
    {
        if (filter == Filter.friends)
        {
            playersRankFriends = rank;
        }
        else
        {
            playersRankGlobal = rank;
        }
    }
    public int totalEntries = -1;

    public Steamworks.SteamLeaderboard_t theSteamLeaderboard;
    private Steamworks.CallResult<Steamworks.LeaderboardFindResult_t> m_findResult = new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>();

    private bool steamLeaderboardValid;
    private bool steamLeaderboardInvalid;

    private GameDifficulty leaderboardDifficulty;

    /// <summary>
    /// The implicit constructor leaves the array and queue null, so an instance needs this factory
    /// before FindFromRank, Reset or InsertEntry. The friends rank starts at 0, not -1, so a
    /// friends lookup returns 0 without a request until Reset sets it to -1.
    /// </summary>
    public static Leaderboard Create(int trackID, GameDifficulty trackDifficulty)
    {
        Leaderboard retLeaderboard = new Leaderboard();

        retLeaderboard.topTierArray = new LeaderboardEntry[topTierCount];
        retLeaderboard.midTierQueue = new Queue<LeaderboardEntry>(midTierCount);
        retLeaderboard.trackID = trackID;
        retLeaderboard.trackDifficulty = trackDifficulty;
        retLeaderboard.filter = Filter.global;
        retLeaderboard.playersRankFriends = 0;  // presume 0 until asked
        retLeaderboard.playersRankGlobal = -1;

        return retLeaderboard;
    }

    public LeaderboardEntry FindFromRank(int rank)
    {
        LeaderboardEntry retEntry = null;
        // Ranks 1 to 3 index the array directly. Higher ranks need a linear search of the queue,
        // which enumerates oldest first and so returns the oldest row if a rank was inserted
        // twice.
        if (rank > 0)
        {
            if (rank < (topTierCount + 1))
            {
                int topTierIndex = rank - 1;
                retEntry = topTierArray[topTierIndex];
            }
            else
            {
                foreach (LeaderboardEntry le in midTierQueue)
                {
                    if (le != null)
                    {
                        if (le.orderingRank == rank)
                        {
                            retEntry = le;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Rank 0 or below is logged and then handled as a miss, so it still yields a
            // placeholder and a request.
            Debug.LogError(string.Format("LeaderboardEntry.FindFromRank({0})  -  Requested Rank is less than 1??", rank));
        }

        // if not found - it must be an unloaded entry - so return a placeholder and request it from the platform.
        if (retEntry == null)
        {
            // if a mid-queue entry exists that is (1+rank), adjust the requested rank
            foreach (LeaderboardEntry le in midTierQueue)
            {
                if (le != null)
                {
                    if (le.orderingRank == rank + 1)
                    {
                        // When rank + 1 is already cached, the request start moves up to 9 ranks
                        // earlier but never below 4. For example, a miss on rank 20 with rank 21
                        // cached requests from max(4, 12) = 12, and a miss on rank 6 requests from
                        // max(4, -2) = 4.
                        rank = Mathf.Max(topTierCount + 1, 1 + rank - 9);
                        break;
                    }
                }
            }

            // The placeholder, with rank 0 and a "-" tag, is not stored, so each lookup of a
            // missing rank calls RequestLeaderboardDataFromRank again, using the current filter
            // field.
            retEntry = new LeaderboardEntry(0, 0, "-", 0, 0, 0, 0);
            Platform.RequestLeaderboardDataFromRank(this, rank, filter);
        }

        return retEntry;
    }

    /// <summary>
    /// Resets only on a real change, so calling this every frame with the same values keeps the
    /// cache.
    /// </summary>
    public void SetDifficultyAndFilter(GameDifficulty difficulty, Filter filterType)
    {
        bool needRefresh = false;
        if (trackDifficulty != difficulty)
        {
            trackDifficulty = difficulty;
            needRefresh = true;
        }

        if (filter != filterType)
        {
            filter = filterType;
            needRefresh = true;
        }

        if (needRefresh)
        {
            Reset();
        }
    }

    /// <summary>
    /// Clears steamLeaderboardInvalid through Platform_SetLeaderboardInvalid, empties both tiers,
    /// sets both player ranks to -1 and raises the refreshed flag. steamLeaderboardValid and the
    /// Steam handle are kept.
    /// </summary>
    public void Reset()
    {
        Platform_SetLeaderboardInvalid();
        hasRefreshedSinceLastAsked = true;
        playersRankFriends = -1;
        playersRankGlobal = -1;
        for (int i = 0; i < topTierArray.Length; i++)
        {
            topTierArray[i] = null;
        }

        midTierQueue.Clear();
        Platform.ClearLeaderboardRequests(); // presume a new request will come in soon.
    }

    public void LeaderboardUpdated()
    {
        hasRefreshedSinceLastAsked = true;
    }

    public void Platform_SetLeaderboardInvalid()
    {
        steamLeaderboardInvalid = false;
    }

    /// <summary>
    /// Completion handler bound in PrepareSteamLeaderboard. A found board stores its handle and
    /// resets the cache. An I/O failure or a missing board sets steamLeaderboardInvalid, which
    /// makes PrepareSteamLeaderboard return false without searching again until Reset clears it.
    /// Either way preparing is cleared.
    /// </summary>
    void OnLeaderboardFindResult(Steamworks.LeaderboardFindResult_t pCallback, bool failure)
    {
        if (!failure && (pCallback.m_bLeaderboardFound > 0))
        {
            Debug.Log("SteamLeaderboard: found leaderboard!");
            theSteamLeaderboard = pCallback.m_hSteamLeaderboard;
            steamLeaderboardValid = true;
            steamLeaderboardInvalid = false;

            Reset(); // for good measure.
        }
        else
        {
            Debug.Log("SteamLeaderboard: failed to find leaderboard!");
            steamLeaderboardInvalid = true;
        }

        preparing = false;
    }

    private bool preparing = false;

    /// <summary>
    /// Returns true only when a found board's difficulty, recorded when its search began, equals
    /// Platform.GetCurrentDifficulty(). While a search is pending, or after one failed, it returns
    /// false. Otherwise it resets the cache and starts a search for trackID and trackDifficulty.
    /// </summary>
    public bool PrepareSteamLeaderboard()
    {
        bool retResult = false;
        // The failed case sets retResult here, but the final && !steamLeaderboardInvalid turns the
        // result back to false.
        if ((steamLeaderboardValid &&
            (Platform.GetCurrentDifficulty() == leaderboardDifficulty)) ||
            steamLeaderboardInvalid
            )
        {
            preparing = false;
            retResult = true;
        }
        else if (!preparing)
        {
            Reset();

            Platform.Log(string.Empty);
            Platform.Log(string.Empty);
            Platform.Log(string.Empty);
            Platform.Log(string.Empty);

            steamLeaderboardValid = false;

            string lbID = SteamLeaderboardID(trackID, trackDifficulty);

            SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(lbID);
            // The answer arrives later through OnLeaderboardFindResult; until then preparing stops
            // a second search.
            m_findResult.Set(hSteamAPICall, OnLeaderboardFindResult);

            Platform.Log(Color.red, "Preparing leaderboard: {0} for {1}", lbID, trackDifficulty);
            leaderboardDifficulty = trackDifficulty;
            preparing = true;
        }

        return retResult && !steamLeaderboardInvalid;
    }

    /// <summary>
    /// Builds "LB_" + track name + difficulty suffix; track 3 on advanced gives
    /// "LB_ALPHA_CENTAURI_A". Unlisted track IDs use their number, so track 16 on normal gives
    /// "LB_16_N", and an unlisted difficulty gives "_INVALID".
    /// </summary>
    public static string SteamLeaderboardID(int leaderboardTrackID, GameDifficulty leaderboardDifficultyID)
    {
        string retID = "LB_";
        string difficulty = "_N";
        string trackID = "UNKNOWN";

        switch (leaderboardDifficultyID)
        {
            case GameDifficulty.normalDifficulty:
                difficulty = "_N";
                break;

            case GameDifficulty.advancedDifficulty:
                difficulty = "_A";
                break;

            case GameDifficulty.masterDifficulty:
                difficulty = "_M";
                break;

            default:
                difficulty = "_INVALID";
                break;
        }

        switch (leaderboardTrackID)
        {
            case 1:
                trackID = "PURE_SUNLIGHT";
                break;
            case 2:
                trackID = "KEIN_SIGNAL";
                break;
            case 3:
                trackID = "ALPHA_CENTAURI";
                break;
            case 4:
                trackID = "SOME_KIND_OF_MONSTER";
                break;
            case 5:
                trackID = "SEQUENZ";
                break;
            case 6:
                trackID = "SPLIT_THE_ATOM";
                break;
            case 7:
                trackID = "I_CANT_STOP";
                break;
            case 8:
                trackID = "STIGMA";
                break;
            case 9:
                trackID = "BASS_CANNON";
                break;
            case 10:
                trackID = "HABBY_9000";
                break;
            case 11:
                trackID = "REVENGE";
                break;
            case 12:
                trackID = "KATY_ON_A_MISSION";
                break;
            case 13:
                trackID = "THE_EDGE_OF_TOMORROW";
                break;
            case 14:
                trackID = "ILL_STILL";
                break;
            case 15:
                trackID = "GET_CRAZY";
                break;
            default:
                trackID = leaderboardTrackID.ToString();
                break;
        }

        retID += trackID + difficulty;

        return retID;
    }

    public string SteamLeaderboardID()
    {
        return SteamLeaderboardID(trackID, trackDifficulty);
    }

    /// <summary>
    /// Ranks 1 to 3 overwrite their array slot. Every other rank, including 0 or negative ones,
    /// joins the queue. At 32 rows the oldest is dequeued first, so a long fetch keeps only its
    /// last 32 rows.
    /// </summary>
    public void InsertEntry(int rank, int displayRank, string gamerTag, int score, int numStars, int ribbonAccuracy, ulong steamID)
    {
        LeaderboardEntry newEntry = new LeaderboardEntry(rank, displayRank, gamerTag, score, numStars, ribbonAccuracy, steamID);
        if ((rank > 0) && (rank < (topTierCount+1)))
        {
            int topTierIndex = rank - 1;
            topTierArray[topTierIndex] = newEntry;
        }
        else
        {
            if (midTierQueue.Count >= midTierCount)
            {
                midTierQueue.Dequeue();
            }

            midTierQueue.Enqueue(newEntry);
        }
    }
    public enum Filter
    {
        global,
        friends,
    }

    public enum Section
    {
        top3,
        midtier,
    }

    public enum State
    {
        empty,
        ready,
        retrieving,
    }
}
