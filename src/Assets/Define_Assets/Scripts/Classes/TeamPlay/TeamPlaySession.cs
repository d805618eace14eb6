/*
 * Builds, signs and sends binary requests to a remote tournament service, then folds the decoded
 * replies into shared factory caches. Each operation passes APICall two lambdas: one that writes
 * its request body and one that parses the reply bytes. APICallCoroutine wraps the body in a
 * header, a SHA-1 digest and gzip, posts it, decompresses the answer and hands it to the parser
 * before calling back. Parsers first run HandleStandardObjects for the error, header and
 * controller-name objects, then walk the typed objects to update cached players, schedules,
 * tournaments and score lists. LocalPlayer is shared state: login and register set its ID and
 * registration state, and UpdateProfile, Join and SubmitScore throw unless it is an existing
 * player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Sauron.Util;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron.TeamPlay {
	public class TeamPlaySession {
		/// <summary>
		/// Type codes that tag each response object in a reply. Code 1 is matched as a literal in
		/// HandleStandardObjects and carries an error message.
		/// </summary>
		private const byte ResponseHeaders = 2;
		private const byte ResponsePlayerProfile = 3;
		private const byte TournamentSchedules = 4;
		private const byte ClanRankings = 5;
		private const byte OverallMVPRankings = 6;
		private const byte ClanMVPRankings = 7;
		private const byte ResponseSessionControllerName = 10;
		public const string NoActionRequirement = "";

		/// <summary>
		/// Fed into the SHA-1 after the compressed body in APICallCoroutine, so the digest covers
		/// the body followed by these bytes.
		/// </summary>
		private static readonly byte[] SecretSalt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Static, so it is shared by every session. While it is true, APICallCoroutine answers
		/// each call with a Disabled error and makes no request.
		/// </summary>
		private static bool disabled = false;

		public static readonly DateTime NoTimeRequirement = TimeUtil.ConvertMillisecondsSince1970ToDateTime(0L);

		/// <summary>
		/// Optional; it is null unless a server is passed to the constructor. It is handed to every
		/// SauronRequest.
		/// </summary>
		private TestServer testServer;

		/// <summary>
		/// Rejects a null or empty appID, creates the schedule, tournament, player and score-list
		/// factories bound to this session, and builds the URL base with appID as the host prefix.
		/// ClanFactory is not created here and must be assigned before ParseClanRankings runs,
		/// because that method calls ClanFactory.GetCached.
		/// </summary>
		public TeamPlaySession(string appID, TestServer server = null) {
			if(string.IsNullOrEmpty(appID)) {
				throw new ArgumentException("appID must be non-empty");
			}

			this.AppID = appID;
			this.testServer = server;
			this.TournamentScheduleFactory = new TournamentScheduleFactory(this);
			this.TournamentFactory = new TournamentFactory(this);
			this.PlayerFactory = new PlayerFactory(this);

			this.PlayerScoreListFactory = new ScoreListFactory<PlayerScore>(this);
			this.ClanScoreListFactory = new ScoreListFactory<ClanScore>(this);

			this.TeamPlayURLBase = "https://" + appID + ".teamplay.valdarel.com/teamPlay/";
		}
		/// <summary>
		/// A playerID of 0 means the ID is unknown, so the player is looked up by key through
		/// checkRegistered. Otherwise the cached local player gets the ID and key before the login
		/// call goes out. notificationKey is read only when playerID is nonzero.
		/// </summary>
		public void Login(string playerKey, ulong playerID, TournamentNotificationKey notificationKey, TeamPlayCallback<LocalPlayer> callback) {
			if(playerID == 0) {
				this.CheckRegistered(playerKey, callback);
			} else {
				this.LocalPlayer = this.PlayerFactory.GetCachedOrCreateNewLocalPlayer(playerID);
				this.LocalPlayer.PlayerKey = playerKey;
				this.Login(playerID, playerKey, notificationKey.Timestamp, callback);
			}
		}

		private string TeamPlayURLBase { get; set; }
		public string AppID { get; private set; }
		public bool UseTestDatabase { get; set; }
		private LocalPlayer localPlayer = null;
		/// <summary>
		/// The first read with no player set asks PlayerFactory for a local player with ID 0, so
		/// code that runs before login still has an object to fill in. Refresh and
		/// ParseTournamentSchedules read the localPlayer field directly, so they skip this lazy
		/// creation.
		/// </summary>
		public LocalPlayer LocalPlayer {
			get {
				if(this.localPlayer == null) {
					this.LocalPlayer = this.PlayerFactory.GetCachedOrCreateNewLocalPlayer(0);
				}
				return this.localPlayer;
			}
			private set {
				this.localPlayer = value;
			}
		}

		public static bool Disabled {
			get {
				return TeamPlaySession.disabled;
			}
			set {
				TeamPlaySession.disabled = value;
			}
		}

		/// <summary>
		/// Takes the earliest LastUpdate across all cached schedules. For example, schedules
		/// updated at 10:00 and 09:30 give a key of 09:30. With no schedules it stays
		/// DateTime.MaxValue. Login sends its timestamp to the server.
		/// </summary>
		public TournamentNotificationKey TournamentNotificationKey {
			get {
				DateTime searchTime = DateTime.MaxValue;
				foreach(var schedule in this.TournamentScheduleFactory.AllTournamentSchedules) {
					var updateTime = schedule.LastUpdate;
					searchTime = searchTime < updateTime ? searchTime : updateTime;
				}
				return new TournamentNotificationKey(searchTime);
			}
		}

		/// <summary>
		/// Each schedule is refreshed with a null callback, so the results only land in the caches.
		/// </summary>
		public void RefreshAllTournaments() {
			foreach(var schedule in this.TournamentScheduleFactory.AllTournamentSchedules) {
				schedule.GetCurrentTournaments(null);
			}
		}

		public IClanFactory ClanFactory { get; set; }
		public IPlayerFactory PlayerFactory { get; set; }
		public ITournamentFactory TournamentFactory { get; set; }
		public ITournamentScheduleFactory TournamentScheduleFactory { get; set; }

		internal ScoreListFactory<PlayerScore> PlayerScoreListFactory { get;set; }
		internal ScoreListFactory<ClanScore> ClanScoreListFactory { get; set; }

		/// <summary>
		/// Sends only the key. A profile object makes the local player an existing player. A
		/// PlayerNotFound error marks it NewPlayer, and the caller can then register it.
		/// </summary>
		internal void CheckRegistered(string playerKey, TeamPlayCallback<LocalPlayer> callback) {
			this.APICall("checkRegistered", string.Empty, this.CallbackAdapter<LocalPlayer>(callback), (stream) => {
				stream.WriteUTF(playerKey);
			}, (data) => {
				Response<LocalPlayer> response = new Response<LocalPlayer>();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.ResponsePlayerProfile:
						this.ParsePlayerProfile(obj, response, 0, true);
						// The key is set after parsing because ParsePlayerProfile can replace
						// LocalPlayer with the cached instance for the returned ID.
						this.LocalPlayer.PlayerKey = playerKey;
						// MinValue lowers every cached tournament's LastUpdate to the earliest
						// possible time.
						this.ResetTournamentUpdateTime(DateTime.MinValue);
						break;
					case TeamPlaySession.TournamentSchedules:
						this.ParseTournamentSchedules(obj, response);
						break;
					}
				}
				response.Value = this.LocalPlayer;

				if(response.Error != null && response.Error.Type == ErrorType.PlayerNotFound) {
					this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.NewPlayer;
				}
				return response;
			});
		}

		/// <summary>
		/// Only lowers times and never raises them. With a timestamp of 11:00, a tournament last
		/// updated at 12:00 drops to 11:00, and one at 10:00 is left unchanged.
		/// </summary>
		private void ResetTournamentUpdateTime(DateTime tournamentNotificationTimestamp) {
			foreach(var tournament in this.TournamentFactory.CachedTournaments) {
				if(tournament.LastUpdate > tournamentNotificationTimestamp) {
					tournament.LastUpdate = tournamentNotificationTimestamp;
				}
			}
		}

		/// <summary>
		/// The timestamp goes out as seconds from TimeUtil times 1000, cast to long. For example,
		/// 1.5 s becomes 1500.
		/// </summary>
		private void Login(ulong playerID, string playerKey, DateTime tournamentNotificationTimestamp, TeamPlayCallback<LocalPlayer> callback) {
			this.APICall("login", string.Empty, this.CallbackAdapter<LocalPlayer>(callback), stream => {
				stream.WriteUnsignedLong(playerID);
				stream.WriteUTF(playerKey);
				stream.WriteLong((long)(TimeUtil.ToSecondsSince1970(tournamentNotificationTimestamp) * 1000L));
			}, data => {
				Response<LocalPlayer> response = new Response<LocalPlayer>();
				this.HandleStandardObjects(response, data);
				response.Value = this.LocalPlayer;
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.ResponsePlayerProfile:
						this.ParsePlayerProfile(obj, response, 0, true);
						this.ResetTournamentUpdateTime(tournamentNotificationTimestamp);
						break;
					case TeamPlaySession.TournamentSchedules:
						this.ParseTournamentSchedules(obj, response);
						break;
					}
				}

				// PlayerID is reset to 0 so that the next public Login call takes the
				// checkRegistered path instead of retrying this ID.
				if(response.Error != null && response.Error.Type == ErrorType.PlayerNotFound) {
					this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.NewPlayer;
					this.LocalPlayer.PlayerID = 0;
				}
				return response;
			});
		}

		/// <summary>
		/// The player ID is read once, when the call is made, and captured for the writer. This
		/// call only handles schedule objects.
		/// </summary>
		private void Refresh(DateTime timestamp, TeamPlayCallback callback) {
			var pid = this.localPlayer.PlayerID;
			this.APICall("refresh", string.Empty, callback,  stream => {
				stream.WriteUnsignedLong(pid);
				stream.WriteLong((long)(TimeUtil.ToSecondsSince1970(timestamp) * 1000L));
			}, data => {
				Response response = new Response();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.TournamentSchedules:
						this.ParseTournamentSchedules(obj, response);
						break;
					}
				}
				return response;
			});
		}

		/// <summary>
		/// The request carries the key, name, a fixed long of 1, the image flag, the main network
		/// and its ID, the other networks as byte/string pairs, profile data, user ID and test
		/// flag. The main network is skipped in the loop because it was already written.
		/// </summary>
		internal void Register(string playerKey, TeamPlayCallback<LocalPlayer> callback) {
			this.APICall("register", string.Empty, this.CallbackAdapter<LocalPlayer>(callback), stream => {
				stream.WriteUTF(playerKey);
				stream.WriteUTF(this.LocalPlayer.Name);
				stream.WriteLong(1);										// scoreSubmitProgressKey
				stream.WriteByte(this.LocalPlayer.DisplaySocialImage ? (byte)1 : (byte)0);
				stream.WriteByte((byte)this.LocalPlayer.MainSocialNetwork.Value);
				stream.WriteUTF(this.localPlayer.GetSocialNetworkID(this.LocalPlayer.MainSocialNetwork.Value));
				foreach(var pair in this.LocalPlayer.GetSocialNetworkIDs()) {
					if(pair.Key == this.LocalPlayer.MainSocialNetwork) {
						continue;
					}
					stream.WriteByte((byte)pair.Key);					// socialNetwork
					stream.WriteUTF(pair.Value);						// socialNetworkId
				}
				// A zero byte ends the network list. This is the same terminator that
				// ReadSocialNetworks expects when reading.
				stream.WriteByte(0);
				stream.WriteUTF(this.LocalPlayer.ProfileData);
				stream.WriteUnsignedLong(RequestParameters.Instance.UserID);
				stream.WriteByte(this.LocalPlayer.TestPlayer ? (byte)1 : (byte)0);
			}, data => {
				Response<LocalPlayer> response = new Response<LocalPlayer>();
				this.HandleStandardObjects(response, data);

				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch (obj.Type) {
					case ResponsePlayerProfile:
						this.LocalPlayer.PlayerKey = playerKey;
						// Only the leading player ID is read from this profile object; the rest of
						// its payload is not parsed here.
						using (var dataStream = obj.OpenStream()) {
							this.LocalPlayer.PlayerID = dataStream.ReadUnsignedLong();
						}
						this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.ExistingPlayer;
						response.Value = this.LocalPlayer;
						break;
					default:
						break;
					}
				}
				return response;
			});
		}

		/// <summary>
		/// Throws before anything is sent unless the player is registered. The layout matches
		/// register, except that the ID and key come first and the progress key and test flag are
		/// left out. The reply is parsed with initializeLocalPlayer false, so the local profile
		/// data is compared with the server's rather than overwritten.
		/// </summary>
		internal void UpdateProfile(TeamPlayCallback<LocalPlayer> callback) {
			if(this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
				throw new InvalidOperationException("Local player must be logged in before you can update their profile.");
			}

			this.APICall("updateProfile", string.Empty, this.CallbackAdapter<LocalPlayer>(callback), stream => {
				stream.WriteUnsignedLong(this.LocalPlayer.PlayerID);
				stream.WriteUTF(this.LocalPlayer.PlayerKey);
				stream.WriteUTF(this.LocalPlayer.Name);
				stream.WriteByte(this.LocalPlayer.DisplaySocialImage ? (byte)1 : (byte)0);
				stream.WriteByte((byte)this.LocalPlayer.MainSocialNetwork.Value);
				stream.WriteUTF(this.LocalPlayer.GetSocialNetworkID(this.LocalPlayer.MainSocialNetwork.Value));
				foreach(var pair in this.LocalPlayer.GetSocialNetworkIDs()) {
					if(pair.Key == this.LocalPlayer.MainSocialNetwork) {
						continue;
					}
					stream.WriteByte((byte)pair.Key);					// socialNetwork
					stream.WriteUTF(pair.Value);						// socialNetworkId
				}
				stream.WriteByte(0);
				stream.WriteUTF(this.LocalPlayer.ProfileData);
				stream.WriteUnsignedLong(RequestParameters.Instance.UserID);
			}, data => {
				Response<LocalPlayer> response = new Response<LocalPlayer>();
				this.HandleStandardObjects(response, data);

				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.ResponsePlayerProfile:
						this.ParsePlayerProfile(obj, response, 0, false);
						response.Value = this.LocalPlayer;
						break;
					}
				}
				return response;
			});
		}

		/// <summary>
		/// A null clan is sent as ID 0. The schedule's LastUpdate is converted to UTC before it
		/// becomes milliseconds. Value is set to the passed tournament only when the reply contains
		/// a schedules object.
		/// </summary>
		internal void Join(Tournament tournament, Clan clan, TeamPlayCallback<Tournament> callback) {
			if(this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
				throw new InvalidOperationException("Local player must be logged in before you can join tournaments.");
			}

			this.APICall("joinTournament", string.Empty, this.CallbackAdapter<Tournament>(callback), stream => {
				stream.WriteUnsignedLong(this.LocalPlayer.PlayerID);
				stream.WriteUTF(this.LocalPlayer.PlayerKey);
				stream.WriteLong(tournament.TournamentID);
				stream.WriteUnsignedLong(clan != null ? (ulong)clan.ClanID : 0);
				stream.WriteLong((long)(TimeUtil.ToSecondsSince1970(tournament.TournamentSchedule.LastUpdate.ToUniversalTime()) * 1000L));
			}, data => {
				Response<Tournament> response = new Response<Tournament>();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.TournamentSchedules:
						this.ParseTournamentSchedules(obj, response);
						response.Value = tournament;
						break;
					}
				}
				return response;
			});
		}

		/// <summary>
		/// Value2 holds the tournaments from the last schedules object in the reply. Value is
		/// looked up from the cache after parsing, so it reflects any updates just applied.
		/// </summary>
		internal void GetTournaments(long tournamentScheduleID, long tournamentID, DateTime lastTournamentScheduleRefresh, string actionRequirement, TeamPlayCallback<TournamentSchedule, Tournament[]> callback) {
			this.APICall("getTournaments", actionRequirement, this.CallbackAdapter<TournamentSchedule, Tournament[]>(callback), stream => {
				stream.WriteUnsignedLong(this.LocalPlayer.PlayerID);
				stream.WriteLong(tournamentScheduleID);
				stream.WriteLong(tournamentID);
				stream.WriteLong((long)(TimeUtil.ToSecondsSince1970(lastTournamentScheduleRefresh) * 1000L));
			}, data => {
				Response<TournamentSchedule, Tournament[]> response = new Response<TournamentSchedule, Tournament[]>();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.TournamentSchedules:
						response.Value2 = this.ParseTournamentSchedules(obj, response);
						break;
					}
				}
				response.Value = this.TournamentScheduleFactory.GetCached(tournamentScheduleID);
				return response;
			});

		}

		/// <summary>
		/// Throws unless the player is registered. The dirty flag and profile are taken as a
		/// snapshot at call time. Optional score data and profile data are each written as a
		/// presence byte (0 or 1) and then the string only when present.
		/// </summary>
		internal void SubmitScore(Tournament tournament, long score, ulong scoreKey, int scorePasscode, string scoreDataOrNull, TeamPlayCallback<Tournament> callback) {
			if(this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
				throw new InvalidOperationException("Local player must be logged in before you can submit scores.");
			}

			bool submitProfile = this.LocalPlayer.ProfileDataDirty;
			string submittedProfile = this.LocalPlayer.ProfileData;
			this.APICall("submitScore", string.Empty, this.CallbackAdapter<Tournament>(callback), stream => {
				stream.WriteUnsignedLong(this.LocalPlayer.PlayerID);
				stream.WriteUTF(this.LocalPlayer.PlayerKey);
				stream.WriteLong(tournament.TournamentID);
				stream.WriteUnsignedLong(scoreKey);
				stream.WriteLong(score);
				stream.WriteInt(scorePasscode);
				stream.WriteByte(scoreDataOrNull == null ? (byte)0 : (byte)1);
				if(scoreDataOrNull != null) {
					stream.WriteUTF(scoreDataOrNull);
				}
				stream.WriteByte(submitProfile ? (byte)1 : (byte)0);
				if(submitProfile) {
					stream.WriteUTF(submittedProfile);
				}
				stream.WriteLong((long)(TimeUtil.ToSecondsSince1970(tournament.TournamentSchedule.LastUpdate) * 1000L));
			}, data => {
				Response<Tournament> response = new Response<Tournament>();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.TournamentSchedules:
						// Passing the schedule ID switches the parser to single-schedule mode,
						// where the stream holds no schedule header.
						var tournaments = this.ParseTournamentSchedules(obj, response, tournament.TournamentSchedule.TournamentScheduleID);
						foreach(var result in tournaments) {
							if(result.TournamentID == tournament.TournamentID) {
								response.Value = result;
								break;
							}
						}
						break;
					}
				}
				// The flag is cleared only if the profile still equals the snapshot. If
				// ProfileData changed while the request was in flight, the flag stays set and the
				// next submit sends the profile again.
				if(data != null && response.Error == null && submittedProfile == this.LocalPlayer.ProfileData) {
					this.LocalPlayer.ProfileDataDirty = false;
				}
				return response;
			});
		}

		/// <summary>
		/// An unregistered player is sent as ID 0. Ranking objects are parsed with whatever
		/// tournament has been found by that point, so they rely on a schedules object coming first
		/// in the reply.
		/// </summary>
		internal void GetRankings(string actionRequirement, ulong clanID, long scheduleID, DateTime scheduleUpdatedDate, long tournamentID, long leagueID, LeaderboardType leaderboardTypes, TeamPlayCallback<ScoreList[]> callback) {
			this.APICall("getRankings", actionRequirement, this.CallbackAdapter<ScoreList[]>(callback), stream => {
				ulong playerID = this.LocalPlayer.PlayerID;
				if(this.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer) {
					playerID = 0;
				}
				stream.WriteUnsignedLong(playerID);
				stream.WriteUnsignedLong(clanID);
				stream.WriteLong(scheduleID);
				stream.WriteLong(tournamentID);
				stream.WriteLong(leagueID);
				stream.WriteInt((int)leaderboardTypes);
				stream.WriteLong((long)(TimeUtil.ToSecondsSince1970(scheduleUpdatedDate) * 1000L));
				Debug.Log("getRankings(playerID = " + playerID + "; clanID = " + clanID + "; scheduleID = " + scheduleID + "; tournamentID = " + tournamentID + "; leagueID = " + leagueID + "; leaderboardTypes = " + ((int)leaderboardTypes) + "; lastUpdateTimestamp = " + ((long)(TimeUtil.ToSecondsSince1970(scheduleUpdatedDate) * 1000L)) + ")");
			}, data => {
				Response<ScoreList[]> response = new Response<ScoreList[]>();
				Tournament tournament = null;
				List<ScoreList> foundScoreLists = new List<ScoreList>();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.TournamentSchedules:
						var tournaments = this.ParseTournamentSchedules(obj, response);
						foreach(var t in tournaments) {
							// A tournamentID of zero or less accepts the first tournament in the
							// object.
							if(t.TournamentID == tournamentID || tournamentID <= 0) {
								tournament = t;
								break;
							}
						}
						break;
					case TeamPlaySession.ClanRankings:
						ScoreList<ClanScore> clanScoreList = this.ParseClanRankings(obj, response, scheduleID, tournament);
						foundScoreLists.Add(clanScoreList);
						break;
					case TeamPlaySession.OverallMVPRankings:
						// Overall MVP lists are keyed and read with clan 0. Clan MVP lists use the
						// requested clanID, which also changes how their entries are read.
						ScoreList<PlayerScore> overallScoreList = this.ParseMVPRankings(obj, response, scheduleID, tournament, 0);
						foundScoreLists.Add(overallScoreList);
						break;
					case TeamPlaySession.ClanMVPRankings:
						ScoreList<PlayerScore> clanMvpScoreList = this.ParseMVPRankings(obj, response, scheduleID, tournament, clanID);
						foundScoreLists.Add(clanMvpScoreList);
						break;
					}
				}
				Debug.Log("get rankings response:" + response);
				response.Value = foundScoreLists.ToArray();
				return response;
			});
		}

		/// <summary>
		/// When both a network and a network ID are given, the lookup is by social account: a zero
		/// ID, the network byte and the ID string. Otherwise it is the player ID followed by a zero
		/// byte.
		/// </summary>
		internal void GetPlayerProfile(ulong playerID, SocialNetwork? socialNetwork, string socialNetworkID, long scheduleID, long tournamentID, string actionRequirement, TeamPlayCallback<Player> callback) {
			this.APICall("getPlayerProfile", actionRequirement, this.CallbackAdapter<Player>(callback), stream => {
				if(socialNetwork.HasValue && !string.IsNullOrEmpty(socialNetworkID)) {
					stream.WriteLong(0);
					stream.WriteByte((byte)socialNetwork.Value);
					stream.WriteUTF(socialNetworkID);
				} else {
					stream.Write(playerID);
					stream.WriteByte(0);
				}
				stream.Write(scheduleID);
				stream.Write(tournamentID);
			}, data => {
				Response<Player> response = new Response<Player>();
				this.HandleStandardObjects(response, data);
				foreach(var obj in ResponseObject.ReadResponseObjects(data)) {
					switch(obj.Type) {
					case TeamPlaySession.ResponsePlayerProfile:
						response.Value = this.ParsePlayerProfile(obj, response, tournamentID, false);
						break;
					}
				}
				return response;
			});
		}

		/// <summary>
		/// Turns a typed callback into the untyped form APICall expects by casting the response
		/// back to Response&lt;T&gt;. The parser passed alongside must therefore build a
		/// Response&lt;T&gt; of the same T. A null callback becomes a no-op.
		/// </summary>
		private TeamPlayCallback CallbackAdapter<T>(TeamPlayCallback<T> callback) {
			return response => {
				if(callback != null) {
					callback((Response<T>)response, ((Response<T>)response).Value);
				}
			};
		}

		/// <summary>
		/// Two-value form of the adapter: the response is cast to Response&lt;T1, T2&gt; and both
		/// values are passed on.
		/// </summary>
		private TeamPlayCallback CallbackAdapter<T1, T2>(TeamPlayCallback<T1, T2> callback) {
			return response => {
				if(callback != null) {
					var r = (Response<T1, T2>)response;
					callback(r, r.Value, r.Value2);
				}
			};
		}

		/// <summary>
		/// Returns at once. The work runs later through ThreadingUtil, so the callback always fires
		/// after this method has returned.
		/// </summary>
		private void APICall(string api, string requiredActionID, TeamPlayCallback callback, Action<ExtendedDataOutputStream> writeSpecificRequestContent, Func<byte[], Response> responseProcessor) {
			IEnumerator apiCallCoroutine = this.APICallCoroutine(api, requiredActionID, callback, writeSpecificRequestContent, responseProcessor);
			ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(apiCallCoroutine));
		}

		private IEnumerator APICallCoroutine(string api, string requiredActionID, TeamPlayCallback callback, Action<ExtendedDataOutputStream> writeSpecificRequestContent, Func<byte[], Response> responseProcessor) {
			Response response = null;
			// The parser is called with null data here, as on the error paths below, so every
			// parser must build an empty response from null.
			if(TeamPlaySession.Disabled) {
				response = responseProcessor(null);
				response.Error = new Error(ErrorType.Disabled, "Team Play is disabled");
				callback(response);
				yield break;
			}

			var baseOutput = new System.IO.MemoryStream();
			Sauron.WriteSauronHeader(baseOutput);
			// Buffer layout is the header, then a 20-byte digest slot, then the gzip body. For
			// example, an 8-byte header puts the digest at 8..27 and the body from 28. SetLength
			// zero-fills the slot, and the seek makes gzip write after it.
			var sha1Start = (int)baseOutput.Length;
			var sha1End = sha1Start + 20;		// SHA-1 hash is 160 bits (20 bytes)
			baseOutput.SetLength(sha1End);
			// Seek to the end
			baseOutput.Seek(sha1End, System.IO.SeekOrigin.Begin);

			var zipStream = new GZipOutputStream(baseOutput);
			var output = new ExtendedDataOutputStream(zipStream);
			// Every request starts with the test-database flag, the app ID and the required action
			// ID (null becomes empty), followed by the call's own fields.
			output.WriteByte(this.UseTestDatabase ? (byte)1 : (byte)0);
			output.WriteUTF(this.AppID);
			output.WriteUTF(requiredActionID ?? string.Empty);
			writeSpecificRequestContent(output);
			output.Close();
			// Finish writes out the remaining compressed data and the gzip trailer, so the bytes
			// hashed below form a complete body.
			zipStream.Finish();

			// Calculate the checksum (SHA-1 hash) and write it in the reserved space at the beginning
			var sha1 = System.Security.Cryptography.SHA1.Create();
			var outputArray = baseOutput.ToArray();
			// Only the bytes after the digest slot are hashed; the header and the slot itself are
			// excluded.
			sha1.TransformBlock(outputArray, sha1End, outputArray.Length - sha1End, outputArray, sha1End);
			sha1.TransformFinalBlock(TeamPlaySession.SecretSalt, 0, SecretSalt.Length);
			var hash = sha1.Hash;
			// The 20-byte digest is placed into the slot reserved at the front.
			System.Array.Copy(hash, 0, outputArray, sha1Start, hash.Length);

			using(var request = new SauronRequest(this.testServer, this.TeamPlayURLBase + api, outputArray)) {
				yield return request.MakeRequest(false, 15.0f);
				if(!string.IsNullOrEmpty(request.Error)) {
					string errorString = "Failed to make \"" + api + "\" call: " + request.Error;
					Debug.LogError(errorString);
					if(callback != null) {
						response = responseProcessor(null);
						// An error text starting with "500" is reported as ServerError; any other
						// text, such as a timeout message, becomes NetworkError.
						if(request.Error.StartsWith("500")) {
							response.Error = new Error(ErrorType.ServerError, errorString);
						} else {
							response.Error = new Error(ErrorType.NetworkError, errorString);
						}
						callback(response);
					}
					yield break;
				}

				byte[] compressedBytes = request.Bytes;

				// A decompression or parsing failure is turned into a BadResponse error on an
				// empty response rather than being thrown to the caller.
				try {
					byte[] decompressed = GZipUtil.Decompress(compressedBytes);
					response = responseProcessor(decompressed);
				} catch(Exception e) {
					Debug.LogError("Exception processing response: " + e);
					response = responseProcessor(null);
					response.Error = new Error(ErrorType.BadResponse, e);
				}
			}
			// The callback runs after the request is disposed.
			if(callback != null) {
				callback(response);
			}
		}

		/// <summary>
		/// Reads every object but acts only on the error, header and controller-name codes. Callers
		/// loop over the same data again for their own types. If several error objects arrive, the
		/// last one wins. The headers supply response.ResponseTime, which the parsers then stamp on
		/// the objects they update.
		/// </summary>
		private void HandleStandardObjects(Response response, byte[] data) {
			foreach(ResponseObject obj in ResponseObject.ReadResponseObjects(data)) {
				switch(obj.Type) {
				case 1:
					response.Error = new Error(obj.PayloadAsString);
					break;
				case TeamPlaySession.ResponseHeaders: {
						using (var stream = obj.OpenStream()) {
							bool dataChanged = stream.ReadBoolean();
							bool successful = stream.ReadBoolean();
							string internalMessage = stream.ReadUTF();
							DateTime responseTime = TimeUtil.ConvertMillisecondsSince1970ToDateTime(stream.ReadLong());
							response.Headers = new Headers(dataChanged, successful, internalMessage, responseTime);
						}
						break;
					}
				case TeamPlaySession.ResponseSessionControllerName: {
						using (var stream = obj.OpenStream()) {
							response.SessionControllerName = stream.ReadUTF();
						}
						break;
					}
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Reads zero-terminated triples of network byte, ID string and preference flag, so 0 can
		/// never be a network value. For example, the bytes 2, "abc", true, 0 give one callback (2,
		/// "abc", true).
		/// </summary>
		private void ReadSocialNetworks(ExtendedDataInputStream stream, Action<SocialNetwork, string, bool> callback) {
			while(true) {
				byte socialNetwork = stream.ReadByte();
				if(socialNetwork == 0) {
					break;
				}
				string socialNetworkID = stream.ReadUTF();
				bool prefersAlternate = stream.ReadBoolean();
				callback((SocialNetwork)socialNetwork, socialNetworkID, prefersAlternate);
			};
		}

		/// <summary>
		/// Reads the profile fields in a fixed order, which must match the server's layout. With
		/// initializeLocalPlayer set, the result is retained in the factory, becomes the session's
		/// LocalPlayer and is marked as an existing player.
		/// </summary>
		private Player ParsePlayerProfile(ResponseObject obj, Response response, long tournamentID, bool initializeLocalPlayer) {
			ulong playerID;
			Player result;
			using(var stream = obj.OpenStream()) {
				playerID = stream.ReadUnsignedLong();

				if(initializeLocalPlayer) {
					result = this.PlayerFactory.GetCachedOrCreateNewLocalPlayer(playerID);
					this.PlayerFactory.Retain(playerID, result);
					this.LocalPlayer = (LocalPlayer)result;
				} else {
					result = this.PlayerFactory.GetCachedOrCreateNew(playerID);
				}

				if(initializeLocalPlayer) {
					result.PlayerID = playerID;
					this.LocalPlayer.RegistrationState = LocalPlayerRegistrationState.ExistingPlayer;
				}

				ulong teamID = stream.ReadUnsignedLong();
				result.SetClanID(tournamentID, teamID);

				// Read and discarded so that the following fields stay aligned.
				stream.ReadLong();                                      // score submit progress key

				string name = stream.ReadUTF();
				result.Name = name;

				result.DisplaySocialImage = stream.ReadBoolean();

				this.ReadSocialNetworks(stream, result.SetSocialNetworkID);

				result.CheaterType = stream.ReadInt64();

				string profileData = stream.ReadUTF();
				// The server's profile data is stored for other players and when initializing. For
				// a local player being refreshed, it is only compared: a local value "A" against a
				// server value "B" sets the dirty flag and keeps "A".
				if(initializeLocalPlayer || !(result is LocalPlayer)) {
					result.RawProfileData = profileData;
				} else {
					((LocalPlayer)result).ProfileDataDirty = result.RawProfileData != profileData;
				}
				result.LastOnlineDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(stream.ReadInt64());
				result.ClanWinTrophies = stream.ReadInt();
				result.OverallMVPTrophies = stream.ReadInt();
				result.ClanMVPTrophies = stream.ReadInt();
				result.TournamentsParticipated = stream.ReadInt();
				// Relies on HandleStandardObjects having run first, since ResponseTime comes from
				// the headers.
				result.LastUpdate = response.ResponseTime;
			}
			return result;
		}

		/// <summary>
		/// Reads nested zero-terminated lists. Each schedule entry is an ID, a type int and a data
		/// string, followed by its tournaments until a zero tournament ID. In single-schedule mode
		/// the ID, type and data are absent, both loops run once, and exactly one tournament entry
		/// is read.
		/// </summary>
		private Tournament[] ParseTournamentSchedules(ResponseObject obj, Response response, long singleTournamentScheduleID = 0) {
			List<Tournament> result = new List<Tournament>();
			using(var stream = obj.OpenStream()) {
				long tournamentScheduleID;
				do {
					if(singleTournamentScheduleID == 0) {
						tournamentScheduleID = stream.ReadInt64();
					} else {
						tournamentScheduleID = singleTournamentScheduleID;
					}
					if(tournamentScheduleID != 0) {
						var schedule = this.TournamentScheduleFactory.GetCachedOrCreateNew(tournamentScheduleID);
						if(singleTournamentScheduleID == 0) {
							int type = stream.ReadInt();
							if(type != 1) {
								Debug.LogWarning("Unknown tournament type: " + type);
							}
							schedule.RawTournamentScheduleData = stream.ReadUTF();
						}
						schedule.LastUpdate = response.ResponseTime;
						// Records where this schedule's tournaments start, so that each schedule
						// receives only its own slice.
						int returnedTournamentsStartIndex = result.Count;
						long tournamentID;
						do {
							tournamentID = stream.ReadInt64();
							if(tournamentID != 0) {
								var tournament = this.TournamentFactory.GetCachedOrCreateNew(tournamentID);
								result.Add(tournament);
								// WillUpdate and DidUpdate bracket all the field writes for this
								// tournament.
								tournament.WillUpdate();

								tournament.TournamentSchedule = schedule;
								tournament.StartDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(stream.ReadInt64());
								tournament.EndDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(stream.ReadInt64());

								tournament.MaxPlayers = stream.ReadInt32();
								tournament.RawState = stream.ReadByte();
								tournament.ScoreType = (TournamentScoringType)stream.ReadByte();
								tournament.ScoreSeed = stream.ReadInt64();
								tournament.RawTournamentData = stream.ReadUTF();
								// An empty tournament data string is replaced by a built-in
								// default JSON.
								if(string.IsNullOrEmpty(tournament.RawTournamentData)) {
									tournament.RawTournamentData = "{\"tournamentInfo\":{\"outingDuration\":300,\"displayCount\":0,\"condition\":\"Catch as many fish as you can!\",\"title\":\"Fish Fryday\",\"fee\":100,\"minLevel\":1,\"premium\":false},\"locationInfo\":{\"weather\":\"Sunny\",\"waterQuality\":\"Clear\"},\"completion\":{\"expression\":\"1\",\"score\":\"@FishCount(\\\"\\\")\",\"relevancy\":\"1\",\"sort\":\"Bucket.Count\"},\"winnings\":[{\"prizes\":{\"bas\":\"100\",\"pts\":\"20\"},\"placeDisplay\":\"1st Place\",\"expression\":\"tournamentPlace == 1\"},{\"prizes\":{\"bas\":\"50\",\"pts\":\"15\"},\"placeDisplay\":\"2nd Place\",\"expression\":\"tournamentPlace == 2\"},{\"prizes\":{\"bas\":\"35\",\"pts\":\"10\"},\"placeDisplay\":\"3rd Place\",\"expression\":\"tournamentPlace == 3\"},{\"prizes\":{\"bas\":\"25\",\"pts\":\"8\"},\"placeDisplay\":\"4th Place\",\"expression\":\"tournamentPlace == 4\"},{\"prizes\":{\"bas\":\"20\",\"pts\":\"7\"},\"placeDisplay\":\"5th Place\",\"expression\":\"tournamentPlace == 5\"},{\"prizes\":{\"bas\":\"5\",\"pts\":\"1\"},\"placeDisplay\":\"Top 10%\",\"expression\":\"tournamentPlace > 5 && tournamentPercentile <= .1\"}]}";
								}

								tournament.RegisteredPlayers = stream.ReadInt32();
								tournament.Registered = stream.ReadBoolean();
								// The extra block is present only for tournaments the player has
								// joined. It writes the clan into the localPlayer field and builds
								// the player's own score from local player details.
								if(tournament.Registered) {
									ulong teamID = stream.ReadUInt64();
									this.localPlayer.SetClanID(tournamentID, teamID);
									tournament.PlayerClanID = teamID;
									tournament.PlayerClanNumberOfPlayers = stream.ReadInt64();
									long playerScore = stream.ReadInt64();
									long clanScore = stream.ReadInt64();
									int clanRank = stream.ReadInt32();
									int clanRankChange = stream.ReadInt32();
									int playerClanRank = stream.ReadInt32();
									int playerClanRankChange = stream.ReadInt32();
									int overallRank = stream.ReadInt32();
									int overallRankChange = stream.ReadInt32();

									var playerScoreInfo = new PlayerScore(this);
									playerScoreInfo.ClanID = teamID;
									playerScoreInfo.LastUpdate = response.ResponseTime;
									playerScoreInfo.PlayerID = this.localPlayer.PlayerID;
									playerScoreInfo.Name = this.localPlayer.Name;
									playerScoreInfo.Tournament = tournament;
									playerScoreInfo.Value = playerScore;
									foreach(var socialNetwork in this.localPlayer.GetSocialNetworkIDs()) {
										playerScoreInfo.SetSocialNetworkID(socialNetwork.Key, socialNetwork.Value, socialNetwork.Key == this.localPlayer.MainSocialNetwork);
									}
									playerScoreInfo.ClanRank = playerClanRank;
									playerScoreInfo.ClanRankChange = playerClanRankChange;
									playerScoreInfo.OverallRank = overallRank;
									playerScoreInfo.OverallRankChange = overallRankChange;
									{
										// A flag of 1 is followed by a score data string. A flag
										// of 0, or any other value, is followed by nothing.
										byte hasPlayerScoreData = stream.ReadByte();
										if(hasPlayerScoreData == 0) {

										} else if(hasPlayerScoreData == 1) {
											playerScoreInfo.ScoreData = stream.ReadUTF();
										}
										{
											byte trophyType;
											List<TrophyType> trophyTypes = new List<TrophyType>();
											// Trophy bytes run until a zero byte. Each nonzero
											// byte is cast to TrophyType.
											do {
												trophyType = stream.ReadByte();
												if(trophyType != 0) {
													trophyTypes.Add((TrophyType)trophyType);
												}
											} while(trophyType != 0);
											tournament.Trophies = trophyTypes.ToArray();

											tournament.PlayerScore = playerScoreInfo;
											{
												// A clan score is built only when the player is in a
												// clan (team ID nonzero). Otherwise the tournament's
												// existing ClanScore is left as it was.
												if(teamID != 0) {
													ClanScore clanScoreInfo = new ClanScore(this);
													clanScoreInfo.LastUpdate = response.ResponseTime;
													clanScoreInfo.Value = clanScore;
													clanScoreInfo.Tournament = tournament;
													clanScoreInfo.Rank = clanRank;
													clanScoreInfo.RankChange = clanRankChange;
													tournament.ClanScore = clanScoreInfo;
												}
											}
										}
									}
								}
								tournament.LastUpdate = response.ResponseTime;
								tournament.DidUpdate();
							}
						} while(tournamentID != 0  && singleTournamentScheduleID == 0);
						// For example, if the first schedule returns two tournaments at indices
						// 0–1, the second schedule's slice starts at 2.
						schedule.UpdateTournaments(result.GetRange(returnedTournamentsStartIndex, result.Count - returnedTournamentsStartIndex).ToArray());
					}
				} while(tournamentScheduleID != 0 && singleTournamentScheduleID == 0);
			}
			var resultAsArray = result.ToArray();
			// Posted on every parse that sees a registered, completed tournament, so the same
			// tournament is announced again on each later refresh.
			foreach(var tournament in resultAsArray) {
				if(tournament.Registered && tournament.State == TournamentState.Completed) {
					NotificationCenter.DefaultCenter.PostNotification("TeamPlayTournamentEndedNotification", tournament);
				}
			}
			return resultAsArray;
		}

		/// <summary>
		/// The cached list is keyed by schedule, tournament and clan 0. Entries are team ID, rank,
		/// score and rank change until a zero ID. The whole Scores array is replaced. Unknown teams
		/// get a placeholder name that includes their ID.
		/// </summary>
		private ScoreList<ClanScore> ParseClanRankings(ResponseObject obj, Response response, long scheduleID, Tournament tournament) {
			ScoreList<ClanScore> scores;
			using(var stream = obj.OpenStream()) {
				scores = this.ClanScoreListFactory.GetCachedOrCreateNew(new ScoreListIdentifier(scheduleID, tournament.TournamentID, 0));
				var list = new List<ClanScore>();
				scores.Tournament = tournament;
				scores.PlayerScore = tournament.ClanScore;
				ulong teamID;
				do {
					teamID = stream.ReadUnsignedLong();
					if(teamID != 0) {
						int rank = stream.ReadInt();
						long score = stream.ReadLong();
						int rankChange = stream.ReadInt();

						var clanScore = new ClanScore(this);
						clanScore.LastUpdate = response.ResponseTime;
						clanScore.Rank = rank;
						clanScore.Value = score;
						clanScore.RankChange = rankChange;
						clanScore.ClanID = teamID;
						Clan team = this.ClanFactory.GetCached(teamID);
						if(team == null) {
							clanScore.Name = "(unknown team " + teamID + ")";
						} else {
							clanScore.Name = team.Name;
						}
						clanScore.Tournament = tournament;
						list.Add(clanScore);
					}
				} while(teamID != 0);
				scores.LastUpdate = response.ResponseTime;
				scores.Scores = list.ToArray();
			}
			return scores;
		}

		/// <summary>
		/// A clanID of 0 means the overall list: ranks and changes go to the Overall fields, and
		/// each entry carries its own clan ID. For a clan list, the clan fields are used and the
		/// clan ID is taken from the argument. The player's own score is attached only to the
		/// overall list or to the player's own clan list.
		/// </summary>
		private ScoreList<PlayerScore> ParseMVPRankings(ResponseObject obj, Response response, long scheduleID, Tournament tournament, ulong clanID) {
			ScoreList<PlayerScore> scores;
			using(var stream = obj.OpenStream()) {
				scores = this.PlayerScoreListFactory.GetCachedOrCreateNew(new ScoreListIdentifier(scheduleID, tournament.TournamentID, clanID));
				var list = new List<PlayerScore>();
				scores.Tournament = tournament;
				if(clanID == 0 || clanID == tournament.PlayerClanID) {
					scores.PlayerScore = tournament.PlayerScore;
				}
				ulong playerID;
				do {
					playerID = stream.ReadUnsignedLong();
					if(playerID != 0) {
						var playerScore = new PlayerScore(this);
						playerScore.PlayerID = playerID;
						playerScore.Tournament = tournament;
						int rank = stream.ReadInt();
						if(clanID == 0) {
							playerScore.OverallRank = rank;
						} else {
							playerScore.ClanRank = rank;
						}
						playerScore.Name = stream.ReadUTF();
						ulong playerClanID = clanID;
						if(clanID == 0) {
							playerClanID = stream.ReadUnsignedLong();
						}
						playerScore.ClanID = playerClanID;
						playerScore.DisplaySocialImage = stream.ReadBoolean();
						this.ReadSocialNetworks(stream, playerScore.SetSocialNetworkID);
						playerScore.LastOnlineDate = TimeUtil.ConvertMillisecondsSince1970ToDateTime(stream.ReadInt64());
						playerScore.Value = stream.ReadLong();
						int rankChange = stream.ReadInt();
						if(clanID == 0) {
							playerScore.OverallRankChange = rankChange;
						} else {
							playerScore.ClanRankChange = rankChange;
						}

						// Uses the same score data flag as ParseTournamentSchedules: 1 is followed
						// by a string, and other values by nothing.
						byte hasPlayerScoreData = stream.ReadByte();
						if(hasPlayerScoreData == 0) {

						} else if(hasPlayerScoreData == 1) {
							playerScore.ScoreData = stream.ReadUTF();
						}

						list.Add(playerScore);
					}
				} while(playerID != 0);
				scores.LastUpdate = response.ResponseTime;
				scores.Scores = list.ToArray();
				scores.ClanID = clanID;
			}

			return scores;
		}

	}
}
