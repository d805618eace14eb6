using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using Rebar.Util;
using Rebar.Sauron.Util;
using Rebar.Sauron.TeamPlay;

public class TestTeamPlayServer : TestServer
{
	private Player registeredPlayer;

	private TournamentSchedule schedule = new TournamentSchedule(1, new Tournament(1, new DateTime(2015, 6, 15, 0, 0, 0, DateTimeKind.Utc), new DateTime(2015, 6, 22, 0, 0, 0, DateTimeKind.Utc)),
																	new Tournament(2, new DateTime(2015, 6, 22, 0, 0, 0, DateTimeKind.Utc), new DateTime(2015, 6, 29, 0, 0, 0, DateTimeKind.Utc)),
																	new Tournament(3, new DateTime(2015, 6, 29, 0, 0, 0, DateTimeKind.Utc), new DateTime(2015, 7, 5, 0, 0, 0, DateTimeKind.Utc)),
																	new Tournament(4, new DateTime(2015, 7, 5, 0, 0, 0, DateTimeKind.Utc), new DateTime(2015, 7, 12, 0, 0, 0, DateTimeKind.Utc)),
																	new Tournament(5, new DateTime(2015, 7, 12, 0, 0, 0, DateTimeKind.Utc), new DateTime(2015, 7, 19, 0, 0, 0, DateTimeKind.Utc)),
																	new Tournament(6, new DateTime(2015, 7, 19, 0, 0, 0, DateTimeKind.Utc), new DateTime(2015, 7, 26, 0, 0, 0, DateTimeKind.Utc)));

	private class Player
	{
		public ulong PlayerID;
		public ulong ClanID;
		public long LeagueID;
		public string PlayerName;
		public bool DisplaySocialImage;
		public SocialNetwork SocialNetwork;
		public string SocialNetworkID;
		public string ProfileData;
		public int ClanTrophiesWon;
		public int MVPTrophiesWon;
		public int ClanMVPTrophiesWon;
		public int TournamentsParticipatedIn;

		public Player(ulong playerID, ulong clanID = 0UL, long leagueID = 0L, string playerName = null, bool displaySocialImage = false, SocialNetwork socialNetwork = SocialNetwork.Facebook, string socialNetworkID = "123456789",
						string profileData = null, int clanTrophiesWon = 0, int mvpTrophiesWon = 0, int clanMVPTrophiesWon = 0, int tournamentsParticipatedIn = 0)
		{
			this.PlayerID = playerID;
			this.ClanID = clanID;
			this.LeagueID = leagueID;
			this.PlayerName = playerName;
			this.DisplaySocialImage = displaySocialImage;
			this.SocialNetwork = socialNetwork;
			this.SocialNetworkID = socialNetworkID;
			this.ProfileData = profileData;
			this.ClanTrophiesWon = clanTrophiesWon;
			this.MVPTrophiesWon = mvpTrophiesWon;
			this.ClanMVPTrophiesWon = clanMVPTrophiesWon;
			this.TournamentsParticipatedIn = tournamentsParticipatedIn;
		}

		public byte Write(ExtendedDataOutputStream output)
		{
			output.WriteUnsignedLong(PlayerID);
			output.WriteUnsignedLong(ClanID);
			output.WriteLong(LeagueID);
			output.WriteUTF(PlayerName);
			output.WriteByte(DisplaySocialImage ? (byte)1 : (byte)0);
			output.WriteByte((byte)SocialNetwork);
			output.WriteUTF(SocialNetworkID);
			output.WriteUTF(ProfileData);
			output.WriteInt(ClanTrophiesWon);
			output.WriteInt(MVPTrophiesWon);
			output.WriteInt(ClanMVPTrophiesWon);
			output.WriteInt(TournamentsParticipatedIn);

			return 3;
		}
	}

	private class TournamentSchedule
	{
		public ulong TournamentScheduleID;
		public int TournamentType = 1;
		public string TournamentScheduleData;
		public List<Tournament> Tournaments;

		public TournamentSchedule(ulong tournamentScheduleID, params Tournament[] tournaments)
		{
			this.TournamentScheduleID = tournamentScheduleID;
			this.Tournaments = new List<Tournament>(tournaments);
		}

		public void Write(ExtendedDataOutputStream s, long timestamp)
		{
			foreach (var tournament in Tournaments)
			{
				s.WriteUnsignedLong(TournamentScheduleID);
				s.WriteInt(TournamentType);
				s.WriteUTF(TournamentScheduleData);

				if (tournament.State < 171 || (timestamp > 0 && timestamp < TimeUtil.ToSecondsSince1970(tournament.EndDate) * 1000.0 && tournament.PlayerRegistered))
				{
					tournament.Write(s);

					if (tournament.State <= 85)
						break;
				}
			}

			s.WriteUnsignedLong(0);
		}
	}

	private class Tournament
	{
		public const int State_Ended = 0xff;
		public const int State_Happening = 0x88;
		public const int State_Upcoming = 0;

		public long TournamentID;
		public DateTime StartDate;
		public DateTime EndDate;
		public byte State;
		public byte ScoreType;
		public long ScoreSeed;
		public string TournamentData;

		public bool PlayerRegistered;
		public ulong PlayerClanID;
		public long PlayerCount;
		public long PlayerScore;
		public long ClanScore;
		public int ClanRank;
		public int ClanRankChange;
		public int PlayerScoreClanRank;
		public int PlayerScoreClanRankChange;
		public int PlayerScoreRank;
		public int PlayerScoreRankChange;

