/*
 * Simulates a team-play tournament server in memory. PrepareResponse dispatches on the last URL
 * segment. Answer checks the request's SHA-1 checksum, unzips the body and runs the handler. Every
 * reply is a gzipped sequence of typed, length-prefixed objects. Players, schedules and
 * tournaments live in dictionaries on the instance. A schedule is created on its first lookup, and
 * every lookup adds daily tournaments for yesterday, today and tomorrow. All time checks go
 * through Now, so ClockOffset shifts states and timestamps together. Handlers fail by throwing
 * RequestError, which Answer turns into an error object placed after the headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using Newtonsoft.Json;
using Rebar.Util;
using Rebar.Sauron.Util;
using Rebar.Sauron.TeamPlay;

public class TestTeamPlayServer : TestServer
{
	/// <summary>
	/// A request is RequestHeaderLength header bytes, then a HashLength-byte digest, then the
	/// gzipped body. The header bytes themselves are never read.
	/// </summary>
	private const int RequestHeaderLength = 4;
	private const int HashLength = 20;
	/// <summary>
	/// Ranking lists write at most this many rows.
	/// </summary>
	private const int RankingCount = 50;
	/// <summary>
	/// Number of extra passcodes beyond the submission count that are still accepted; see
	/// PasscodeMatches.
	/// </summary>
	private const int PasscodeSlack = 5;
	/// <summary>
	/// A tournament ID is scheduleID * this + the day number since the Unix epoch, so integer
	/// division recovers the schedule; e.g. schedule 7 on day 19000 gives 719000, and 719000 /
	/// 100000 = 7.
	/// </summary>
	private const long TournamentIDsPerSchedule = 100000;

	/// <summary>
	/// Type bytes tag each object in a reply. Type 0 is not used here, and Answer writes it to mark
	/// the end of the stream.
	/// </summary>
	private const byte ResponseError = 1;
	private const byte ResponseHeaders = 2;
	private const byte ResponsePlayerProfile = 3;
	private const byte TournamentSchedules = 4;
	private const byte ClanRankings = 5;
	private const byte OverallMVPRankings = 6;
	private const byte ClanMVPRankings = 7;

	/// <summary>
	/// State bytes written to the client, chosen by State by comparing Now with StartDate and
	/// EndDate.
	/// </summary>
	private const byte State_Upcoming = 0;
	private const byte State_Happening = 0x88;
	private const byte State_Ended = 0xff;

	/// <summary>
	/// Appended after the body when HashMatches computes the checksum.
	/// </summary>
	private static readonly byte[] SecretSalt = new byte[10];
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Each registration takes the next value, so player IDs start at 1 and 0 never names a player.
	/// </summary>
	private ulong nextPlayerID = 1;
	private Dictionary<ulong, Player> players = new Dictionary<ulong, Player>();
	private Dictionary<long, TournamentSchedule> schedules = new Dictionary<long, TournamentSchedule>();

	public TimeSpan ClockOffset { get; set; }

	/// <summary>
	/// Shifted clock used for every timestamp and state decision, so setting ClockOffset moves the
	/// server into another day.
	/// </summary>
	private DateTime Now
	{
		get { return DateTime.UtcNow + ClockOffset; }
	}

	private class Player
	{
		public ulong PlayerID;
		public string PlayerKey;
		public string Name;
		public bool DisplaySocialImage;
		public SocialNetwork MainSocialNetwork;
		public Dictionary<SocialNetwork, string> SocialNetworkIDs = new Dictionary<SocialNetwork, string>();
		public string ProfileData;
		public DateTime LastOnline;
	}

	/// <summary>
	/// Its tournament list only grows, topped up by GetSchedule.
	/// </summary>
	private class TournamentSchedule
	{
		public long TournamentScheduleID;
		public string TournamentScheduleData = "{}";
		public List<Tournament> Tournaments = new List<Tournament>();
	}

	private class Tournament
	{
		public long TournamentID;
		public TournamentSchedule Schedule;
		public DateTime StartDate;
		public DateTime EndDate;
		public int MaxPlayers = 10000;
		public TournamentScoringType ScoreType = TournamentScoringType.OverallBest;
		public long ScoreSeed;
		public string TournamentData;
		public List<Entry> Entries = new List<Entry>();
	}

	/// <summary>
	/// One player's participation in one tournament. Scores keeps the best score per scope.
	/// Submissions counts accepted submissions and drives the passcode check. PreviousRank is the
	/// overall rank captured just before the latest submission to the tournament.
	/// </summary>
	private class Entry
	{
		public Player Player;
		public ulong ClanID;
		public Dictionary<ulong, long> Scores = new Dictionary<ulong, long>();
		public int Submissions;
		public string ScoreData;
		public DateTime LastScoreTime;
		public int PreviousRank;
	}

	/// <summary>
	/// Lets handlers choose the error type; Answer reports any other exception as BadRequest.
	/// </summary>
	private class RequestError : Exception
	{
		public ErrorType Type;

		public RequestError(ErrorType type, string detail) : base(detail)
		{
			this.Type = type;
		}
	}

	/// <summary>
	/// Collects typed objects in order. Each writer runs at once inside Add, so the bytes reflect
	/// state at the moment Add is called, not when the reply is sent.
	/// </summary>
	private class Reply
	{
		public List<KeyValuePair<byte, byte[]>> Objects = new List<KeyValuePair<byte, byte[]>>();

		public void Add(byte type, Action<ExtendedDataOutputStream> writer)
		{
			var memStream = new MemoryStream();
			using (var s = new ExtendedDataOutputStream(memStream))
			{
				writer(s);
				s.Flush();
			}
			Objects.Add(new KeyValuePair<byte, byte[]>(type, memStream.ToArray()));
		}

		public void AddError(ErrorType type, string detail)
		{
			Add(ResponseError, s => s.WriteUTF(type + ": " + detail));
		}
	}

	public override TestResponse PrepareResponse(string url, byte[] postData, Dictionary<string, string> headers)
	{
		// Only the segment after the last '/' selects a handler; any other value gets a 404
		// response with no body.
		string api = url.Substring(url.LastIndexOf('/') + 1);
		switch (api)
		{
		case "checkRegistered":
			return Answer(postData, CheckRegistered);
		case "login":
			return Answer(postData, Login);
		case "register":
			return Answer(postData, Register);
		case "updateProfile":
			return Answer(postData, UpdateProfile);
		case "getPlayerProfile":
			return Answer(postData, GetPlayerProfile);
		case "joinTournament":
			return Answer(postData, JoinTournament);
		case "getTournaments":
			return Answer(postData, GetTournaments);
		case "submitScore":
			return Answer(postData, SubmitScore);
		case "getRankings":
			return Answer(postData, GetRankings);
		}
		return new TestResponse(null, "404 Not Found: " + url, new Dictionary<string, string>());
	}

	/// <summary>
	/// Every reply starts with the headers object, then the handler's objects. On any exception,
	/// everything after the headers is discarded and one error object is added, so the client sees
	/// either results or an error after the headers.
	/// </summary>
	private TestResponse Answer(byte[] data, Action<ExtendedDataInputStream, Reply> apiCall)
	{
		var reply = new Reply();
		reply.Add(ResponseHeaders, WriteHeaders);
		try
		{
			// Checked before hashing, so HashMatches always has a full digest to compare against.
			if (data == null || data.Length < RequestHeaderLength + HashLength)
				throw new RequestError(ErrorType.BadRequest, "request too short");
			if (!HashMatches(data))
				throw new RequestError(ErrorType.BadRequest, "request checksum does not match");

			int bodyStart = RequestHeaderLength + HashLength;
			// The MemoryStream reads the bytes after the digest in place, and the gzip stream
			// unpacks them.
			using (var input = new ExtendedDataInputStream(new GZipInputStream(new MemoryStream(data, bodyStart, data.Length - bodyStart, false))))
			{
				// These three fields come before every API payload and are read only to advance
				// the stream.
				input.ReadByte();									// useTestDatabase
				input.ReadUTF();									// appID
				input.ReadUTF();									// requiredActionID
				apiCall(input, reply);
			}
		}
		catch (Exception e)
		{
			var error = e as RequestError;
			// Index 0 is the headers object added above, and it is kept.
			reply.Objects.RemoveRange(1, reply.Objects.Count - 1);
			reply.AddError(error != null ? error.Type : ErrorType.BadRequest, e.Message);
		}

		var outputMemStream = new MemoryStream();
		using (var outputZipStream = new GZipOutputStream(outputMemStream))
		using (var outputStream = new ExtendedDataOutputStream(outputZipStream))
		{
			// Each object goes out as a type byte, an int length and then its bytes; a zero type
			// with a zero length ends the stream.
			foreach (var obj in reply.Objects)
			{
				outputStream.WriteByte(obj.Key);
				outputStream.WriteInt(obj.Value.Length);
				outputStream.Write(obj.Value);
			}
			outputStream.WriteByte(0);
			outputStream.WriteInt(0);
			outputStream.Flush();
			// Finish writes the gzip trailer so the memory stream is complete when ToArray reads
			// it below.
			outputZipStream.Finish();
		}
		return new TestResponse(outputMemStream.ToArray(), string.Empty, new Dictionary<string, string>());
	}

	/// <summary>
	/// Computes SHA-1 over the body followed by SecretSalt and compares it byte by byte with the
	/// digest stored after the header.
	/// </summary>
	private static bool HashMatches(byte[] data)
	{
		int bodyStart = RequestHeaderLength + HashLength;
		using (var sha1 = System.Security.Cryptography.SHA1.Create())
		{
			sha1.TransformBlock(data, bodyStart, data.Length - bodyStart, null, 0);
			sha1.TransformFinalBlock(SecretSalt, 0, SecretSalt.Length);
			for (int i = 0; i < HashLength; i++)
			{
				if (sha1.Hash[i] != data[RequestHeaderLength + i])
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Looks the player up by key alone. It passes long.MinValue as the last refresh, so every
	/// ended tournament the player joined is also written.
	/// </summary>
	private void CheckRegistered(ExtendedDataInputStream input, Reply reply)
	{
		string playerKey = input.ReadUTF();
		Player player = players.Values.FirstOrDefault(p => p.PlayerKey == playerKey);
		if (player == null)
			throw new RequestError(ErrorType.PlayerNotFound, "no player is registered with this key");

		player.LastOnline = Now;
		reply.Add(ResponsePlayerProfile, s => WriteProfile(s, player, 0));
		reply.Add(TournamentSchedules, s => WriteSchedules(s, AllSchedules(), player, long.MinValue, null));
	}

	/// <summary>
	/// Arguments are evaluated left to right, so the ID is read before the key, matching the stream
	/// order.
	/// </summary>
	private void Login(ExtendedDataInputStream input, Reply reply)
	{
		Player player = Authenticate(input.ReadUnsignedLong(), input.ReadUTF());
		long notificationTimestamp = input.ReadLong();

		player.LastOnline = Now;
		reply.Add(ResponsePlayerProfile, s => WriteProfile(s, player, 0));
		reply.Add(TournamentSchedules, s => WriteSchedules(s, AllSchedules(), player, notificationTimestamp, null));
	}

	private void Register(ExtendedDataInputStream input, Reply reply)
	{
		string playerKey = input.ReadUTF();
		var player = new Player();
		player.PlayerKey = playerKey;
		ReadProfile(input, player, true);
		input.ReadUnsignedLong();									// userID
		input.ReadByte();											// testPlayer

		Player existing = players.Values.FirstOrDefault(p => p.PlayerKey == playerKey);
		if (existing != null)
		{
			// A duplicate key is answered with an error object followed by the existing player's
			// ID. Nothing is thrown here, so Answer does not discard the ID.
			reply.AddError(ErrorType.PlayerAlreadyExists, "a player is already registered with this key");
			reply.Add(ResponsePlayerProfile, s => s.WriteUnsignedLong(existing.PlayerID));
			return;
		}

		player.PlayerID = nextPlayerID++;
		player.LastOnline = Now;
		players[player.PlayerID] = player;
		reply.Add(ResponsePlayerProfile, s => s.WriteUnsignedLong(player.PlayerID));
	}

	/// <summary>
	/// Profile fields are replaced as a whole, including the social network map, so networks
	/// missing from the update are dropped.
	/// </summary>
	private void UpdateProfile(ExtendedDataInputStream input, Reply reply)
	{
		Player player = Authenticate(input.ReadUnsignedLong(), input.ReadUTF());
		var update = new Player();
		ReadProfile(input, update, false);
		input.ReadUnsignedLong();									// userID

		player.Name = update.Name;
		player.DisplaySocialImage = update.DisplaySocialImage;
		player.MainSocialNetwork = update.MainSocialNetwork;
		player.SocialNetworkIDs = update.SocialNetworkIDs;
		player.ProfileData = update.ProfileData;
		player.LastOnline = Now;
		reply.Add(ResponsePlayerProfile, s => WriteProfile(s, player, 0));
	}

	/// <summary>
	/// A nonzero network byte switches the lookup from player ID to the ID stored for that network.
	/// The tournament ID only decides which entry's clan goes into the profile.
	/// </summary>
	private void GetPlayerProfile(ExtendedDataInputStream input, Reply reply)
	{
		ulong playerID = input.ReadUnsignedLong();
		var socialNetwork = (SocialNetwork)input.ReadByte();
		Player player;
		if (socialNetwork != 0)
		{
			string socialNetworkID = input.ReadUTF();
			player = players.Values.FirstOrDefault(p => p.SocialNetworkIDs.ContainsKey(socialNetwork) && p.SocialNetworkIDs[socialNetwork] == socialNetworkID);
		}
		else
		{
			players.TryGetValue(playerID, out player);
		}
		input.ReadLong();											// tournamentScheduleID
		long tournamentID = input.ReadLong();

		if (player == null)
			throw new RequestError(ErrorType.PlayerNotFound, "no such player");

		reply.Add(ResponsePlayerProfile, s => WriteProfile(s, player, tournamentID));
	}

	/// <summary>
	/// Refuses ended tournaments, repeat joins and full tournaments; upcoming tournaments can be
	/// joined. The reply holds only this tournament's schedule, with the joined tournament written
	/// first.
	/// </summary>
	private void JoinTournament(ExtendedDataInputStream input, Reply reply)
	{
		Player player = Authenticate(input.ReadUnsignedLong(), input.ReadUTF());
		Tournament tournament = GetTournament(input.ReadLong());
		ulong clanID = input.ReadUnsignedLong();
		long scheduleTimestamp = input.ReadLong();

		if (State(tournament) == State_Ended)
			throw new RequestError(ErrorType.TournamentsNotFound, "the tournament has ended");
		if (FindEntry(tournament, player) != null)
			throw new RequestError(ErrorType.PlayerAlreadyInTournament, "the player has already joined this tournament");
		if (tournament.Entries.Count >= tournament.MaxPlayers)
			throw new RequestError(ErrorType.TournamentsNotFound, "the tournament is full");

		var entry = new Entry();
		entry.Player = player;
		entry.ClanID = clanID;
		tournament.Entries.Add(entry);
		player.LastOnline = Now;
		reply.Add(TournamentSchedules, s => WriteSchedules(s, new[] { tournament.Schedule }, player, scheduleTimestamp, tournament));
	}

	private void GetTournaments(ExtendedDataInputStream input, Reply reply)
	{
		// An unknown player ID is allowed here. FindPlayer returns null, and tournaments are then
		// written without entry details.
		Player player = FindPlayer(input.ReadUnsignedLong());
		long scheduleID = input.ReadLong();
		long tournamentID = input.ReadLong();
		long lastRefresh = input.ReadLong();

		Tournament tournament = null;
		TournamentSchedule schedule;
		// A nonzero schedule ID takes precedence over the tournament ID.
		if (scheduleID != 0)
		{
			schedule = GetSchedule(scheduleID);
		}
		else
		{
			tournament = GetTournament(tournamentID);
			schedule = tournament.Schedule;
		}
		reply.Add(TournamentSchedules, s => WriteSchedules(s, new[] { schedule }, player, lastRefresh, tournament));
	}

	/// <summary>
	/// Checks run in this order: the player has joined, the tournament is running, the passcode
	/// matches. Before the entry changes, every entry's current overall rank is stored as
	/// PreviousRank so that rank changes can be reported.
	/// </summary>
	private void SubmitScore(ExtendedDataInputStream input, Reply reply)
	{
		Player player = Authenticate(input.ReadUnsignedLong(), input.ReadUTF());
		Tournament tournament = GetTournament(input.ReadLong());
		ulong scope = input.ReadUnsignedLong();
		long score = input.ReadLong();
		int passcode = input.ReadInt();
		string scoreData = input.ReadByte() != 0 ? input.ReadUTF() : null;
		string profileData = input.ReadByte() != 0 ? input.ReadUTF() : null;
		input.ReadLong();											// schedule timestamp

		Entry entry = FindEntry(tournament, player);
		if (entry == null)
			throw new RequestError(ErrorType.BadRequest, "the player has not joined this tournament");
		if (State(tournament) != State_Happening)
			throw new RequestError(ErrorType.TournamentsNotFound, "the tournament is not running");
		if (!PasscodeMatches(tournament, entry.Submissions, passcode))
			throw new RequestError(ErrorType.BadRequest, "wrong score passcode");

		foreach (var e in tournament.Entries)
		{
			e.PreviousRank = Rank(tournament, e, 0);
		}
		long previousScore = ScoreOf(tournament, entry);
		long scopeScore;
		// Keeps the higher score per scope; e.g. an existing 40 and a submitted 25 leave 40, while
		// a new scope stores 25 as it is.
		entry.Scores[scope] = entry.Scores.TryGetValue(scope, out scopeScore) ? Math.Max(scopeScore, score) : score;
		entry.Submissions++;
		// LastScoreTime breaks ranking ties. It moves only when the combined score changes or on
		// the first submission, so a submission that does not change the score keeps the earlier
		// time.
		if (ScoreOf(tournament, entry) != previousScore || entry.Submissions == 1)
			entry.LastScoreTime = Now;
		if (scoreData != null)
			entry.ScoreData = scoreData;
		if (profileData != null)
			player.ProfileData = profileData;
		player.LastOnline = Now;

		reply.Add(TournamentSchedules, s => WriteTournament(s, tournament, player));
	}

	/// <summary>
	/// Without a positive tournament ID, the most recently ended tournament in the schedule is
	/// used. The leaderboard flags choose which ranking objects follow the schedule. Clan member
	/// rankings also need a nonzero clan ID.
	/// </summary>
	private void GetRankings(ExtendedDataInputStream input, Reply reply)
	{
		Player player = FindPlayer(input.ReadUnsignedLong());
		ulong clanID = input.ReadUnsignedLong();
		TournamentSchedule schedule = GetSchedule(input.ReadLong());
		long tournamentID = input.ReadLong();
		input.ReadLong();											// leagueID
		var leaderboards = (LeaderboardType)input.ReadInt();
		long lastRefresh = input.ReadLong();

		Tournament tournament;
		if (tournamentID > 0)
		{
			tournament = schedule.Tournaments.FirstOrDefault(t => t.TournamentID == tournamentID);
		}
		else
		{
			tournament = schedule.Tournaments.Where(t => State(t) == State_Ended).OrderByDescending(t => t.EndDate).FirstOrDefault();
		}
		if (tournament == null)
			throw new RequestError(ErrorType.TournamentsNotFound, "no such tournament");

		reply.Add(TournamentSchedules, s => WriteSchedules(s, new[] { schedule }, player, lastRefresh, tournament));
		if ((leaderboards & LeaderboardType.ClanRankings) != 0)
			reply.Add(ClanRankings, s => WriteClanRankings(s, tournament));
		if ((leaderboards & LeaderboardType.PlayerRankings) != 0)
			reply.Add(OverallMVPRankings, s => WritePlayerRankings(s, tournament, 0));
		if ((leaderboards & LeaderboardType.ClanMemberRankings) != 0 && clanID != 0)
			reply.Add(ClanMVPRankings, s => WritePlayerRankings(s, tournament, clanID));
	}

	private Player FindPlayer(ulong playerID)
	{
		Player player;
		players.TryGetValue(playerID, out player);
		return player;
	}

	private Player Authenticate(ulong playerID, string playerKey)
	{
		Player player = FindPlayer(playerID);
		if (player == null || player.PlayerKey != playerKey)
			throw new RequestError(ErrorType.PlayerNotFound, "no player " + playerID + " with this key");
		return player;
	}

	/// <summary>
	/// The profile layout shared by register and update; only registration carries the extra long.
	/// The main network's ID comes first, then further network/ID pairs until a zero network byte.
	/// </summary>
	private static void ReadProfile(ExtendedDataInputStream input, Player player, bool registering)
	{
		player.Name = input.ReadUTF();
		if (registering)
			input.ReadLong();										// scoreSubmitProgressKey
		player.DisplaySocialImage = input.ReadByte() != 0;
		player.MainSocialNetwork = (SocialNetwork)input.ReadByte();
		player.SocialNetworkIDs[player.MainSocialNetwork] = input.ReadUTF();
		while (true)
		{
			var socialNetwork = (SocialNetwork)input.ReadByte();
			if (socialNetwork == 0)
				break;
			player.SocialNetworkIDs[socialNetwork] = input.ReadUTF();
		}
		player.ProfileData = input.ReadUTF();
	}

	/// <summary>
	/// Each schedule is fetched through GetSchedule, which tops up its daily tournaments. The keys
	/// are copied to a list first, so the dictionary itself is not what is being enumerated.
	/// </summary>
	private IEnumerable<TournamentSchedule> AllSchedules()
	{
		return schedules.Keys.ToList().Select(GetSchedule);
	}

	/// <summary>
	/// Nonpositive IDs are refused, and any positive ID creates an empty schedule on first use.
	/// Each call then adds any missing tournament for yesterday, today and tomorrow, counted in UTC
	/// days since the epoch, each lasting exactly one day.
	/// </summary>
	private TournamentSchedule GetSchedule(long scheduleID)
	{
		if (scheduleID <= 0)
			throw new RequestError(ErrorType.TournamentsNotFound, "no tournament schedule " + scheduleID);

		TournamentSchedule schedule;
		if (!schedules.TryGetValue(scheduleID, out schedule))
		{
			schedule = new TournamentSchedule();
			schedule.TournamentScheduleID = scheduleID;
			schedules[scheduleID] = schedule;
		}

		// E.g. 2.5 days after the epoch gives today = 2, so tournaments for days 1, 2 and 3 are
		// ensured.
		long today = (long)Math.Floor((Now - Epoch).TotalDays);
		for (long day = today - 1; day <= today + 1; day++)
		{
			long tournamentID = scheduleID * TournamentIDsPerSchedule + day;
			if (!schedule.Tournaments.Any(t => t.TournamentID == tournamentID))
			{
				var tournament = new Tournament();
				tournament.TournamentID = tournamentID;
				tournament.Schedule = schedule;
				tournament.StartDate = Epoch.AddDays(day);
				tournament.EndDate = Epoch.AddDays(day + 1);
				// The seed depends only on the tournament ID, so the same ID always produces the
				// same passcode sequence.
				tournament.ScoreSeed = tournamentID * 0x5DEECE66DL + 11;
				tournament.TournamentData = TournamentData(day);
				schedule.Tournaments.Add(tournament);
			}
		}
		return schedule;
	}

	/// <summary>
	/// The schedule part of the ID must be positive. Looking it up creates the current three
	/// tournaments, so only those, or tournaments created on earlier lookups, are found.
	/// </summary>
	private Tournament GetTournament(long tournamentID)
	{
		Tournament tournament = null;
		if (tournamentID / TournamentIDsPerSchedule > 0)
		{
			tournament = GetSchedule(tournamentID / TournamentIDsPerSchedule).Tournaments.FirstOrDefault(t => t.TournamentID == tournamentID);
		}
		if (tournament == null)
			throw new RequestError(ErrorType.TournamentsNotFound, "no tournament " + tournamentID);
		return tournament;
	}

	/// <summary>
	/// A null player matches no entry, which lets lookups without a known player write tournaments
	/// without personal data.
	/// </summary>
	private static Entry FindEntry(Tournament tournament, Player player)
	{
		return player == null ? null : tournament.Entries.FirstOrDefault(e => e.Player == player);
	}

	/// <summary>
	/// Start is inclusive and end is exclusive: at exactly EndDate the tournament has already
	/// ended.
	/// </summary>
	private byte State(Tournament tournament)
	{
		DateTime now = Now;
		if (now < tournament.StartDate)
			return State_Upcoming;
		if (now < tournament.EndDate)
			return State_Happening;
		return State_Ended;
	}

	/// <summary>
	/// Replays the tournament's seeded sequence and accepts the passcode if it equals any of the
	/// first submissions + PasscodeSlack values; e.g. after 2 submissions, values 1 through 7 are
	/// checked.
	/// </summary>
	private static bool PasscodeMatches(Tournament tournament, int submissions, int passcode)
	{
		var random = new JavaRandom(tournament.ScoreSeed);
		for (int number = 1; number <= submissions + PasscodeSlack; number++)
		{
			if (random.NextInt() == passcode)
				return true;
		}
		return false;
	}

	/// <summary>
	/// TotalScore and DailyBest add the per-scope bests. Every other scoring type takes the single
	/// best. An entry with no scores counts as 0.
	/// </summary>
	private static long ScoreOf(Tournament tournament, Entry entry)
	{
		if (entry.Scores.Count == 0)
			return 0;
		switch (tournament.ScoreType)
		{
		case TournamentScoringType.TotalScore:
		case TournamentScoringType.DailyBest:
			return entry.Scores.Values.Sum();
		default:
			return entry.Scores.Values.Max();
		}
	}

	/// <summary>
	/// Only entries with at least one submission are ranked, and clan 0 means all clans. Higher
	/// scores come first, and on equal scores the earlier LastScoreTime ranks higher.
	/// </summary>
	private static List<Entry> Ranked(Tournament tournament, ulong clanID)
	{
		return tournament.Entries.Where(e => e.Submissions > 0 && (clanID == 0 || e.ClanID == clanID))
			.OrderByDescending(e => ScoreOf(tournament, e)).ThenBy(e => e.LastScoreTime).ToList();
	}

	/// <summary>
	/// An unranked entry gets 0, because IndexOf returns -1.
	/// </summary>
	private static int Rank(Tournament tournament, Entry entry, ulong clanID)
	{
		return Ranked(tournament, clanID).IndexOf(entry) + 1;
	}

	/// <summary>
	/// A positive value means the entry moved up; e.g. a previous rank of 5 and a current rank of 2
	/// give 3. The result is 0 when either rank is unknown.
	/// </summary>
	private static int RankChange(Entry entry, int rank)
	{
		return entry.PreviousRank == 0 || rank == 0 ? 0 : entry.PreviousRank - rank;
	}

	/// <summary>
	/// A clan's score is the sum of its submitting members' scores, and entries without a clan are
	/// left out. Equal sums keep their grouping order, because no tiebreak is applied.
	/// </summary>
	private static List<KeyValuePair<ulong, long>> RankedClans(Tournament tournament)
	{
		return tournament.Entries.Where(e => e.ClanID != 0 && e.Submissions > 0).GroupBy(e => e.ClanID)
			.Select(g => new KeyValuePair<ulong, long>(g.Key, g.Sum(e => ScoreOf(tournament, e))))
			.OrderByDescending(p => p.Value).ToList();
	}

	/// <summary>
	/// Milliseconds since the Unix epoch, truncated toward zero.
	/// </summary>
	private static long Milliseconds(DateTime date)
	{
		return (long)(date - Epoch).TotalMilliseconds;
	}

	/// <summary>
	/// Written when Answer first calls Add, before the handler runs, so the timestamp is the
	/// request time.
	/// </summary>
	private void WriteHeaders(ExtendedDataOutputStream s)
	{
		s.WriteByte(1);												// dataChanged
		s.WriteByte(1);												// successful
		s.WriteUTF(string.Empty);
		s.WriteLong(Milliseconds(Now));
	}

	/// <summary>
	/// The main network is written first because the sort is stable. Each pair carries a flag byte
	/// marking the main one, and a zero byte ends the list.
	/// </summary>
	private static void WriteSocialNetworks(ExtendedDataOutputStream s, Player player)
	{
		foreach (var pair in player.SocialNetworkIDs.OrderBy(p => p.Key == player.MainSocialNetwork ? 0 : 1))
		{
			s.WriteByte((byte)pair.Key);
			s.WriteUTF(pair.Value);
			s.WriteByte(pair.Key == player.MainSocialNetwork ? (byte)1 : (byte)0);
		}
		s.WriteByte(0);
	}

	private static void WriteScoreData(ExtendedDataOutputStream s, string scoreData)
	{
		s.WriteByte(scoreData != null ? (byte)1 : (byte)0);
		if (scoreData != null)
			s.WriteUTF(scoreData);
	}

	/// <summary>
	/// Only the clan ID depends on the tournament ID. A positive schedule part also creates that
	/// schedule through GetSchedule. The last int counts every tournament the player has joined
	/// across all schedules.
	/// </summary>
	private void WriteProfile(ExtendedDataOutputStream s, Player player, long tournamentID)
	{
		Entry entry = null;
		if (tournamentID / TournamentIDsPerSchedule > 0)
		{
			Tournament tournament = GetSchedule(tournamentID / TournamentIDsPerSchedule).Tournaments.FirstOrDefault(t => t.TournamentID == tournamentID);
			entry = tournament == null ? null : FindEntry(tournament, player);
		}

		s.WriteUnsignedLong(player.PlayerID);
		s.WriteUnsignedLong(entry != null ? entry.ClanID : 0);
		s.WriteLong(1);												// scoreSubmitProgressKey
		s.WriteUTF(player.Name ?? string.Empty);
		s.WriteByte(player.DisplaySocialImage ? (byte)1 : (byte)0);
		WriteSocialNetworks(s, player);
		s.WriteLong(0);												// cheaterType
		s.WriteUTF(player.ProfileData ?? string.Empty);
		s.WriteLong(Milliseconds(player.LastOnline));
		s.WriteInt(0);												// clan win trophies
		s.WriteInt(0);												// overall MVP trophies
		s.WriteInt(0);												// clan MVP trophies
		s.WriteInt(schedules.Values.SelectMany(sc => sc.Tournaments).Count(t => FindEntry(t, player) != null));
	}

	/// <summary>
	/// For each schedule, writes its tournaments that have not ended, plus ended ones the player
	/// joined whose end in epoch milliseconds is after lastRefresh. The requested tournament, if it
	/// belongs to this schedule, is always written first, even when it has ended. A zero long ends
	/// each schedule's list, and another ends the whole list.
	/// </summary>
	private void WriteSchedules(ExtendedDataOutputStream s, IEnumerable<TournamentSchedule> toWrite, Player player, long lastRefresh, Tournament requested)
	{
		foreach (var schedule in toWrite)
		{
			s.WriteLong(schedule.TournamentScheduleID);
			s.WriteInt(1);											// tournament type
			s.WriteUTF(schedule.TournamentScheduleData);

			var tournaments = new List<Tournament>();
			if (requested != null && requested.Schedule == schedule)
				tournaments.Add(requested);
			tournaments.AddRange(schedule.Tournaments.Where(t => t != requested &&
				(State(t) != State_Ended || (FindEntry(t, player) != null && Milliseconds(t.EndDate) > lastRefresh))));
			foreach (var tournament in tournaments)
			{
				WriteTournament(s, tournament, player);
			}
			s.WriteLong(0);
		}
		s.WriteLong(0);
	}

	/// <summary>
	/// The public fields are always written. The player's own block follows only when the player
	/// has an entry, and a byte flags whether it is present.
	/// </summary>
	private void WriteTournament(ExtendedDataOutputStream s, Tournament tournament, Player player)
	{
		s.WriteLong(tournament.TournamentID);
		s.WriteLong(Milliseconds(tournament.StartDate));
		s.WriteLong(Milliseconds(tournament.EndDate));
		s.WriteInt(tournament.MaxPlayers);
		s.WriteByte(State(tournament));
		s.WriteByte((byte)tournament.ScoreType);
		s.WriteLong(tournament.ScoreSeed);
		s.WriteUTF(tournament.TournamentData);
		s.WriteInt(tournament.Entries.Count);

		Entry entry = FindEntry(tournament, player);
		s.WriteByte(entry != null ? (byte)1 : (byte)0);
		if (entry == null)
			return;

		var clans = RankedClans(tournament);
		// Clan rank is the index + 1, so a clanless entry, or a clan with no submissions yet,
		// writes 0.
		int clanIndex = entry.ClanID == 0 ? -1 : clans.FindIndex(p => p.Key == entry.ClanID);
		int rank = Rank(tournament, entry, 0);
		s.WriteUnsignedLong(entry.ClanID);
		// Clan size counts every joined member, including those without submissions; a clanless
		// entry counts as a clan of one.
		s.WriteLong(entry.ClanID == 0 ? 1 : tournament.Entries.Count(e => e.ClanID == entry.ClanID));
		s.WriteLong(ScoreOf(tournament, entry));
		s.WriteLong(clanIndex < 0 ? 0 : clans[clanIndex].Value);
		s.WriteInt(clanIndex + 1);
		s.WriteInt(0);												// clan rank change
		s.WriteInt(entry.ClanID == 0 ? 0 : Rank(tournament, entry, entry.ClanID));
		s.WriteInt(0);												// rank change within the clan
		s.WriteInt(rank);
		s.WriteInt(RankChange(entry, rank));
		WriteScoreData(s, entry.ScoreData);
		s.WriteByte(0);												// trophies
	}

	private static void WriteClanRankings(ExtendedDataOutputStream s, Tournament tournament)
	{
		var clans = RankedClans(tournament);
		// At most RankingCount rows are written. A zero clan ID ends the list, since clanless
		// entries never appear in it.
		for (int i = 0; i < clans.Count && i < RankingCount; i++)
		{
			s.WriteUnsignedLong(clans[i].Key);
			s.WriteInt(i + 1);
			s.WriteLong(clans[i].Value);
			s.WriteInt(0);											// rank change
		}
		s.WriteUnsignedLong(0);
	}

	/// <summary>
	/// Clan ID 0 gives the overall list, which also writes each player's clan and rank change; a
	/// clan list leaves out the clan and writes a change of 0. A zero player ID ends the list.
	/// </summary>
	private static void WritePlayerRankings(ExtendedDataOutputStream s, Tournament tournament, ulong clanID)
	{
		var ranked = Ranked(tournament, clanID);
		for (int i = 0; i < ranked.Count && i < RankingCount; i++)
		{
			Entry entry = ranked[i];
			s.WriteUnsignedLong(entry.Player.PlayerID);
			s.WriteInt(i + 1);
			s.WriteUTF(entry.Player.Name ?? string.Empty);
			if (clanID == 0)
				s.WriteUnsignedLong(entry.ClanID);
			s.WriteByte(entry.Player.DisplaySocialImage ? (byte)1 : (byte)0);
			WriteSocialNetworks(s, entry.Player);
			s.WriteLong(Milliseconds(entry.Player.LastOnline));
			s.WriteLong(ScoreOf(tournament, entry));
			s.WriteInt(clanID == 0 ? RankChange(entry, i + 1) : 0);
			WriteScoreData(s, entry.ScoreData);
		}
		s.WriteUnsignedLong(0);
	}

	/// <summary>
	/// The anonymous objects serialize to JSON under these member names, and the coin and point
	/// amounts become strings.
	/// </summary>
	private static object Prize(string placeDisplay, string expression, int coins, int points)
	{
		return new { prizes = new { bas = coins.ToString(), pts = points.ToString() }, placeDisplay = placeDisplay, expression = expression };
	}

	/// <summary>
	/// Cycles through three fixed setups by day number modulo 3, so consecutive days differ; e.g.
	/// day 19000 gives 19000 % 3 = 1, which selects the second setup.
	/// </summary>
	private static string TournamentData(long day)
	{
		object tournamentInfo;
		object locationInfo;
		switch ((int)(day % 3))
		{
		case 0:
			tournamentInfo = new { outingDuration = 300, displayCount = 0, condition = "Catch as many fish as you can!", title = "Fish Fryday", fee = 100, minLevel = 1, premium = false };
			locationInfo = new { weather = "Sunny", waterCondition = "Clear" };
			break;
		case 1:
			tournamentInfo = new { outingDuration = 600, displayCount = 0, condition = "Catch as many fish as you can!", title = "Cash Classic", fee = 5, minLevel = 3, maxLevel = 30, premium = true };
			locationInfo = new { weather = "LightRain", waterCondition = "Murky" };
			break;
		default:
			tournamentInfo = new { outingDuration = 180, displayCount = 0, condition = "Catch as many fish as you can!", title = "Storm Chasers", fee = 0, minLevel = 5, premium = false, entryVideo = true };
			locationInfo = new { weather = "HeavyRain", waterCondition = "Murky" };
			break;
		}
		return JsonConvert.SerializeObject(new {
			tournamentInfo = tournamentInfo,
			locationInfo = locationInfo,
			completion = new { expression = "1", score = "@FishCount(\"\")", relevancy = "1", sort = "Bucket.Count" },
			winnings = new[] {
				Prize("1st Place", "tournamentPlace == 1", 100, 20),
				Prize("2nd Place", "tournamentPlace == 2", 50, 15),
				Prize("3rd Place", "tournamentPlace == 3", 35, 10),
				Prize("4th Place", "tournamentPlace == 4", 25, 8),
				Prize("5th Place", "tournamentPlace == 5", 20, 7),
				Prize("Top 10%", "tournamentPlace > 5 && tournamentPercentile <= .1", 5, 1),
			},
		});
	}
}
