/*
 * Checks the reflection-based JSON serialization that save records rely on: a record from an
 * earlier build must still load, missing keys either keep their defaults or fail, and only chosen
 * members are written. Each test resets the engine, points it at a new temp folder and creates a
 * save manager. Members writes an object to JSON and reads it back as a dictionary, so a test can
 * remove keys or see which members were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the Engine collection with the other engine tests, so none of them runs in parallel with
/// these.
/// </summary>
[Collection("Engine")]
public class SerializationTests
{
	// A record written by an earlier build: player "Ada", a claimed promo, an in-app purchase of every award kind, a trust fund
	// withdrawn once, an unclaimed gift, tournament 77 paid.
	const string SavedBefore = @"Mk01a+,^C)Jc?X(!<9E,mr$l<&5To]?*Ok',6[j&\=Vd6EGD-K@OH$!V1fLCabQSr)!PjXTh(.eh0=XGC+lp&g$VC&<pX?&2U""T)l$.Eb5<o-l>E?5$[f4,crMACqO7DbhJOgo7S&W`6kaX1!3c)BWNLbV8`bK`M_&CQd@qTJY""HS%``E6DuHnDH3:W_9KmhqIIbcn#?nbbNeemB98^HYIY)K$>YlhObNJpVi!ekG3W2Ro4m$oL^DK8^stJnO_&m!e$c.sa=OLYLa&H9B*c2D#dDs7f5@@WT<r+R$Mon*IO$p0P5WDKWSY::IjIf:[7=VhZth0mpc-JmNDl[F1&*1W^q%S-f0V,XEY7aKhNS5q`T8f*L5S\KP6r;a`kHh1o1YGlg%j;,J7JnR;)keA1NEZK3uUn`Nh`G]]-hc)q316*L3\\kjkOKEVUK""%FEL.!a'h?Dl>1_Pe4:Fi(Aj+*M""FmH""t)P&oDNklmLFo&GO?M.ntG&hYuB;L[(a-YQ@+NACEi3[dq!SbgAl@-]J2k#3n#QjABHBrm=qa^q&@1ch@,!3uD""KFS2e;^YibX3LMmkAeja79E:NG04[e@jnf=2*)oBEY-PVbTXq_=+rFZ<.%ECclV.5mfYURA$)EU?Im*0E\*sJ5[!Y""2$/gK?bEW7Wf?5ph5B6iJd[m:64TqQ@3UIQKlFo3]q=(6@rqC)igDQs9US8>a(c*1;/WjHg2%tD)[a""rI!dC""$4It$%')@B1fKk-7=EG@B/!h_(Y-6T<CgN7V*es.EhC54R`g6pl<_C*'M_eCNJl[oqh4(n""FD<;1/'a(!0d)0K?m4=L%l?-L0p0.oQ;-(X%=ec:iYAjC02e,O!H&K[Wa%;El=HqM^#I5*:t2.a:iL]""QqShFT!G$_o)j84H`bQ@iNBZ6U%eW.6#7l`;SSd%5m5!D4V^-#;>rKM:01\B*QSu1[6-?-t-!j0KYhnZ9_7FZZV8IIL#sp>,(""M`e*^p&m(mGeJMC\]jBZK(^""jUTF@I^fTdP8QIZK`,6lW@7m4_<_nd>/O,YsL6G59Z8%gmJ'1IZ3Xuh7aiY2fIG6Q'E`;K@kn\dM/O<7o6M%r9f/m1<mDu%>AiWXmGZ.=)1AN[Tf0FcAj`7AlOj@/L_T#.N1L2<Qbn`LHHd=mZhE&0l?4(WFp4&.uT*D6,mV3q<uc-LbuACs#XJn<gl:6;;IO\QJ&g4?M44NjT?qnK[DMf4:<G>V=?URBQm<$eA%<orO(bHnQ`.GA]N+NmCZE:cW=lN>OskDsJkUAfDs(qt1H;=hO:2o:6['0@?=7A""[0Z&<UEmULsL/D..@+^-s("":e)LP%pJX4-;F""&&_KR6*\Le@/SHYESIe1/""2L\Z1N:<<qb1N@fn/g18lWQ5C&\Lo;ON\[#70T>>a!X7uao53Qk_us""2:^eu2""T<`t`HlZq'kCh8C@.>FG2\u)n'@""Z!jDKaXfD!5b)""&'+\NZ$)cbcI)!9'pNGiaVBq3-%u?0Mi'-S4=NIX!+2dODJ!n_IYGagto'Z?FBQGWs?#Dh7g5O'.]8rg$c2S83CSS6/@L:2-d?IMr6M[LS,07;$e#V*f4L$V>m?T:!qS2G>QmYo'L\@)Qj&2q%gs%<#,OJXt+W.4KK=ugF:qdb;@3iqc,6E9J@C!*L1KjB`5gn7p_5BQ,d6_nde>*T^""%=IkaN_S1A""S_,6C#B8[eA-0aHO2Urb(a(^9)B**j.WenLBcM<_IUlH_Z2(@XIW'LDY4c-qYrVgq""&bTFMjRt[S5]hL2)]Xa8oO^'&O""E6m""*KUh]3oVfrUt.1""p!:B>TR/[!!'+iqqbq5QR=ek*+eE/(:j";

	readonly AldedexSaveManager manager;

	public SerializationTests()
	{
		// Clears state left by earlier tests before the data path is set and the manager created.
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-serialization-" + Guid.NewGuid().ToString("N"));
		EvaluatorVariablesInitialization.StaticInitialization();
		manager = GameStart.NewSaveManager();
	}

	static string ToJSON(object obj)
	{
		return ReflectionSerializer.SerializeToJSON(obj);
	}

	static Dictionary<string, object> Members(object obj)
	{
		// Nested objects come back as nested dictionaries, which the optional-key test casts and
		// edits.
		return ReflectionDeserializer.DeserializeFromJSON<Dictionary<string, object>>(ToJSON(obj));
	}

	[Fact]
	public void ASaveWrittenBeforeStillLoads_EveryAwardEntryComesBackAsItsKind()
	{
		MainData data;
		// Loads the record constant above through the current manager; the checks below cover each
		// kind of entry it holds.
		Assert.Equal(ErrorCode.NoError, manager.LoadMainRecord(SavedBefore, out data).Code);
		var game = new SaveGame(data);

		Assert.Equal("Ada", game.GameData.Player.PlayerName);
		Assert.True(game.PreferencesData.ImperialUnits);
		Assert.True(game.GameData.TeamPlay.PaidForTournament(77));
		Assert.Equal(10, game.Transactions.GetCurrency(CurrencyType.Premium));
		Assert.Equal(1, game.Transactions.GetInventory("lure_spoon"));
		Assert.Equal(15, game.Transactions.GetTotalRemainingTrustFundBalance(CurrencyType.Basic));
		// The single unclaimed gift's only entry has to come back as AwardEntryInventory.
		Assert.IsType<AwardEntryInventory>(game.Transactions.GetUnclaimedTransactions().Single().Contents.Single());
	}

	[Fact]
	public void MissingOptionalKeysKeepTheirDefaults_AMissingRequiredKeyRefusesTheData()
	{
		var gameData = manager.CurrentSaveGame.GameData;
		// ShareAvatar is set to false so that its default shows: once the key is removed, it reads
		// back true.
		gameData.TeamPlay.ShareAvatar = false;
		var members = Members(gameData);
		// A missing "Beta" key is tolerated as well.
		members.Remove("Beta");
		((Dictionary<string, object>)members["TeamPlay"]).Remove("ShareAvatar");

		Assert.True(ReflectionDeserializer.DeserializeFromJSON<GameData>(ToJSON(members)).TeamPlay.ShareAvatar);

		members.Remove("Player");
		// Player is required: without it, deserialization throws SerializationException.
		Assert.Throws<SerializationException>(() => ReflectionDeserializer.DeserializeFromJSON<GameData>(ToJSON(members)));
	}

	[Fact]
	public void InclusionStrategiesKeepTheSavedMembersOnly()
	{
		var game = manager.CurrentSaveGame;
		game.Transactions.AddTransaction(new TransactionData(game, "iap-1", GameTime.Now) { Contents = new AwardData().AddCurrency(CurrencyType.Premium, 10) });
		Assert.Equal(10, game.Transactions.GetCurrency(CurrencyType.Premium));
		// Assert.Equal compares keys in order, so both the set and the order of the saved members
		// are fixed; the premium balance read above is not among them.
		Assert.Equal(new[] { "Transactions", "UnclaimedTransactions", "TapjoyBalances" }, Members(game.Transactions).Keys);

		var challenge = new ChallengeData { Challenge = TackleBox.Instance.Challenges.Get("catchThree") };
		// Starting an attempt fills in the dates and elapsed time that appear among the keys.
		challenge.StartChallengeAttempt(3f);
		Assert.Equal(new[] { "ChallengeID", "FishCaught", "StartDate", "UpdatedDate", "ElapsedTime" }, Members(challenge).Keys);
		// The challenge is written by ID and read back as the same TackleBox object, not a copy.
		Assert.Same(challenge.Challenge, ReflectionDeserializer.DeserializeFromJSON<ChallengeData>(ToJSON(challenge)).Challenge);
	}
}
