// Stand-in for the Steam client library (Steamworks.NET): a local service with no network. Remote storage is a folder (STEAM_STANDIN_DIR, else "steam_remote" beside the program); leaderboards, stats and achievements are kept there too; the persona name comes from STEAM_STANDIN_NAME (default "Player"). Calls returning SteamAPICall_t answer in SteamAPI.RunCallbacks. Add-ons answer none / not installed unless a test calls SteamApps.StandIn_SetDlcInstalled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
	}

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodNone = 0, k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }
	public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1, k_ELeaderboardDataRequestFriends = 2, k_ELeaderboardDataRequestUsers = 3 }
	public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodNone = 0, k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }
	public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNone = 0, k_ELeaderboardDisplayTypeNumeric = 1 }
	public enum EPersonaChange { k_EPersonaChangeName = 1 }
	public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0 }

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore;
		public byte m_bScoreChanged;
		public int m_nGlobalRankNew;
		public int m_nGlobalRankPrevious;
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
		public int m_cDetails;
	}

	public struct PersonaStateChange_t
	{
		public ulong m_ulSteamID;
		public EPersonaChange m_nChangeFlags;
	}

	// The answer to one SteamAPICall_t: handed to the CallResult<T> that waits for that call, if any.
	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		APIDispatchDelegate m_Func;
		ulong m_hAPICall;

		public CallResult(APIDispatchDelegate func = null) { m_Func = func; }

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
			{
				m_Func = func;
			}
			Cancel();
			m_hAPICall = hAPICall.m_SteamAPICall;
			if (m_hAPICall != 0)
			{
				ulong call = m_hAPICall;
				SteamAPI.s_waiting[call] = (result, failure) =>
				{
					m_hAPICall = 0;
					if (m_Func != null)
					{
						m_Func((T)result, failure);
					}
				};
			}
		}

		public bool IsActive() { return m_hAPICall != 0; }

		public void Cancel()
		{
			if (m_hAPICall != 0)
			{
				SteamAPI.s_waiting.Remove(m_hAPICall);
				m_hAPICall = 0;
			}
		}
	}

	// A broadcast answer: every registered Callback<T> of the posted type receives it.
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		DispatchDelegate m_Func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> cb = new Callback<T> { m_Func = func };
			SteamAPI.s_broadcast.Add((typeof(T), o => cb.m_Func((T)o)));
			return cb;
		}
	}

	public static class SteamAPI
	{
		internal static readonly Dictionary<ulong, Action<object, bool>> s_waiting = new Dictionary<ulong, Action<object, bool>>();
		internal static readonly List<(Type type, Action<object> func)> s_broadcast = new List<(Type, Action<object>)>();
		static readonly Queue<(ulong call, object result, bool failure)> s_pending = new Queue<(ulong, object, bool)>();
		static ulong s_nextCall;
		static bool s_loaded;

		internal static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "steam_remote");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>
		/// Loads the saved boards, stats and achievements, then reports success every time here,
		/// unlike Steamworks, where Init returns false when the Steam client is not running or the
		/// app cannot be identified.
		/// </summary>
		public static bool Init()
		{
			Load();
			return true;
		}

		/// <summary>
		/// An empty body in this stub, unlike Steamworks, where Shutdown releases the library; the
		/// loaded state stays in memory, and Load does not read the folder again.
		/// </summary>
		public static void Shutdown()
		{
		}

		// Answers queued before this call are handed out; answers they queue wait for the next call.
		public static void RunCallbacks()
		{
			for (int n = s_pending.Count; n > 0; n--)
			{
				var p = s_pending.Dequeue();
				Action<object, bool> func;
				if (p.call == 0)
				{
					foreach (var cb in s_broadcast.ToArray())
					{
						if (cb.type == p.result.GetType())
						{
							cb.func(p.result);
						}
					}
				}
				else if (s_waiting.TryGetValue(p.call, out func))
				{
					s_waiting.Remove(p.call);
					func(p.result, p.failure);
				}
			}
		}

		internal static SteamAPICall_t Answer(object result, bool failure = false)
		{
			ulong call = ++s_nextCall;
			s_pending.Enqueue((call, result, failure));
			return new SteamAPICall_t(call);
		}

		internal static void Broadcast(object result)
		{
			s_pending.Enqueue((0, result, false));
		}

		internal static void Load()
		{
			if (!s_loaded)
			{
				s_loaded = true;
				SteamUserStats.Load();
			}
		}
	}

	public static class SteamUser
	{
		internal const ulong k_LocalID = 76561197960265729UL;
		/// <summary>
		/// A fixed ID for every run here, unlike Steamworks, which gives the signed-in user's ID;
		/// every score the stub uploads or ranks is filed under this one ID.
		/// </summary>
		public static CSteamID GetSteamID() { return new CSteamID(k_LocalID); }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			string name = Environment.GetEnvironmentVariable("STEAM_STANDIN_NAME");
			return string.IsNullOrEmpty(name) ? "Player" : name;
		}

		public static string GetFriendPersonaName(CSteamID id)
		{
			return id.m_SteamID == SteamUser.k_LocalID ? GetPersonaName() : "[unknown]";
		}

		// False: everything known about a user is at hand, so no PersonaStateChange_t will follow.
		public static bool RequestUserInformation(CSteamID id, bool bRequireNameOnly) { return false; }

		/// <summary>
		/// An empty body here: no store page opens, whereas Steamworks shows the app's store page
		/// in the overlay.
		/// </summary>
		public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
	}

	public static class SteamUtils
	{
		/// <summary>
		/// Always false in this stub, whereas Steamworks reports whether the overlay is enabled for
		/// the running game.
		/// </summary>
		public static bool IsOverlayEnabled() { return false; }
	}

	public static class SteamApps
	{
		static readonly List<AppId_t> s_listed = new List<AppId_t>();
		static readonly HashSet<uint> s_installed = new HashSet<uint>();

		// For tests only: lists an add-on and marks it installed or not. Nothing else lists one.
		public static void StandIn_SetDlcInstalled(AppId_t appID, bool installed)
		{
			if (!s_listed.Any(a => a.m_AppId == appID.m_AppId))
			{
				s_listed.Add(appID);
			}
			if (installed)
			{
				s_installed.Add(appID.m_AppId);
			}
			else
			{
				s_installed.Remove(appID.m_AppId);
			}
		}

		public static int GetDLCCount() { return s_listed.Count; }

		public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
		{
			bool ok = iDLC >= 0 && iDLC < s_listed.Count;
			pAppID = ok ? s_listed[iDLC] : default(AppId_t);
			pbAvailable = ok;
			// The name is built from the app ID here, not the store name Steamworks gives.
			pchName = ok ? "DLC " + pAppID.m_AppId : string.Empty;
			return ok;
		}

		public static bool BIsDlcInstalled(AppId_t appID) { return s_installed.Contains(appID.m_AppId); }
	}

	public static class SteamRemoteStorage
	{
		static string PathOf(string name) { return Path.Combine(SteamAPI.Folder, Path.GetFileName(name)); }

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			try
			{
				string path = PathOf(pchFile);
				using (FileStream fs = new FileStream(path + ".tmp", FileMode.Create))
				{
					fs.Write(pvData, 0, cubData);
				}
				File.Copy(path + ".tmp", path, true);
				File.Delete(path + ".tmp");
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			if (!FileExists(pchFile))
			{
				return 0;
			}
			byte[] data = File.ReadAllBytes(PathOf(pchFile));
			int n = Math.Min(Math.Min(cubDataToRead, data.Length), pvData.Length);
			Array.Copy(data, pvData, n);
			return n;
		}

		public static bool FileExists(string pchFile) { return File.Exists(PathOf(pchFile)); }

		public static int GetFileSize(string pchFile) { return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0; }
	}

	public static class SteamUserStats
	{
		sealed class Entry
		{
			public ulong id;
			public int score;
			public int[] details;
		}

		sealed class Board
		{
			public string name;
			public ELeaderboardSortMethod sort;
			public ELeaderboardDisplayType display;
			public List<Entry> entries = new List<Entry>();
		}

		// Board handle n is s_boards[n - 1]; downloaded entry set handle n is s_downloads[n - 1].
		static readonly List<Board> s_boards = new List<Board>();
		static readonly List<List<(Entry e, int rank)>> s_downloads = new List<List<(Entry, int)>>();
		static readonly HashSet<string> s_achievements = new HashSet<string>();
		static readonly Dictionary<string, float> s_stats = new Dictionary<string, float>();

		static string BoardsFile { get { return Path.Combine(SteamAPI.Folder, "leaderboards.txt"); } }
		static string StatsFile { get { return Path.Combine(SteamAPI.Folder, "stats.txt"); } }

		static Board BoardOf(SteamLeaderboard_t h)
		{
			ulong i = h.m_SteamLeaderboard;
			return i >= 1 && i <= (ulong)s_boards.Count ? s_boards[(int)i - 1] : null;
		}

		static SteamLeaderboard_t Find(string name, bool create, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
		{
			SteamAPI.Load();
			int i = s_boards.FindIndex(b => b.name == name);
			if (i < 0 && create)
			{
				s_boards.Add(new Board { name = name, sort = sort, display = display });
				i = s_boards.Count - 1;
			}
			return new SteamLeaderboard_t((ulong)(i + 1));
		}

		static SteamAPICall_t Found(SteamLeaderboard_t h)
		{
			return SteamAPI.Answer(new LeaderboardFindResult_t { m_hSteamLeaderboard = h, m_bLeaderboardFound = (byte)(h.m_SteamLeaderboard != 0 ? 1 : 0) });
		}

		// Every board the game names counts as configured on the service: a board not yet held is made, sorted high score first.
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			return Found(Find(pchLeaderboardName, true, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric));
		}

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
		{
			Board b = BoardOf(hSteamLeaderboard);
			return b == null ? 0 : b.entries.Count;
		}

		static bool Better(Board b, int score, int than)
		{
			return b.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < than : score > than;
		}

		// Entries are kept in rank order; an equal score ranks below those already there.
		static void Place(Board b, Entry e)
		{
			int i = 0;
			while (i < b.entries.Count && !Better(b, e.score, b.entries[i].score))
			{
				i++;
			}
			b.entries.Insert(i, e);
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			Board b = BoardOf(hSteamLeaderboard);
			LeaderboardScoreUploaded_t r = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
			if (b != null)
			{
				ulong me = SteamUser.k_LocalID;
				int old = b.entries.FindIndex(e => e.id == me);
				r.m_bSuccess = 1;
				r.m_nGlobalRankPrevious = old + 1;
				if (old < 0 || eLeaderboardUploadScoreMethod != ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest || Better(b, nScore, b.entries[old].score))
				{
					if (old >= 0)
					{
						b.entries.RemoveAt(old);
					}
					int[] details = new int[Math.Max(0, Math.Min(cScoreDetailsCount, pScoreDetails == null ? 0 : pScoreDetails.Length))];
					if (details.Length > 0)
					{
						Array.Copy(pScoreDetails, details, details.Length);
					}
					Place(b, new Entry { id = me, score = nScore, details = details });
					r.m_bScoreChanged = 1;
					Save();
				}
				r.m_nGlobalRankNew = b.entries.FindIndex(e => e.id == me) + 1;
			}
			return SteamAPI.Answer(r, b == null);
		}

		// Global: ranks nRangeStart..nRangeEnd (1-based, inclusive). Around user: the user's rank plus the range, clipped to the board (none if the user has no entry). Friends: the user alone, as no friends are known.
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			Board b = BoardOf(hSteamLeaderboard);
			List<(Entry, int)> got = new List<(Entry, int)>();
			if (b != null)
			{
				int me = b.entries.FindIndex(e => e.id == SteamUser.k_LocalID) + 1;
				int from = nRangeStart, to = nRangeEnd;
				if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
				{
					from = me == 0 ? 1 : me + nRangeStart;
					to = me == 0 ? 0 : me + nRangeEnd;
				}
				else if (eLeaderboardDataRequest != ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
				{
					from = to = me == 0 ? -1 : me;
				}
				for (int rank = Math.Max(1, from); rank <= Math.Min(to, b.entries.Count); rank++)
				{
					got.Add((b.entries[rank - 1], rank));
				}
			}
			s_downloads.Add(got);
			return SteamAPI.Answer(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)s_downloads.Count), m_cEntryCount = got.Count }, b == null);
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			ulong h = hSteamLeaderboardEntries.m_SteamLeaderboardEntries;
			if (h < 1 || h > (ulong)s_downloads.Count || index < 0 || index >= s_downloads[(int)h - 1].Count)
			{
				return false;
			}
			var (e, rank) = s_downloads[(int)h - 1][index];
			pLeaderboardEntry = new LeaderboardEntry_t { m_steamIDUser = new CSteamID(e.id), m_nGlobalRank = rank, m_nScore = e.score, m_cDetails = e.details.Length };
			if (pDetails != null)
			{
				Array.Copy(e.details, pDetails, Math.Min(Math.Min(cDetailsMax, pDetails.Length), e.details.Length));
			}
			return true;
		}

		/// <summary>
		/// Accepts any name and always returns true here, whereas Steamworks returns false for a
		/// name that is not defined for the app or before the user's stats have been received.
		/// </summary>
		public static bool SetAchievement(string pchName)
		{
			SteamAPI.Load();
			s_achievements.Add(pchName);
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			SteamAPI.Load();
			pbAchieved = s_achievements.Contains(pchName);
			return true;
		}

		public static bool ClearAchievement(string pchName)
		{
			SteamAPI.Load();
			s_achievements.Remove(pchName);
			return true;
		}

		public static bool SetStat(string pchName, int nData) { return SetStat(pchName, (float)nData); }

		public static bool SetStat(string pchName, float fData)
		{
			SteamAPI.Load();
			s_stats[pchName] = fData;
			return true;
		}

		/// <summary>
		/// The int and float forms read the same stored value here, and the int form truncates
		/// toward zero (a stored 2.9 gives 2); Steamworks returns false when the type asked for
		/// does not match the stat's defined type.
		/// </summary>
		public static bool GetStat(string pchName, out int pData)
		{
			float f;
			bool ok = GetStat(pchName, out f);
			pData = (int)f;
			return ok;
		}

		public static bool GetStat(string pchName, out float pData)
		{
			SteamAPI.Load();
			return s_stats.TryGetValue(pchName, out pData);
		}

		// Writes achievements and stats to the folder; true when stored.
		public static bool StoreStats()
		{
			// The write here is synchronous and posts no UserStatsStored_t, whereas Steamworks
			// stores asynchronously and answers with that callback.
			SteamAPI.Load();
			try
			{
				File.WriteAllLines(StatsFile, s_achievements.Select(a => "A\t" + a).Concat(s_stats.Select(s => "S\t" + s.Key + "\t" + s.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture))).ToArray());
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// leaderboards.txt: "B<tab>name<tab>sort<tab>display" then that board's "E<tab>steamID<tab>score<tab>d1,d2,..." lines in rank order.
		static void Save()
		{
			List<string> lines = new List<string>();
			foreach (Board b in s_boards)
			{
				lines.Add("B\t" + b.name + "\t" + (int)b.sort + "\t" + (int)b.display);
				lines.AddRange(b.entries.Select(e => "E\t" + e.id + "\t" + e.score + "\t" + string.Join(",", e.details)));
			}
			try
			{
				File.WriteAllLines(BoardsFile, lines.ToArray());
			}
			catch (Exception)
			{
			}
		}

		internal static void Load()
		{
			if (File.Exists(BoardsFile))
			{
				Board b = null;
				foreach (string line in File.ReadAllLines(BoardsFile))
				{
					string[] f = line.Split('\t');
					if (f[0] == "B" && f.Length >= 4)
					{
						b = new Board { name = f[1], sort = (ELeaderboardSortMethod)int.Parse(f[2]), display = (ELeaderboardDisplayType)int.Parse(f[3]) };
						s_boards.Add(b);
					}
					else if (f[0] == "E" && f.Length >= 4 && b != null)
					{
						int[] details = f[3].Length == 0 ? new int[0] : f[3].Split(',').Select(int.Parse).ToArray();
						Place(b, new Entry { id = ulong.Parse(f[1]), score = int.Parse(f[2]), details = details });
					}
				}
			}
			if (File.Exists(StatsFile))
			{
				foreach (string line in File.ReadAllLines(StatsFile))
				{
					string[] f = line.Split('\t');
					if (f[0] == "A" && f.Length >= 2)
					{
						s_achievements.Add(f[1]);
					}
					else if (f[0] == "S" && f.Length >= 3)
					{
						s_stats[f[1]] = float.Parse(f[2], System.Globalization.CultureInfo.InvariantCulture);
					}
				}
			}
		}
	}
}