		public Tournament(long tournamentID, DateTime startDate, DateTime endDate, int state = -1, byte scoreType = 4, long scoreSeed = 0, string tournamentData = null,
							bool playerRegistered = false, ulong playerClanID = 1, long playerCount = 1, long playerScore = 0, long clanScore = 0, int clanRank = 1, int clanRankChange = 0,
							int playerScoreClanRank = 1, int playerScoreClanRankChange = 0, int playerScoreRank = 1, int playerScoreRankChange = 0)
		{
			this.TournamentID = tournamentID;
			this.StartDate = startDate;
			this.EndDate = endDate;

			if (state < 0)
			{
				if (endDate < DateTime.Now)
					this.State = State_Ended;
				else if (startDate < DateTime.Now)
					this.State = State_Happening;
				else
					this.State = State_Upcoming;
			}
			else
				this.State = (byte)state;

			this.ScoreType = scoreType;
			this.ScoreSeed = scoreSeed;
			this.TournamentData = tournamentData;
			this.PlayerRegistered = playerRegistered;
			this.PlayerClanID = playerClanID;
			this.PlayerCount = playerCount;
			this.PlayerScore = playerScore;
			this.ClanScore = clanScore;
			this.ClanRank = clanRank;
			this.ClanRankChange = clanRankChange;
			this.PlayerScoreClanRank = playerScoreClanRank;
			this.PlayerScoreClanRankChange = playerScoreClanRankChange;
			this.PlayerScoreRank = playerScoreRank;
			this.PlayerScoreRankChange = playerScoreRankChange;
		}

		public void Write(ExtendedDataOutputStream s)
		{
			s.WriteLong(TournamentID);
			s.WriteLong((long)(TimeUtil.ToSecondsSince1970(StartDate) * 1000.0));
			s.WriteLong((long)(TimeUtil.ToSecondsSince1970(EndDate) * 1000.0));
			s.WriteByte(State);
			s.WriteByte(ScoreType);
			s.WriteLong(ScoreSeed);
			s.WriteUTF(TournamentData);
			s.WriteByte(PlayerRegistered ? (byte)1 : (byte)0);

			if (PlayerRegistered)
			{
				s.WriteUnsignedLong(PlayerClanID);
				s.WriteLong(PlayerCount);
				s.WriteLong(PlayerScore);
				s.WriteLong(ClanScore);
				s.WriteInt(ClanRank);
				s.WriteInt(ClanRankChange);
				s.WriteInt(PlayerScoreClanRank);
				s.WriteInt(PlayerScoreClanRankChange);
				s.WriteInt(PlayerScoreRank);
				s.WriteInt(PlayerScoreRankChange);
			}
		}
	}

	public override TestResponse PrepareResponse(string url, byte[] postData, Dictionary<string, string> headers)
	{
		if (url.EndsWith("/checkRegistered"))
			return PrepareResponse(postData, CheckRegistered);

		return new TestResponse(null, "Error", new Dictionary<string, string>());
	}

	private TestResponse PrepareResponse(byte[] data, Action<ExtendedDataInputStream, ExtendedDataOutputStream> apiCall)
	{
		// Skip 24 bytes of request header
		if (data.Length < 24)
			throw new Exception("request too short");

		using (var inputStream = new ExtendedDataInputStream(new GZipInputStream(new MemoryStream(data, 24, data.Length - 24, false))))
		using (var outputMemStream = new MemoryStream())
		using (var outputZipStream = new GZipOutputStream(outputMemStream))
		using (var outputStream = new ExtendedDataOutputStream(outputZipStream))
		{
			apiCall(inputStream, outputStream);
			WriteObject(outputStream, End);

			outputStream.Flush();
			outputZipStream.Finish();

			return new TestResponse(outputMemStream.ToArray(), string.Empty, new Dictionary<string, string>());
		}
	}

	private void WriteObject(ExtendedDataOutputStream actualStream, Func<ExtendedDataOutputStream, byte> writer)
	{
		using (var memStream = new MemoryStream())
		using (var s = new ExtendedDataOutputStream(memStream))
		{
			byte type = writer(s);
			s.Flush();
			byte[] data = memStream.ToArray();
			actualStream.WriteByte(type);
			actualStream.WriteInt(data.Length);

			actualStream.Write(data);
		}
	}

	private void CheckRegistered(ExtendedDataInputStream input, ExtendedDataOutputStream output)
	{
		WriteObject(output, Timestamps);

		if (registeredPlayer != null)
			WriteObject(output, registeredPlayer.Write);

		WriteObject(output, s => RecentAndUpcomingTournaments(s, 0));
	}

	private byte End(ExtendedDataOutputStream output)
	{
		return 0;
	}

	private byte Error(ExtendedDataOutputStream output, string error)
	{
		output.WriteUTF(error);
		return 1;
	}

	private byte Timestamps(ExtendedDataOutputStream output)
	{
		long time = (long)(TimeUtil.ToSecondsSince1970(TimeUtil.BestGuessCurrentDateTime) * 1000.0);  // approximate servers
		output.WriteLong(time);
		output.WriteLong(time);
		output.WriteLong(time);

		return 2;
	}

	private byte RecentAndUpcomingTournaments(ExtendedDataOutputStream s, long timestamp)
	{
		schedule.Write(s, timestamp);

		s.WriteUnsignedLong(0);

		return 4;
	}
}
