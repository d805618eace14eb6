/*
 * Holds the game's loaded configuration. A shared loader reads gzipped JSON and creates a
 * TackleBox, and its Load splits the root dictionary into typed databases for fish, lakes,
 * locations, challenges, weekly bonuses, hints and after-event actions. Instance loads lazily on
 * first read. Reinitialize also points the base ConfigurationFile.Instance at the same object. The
 * static constructor creates the loader once and registers the inventory, expirable and store item
 * factories.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class TackleBox : ConfigurationFile
{
	/// <summary>
	/// Created once in the static constructor and shared by Instance and Reinitialize.
	/// </summary>
	public static readonly ConfigurationFileLoader<TackleBox> TackleBoxLoader;

	public FishDatabase Fish { get; private set; }

	public LakeDatabase Lakes { get; private set; }

	public LakeLocationDatabase LakeLocations { get; private set; }

	public ChallengeDatabase Challenges { get; private set; }

	public EvaluatedActionDatabase AfterCatchActions { get; private set; }

	public EvaluatedActionDatabase AfterOutingActions { get; private set; }

	public EvaluatedActionDatabase AfterTournamentActions { get; private set; }

	public EvaluatedActionDatabase AllActions { get; private set; }

	public WeeklyLakeBonusDatabase WeeklyLakeBonuses { get; private set; }

	public HintDatabase Hints { get; private set; }

	private TackleBox(Dictionary<string, object> root)
		: base(root)
	{
	}

	static TackleBox()
	{
		string tag = "tacklebox";
		// The JSON reader is wrapped by the gzip reader, so data is decompressed before it is
		// parsed.
		GZippedConfigurationFileReader reader = new GZippedConfigurationFileReader(new JSONConfigurationFileReader());
		// Format strings with a {0} placeholder, passed to the loader as its remote and home
		// locations.
		string remoteUrlFormat = "https://config.example/configuration/tacklebox {0}.json.gz";
		string homeRemoteUrlFormat = "https://storage.example/configuration/tacklebox {0}.json.gz";
		ConfigurationFileLoader<TackleBox>.ConfigurationFileCreator creator = (Dictionary<string, object> dict) => new TackleBox(dict);
		// Sends loader prompts through the system message queue. onClose gets true only for
		// DialogResult.Yes, so No, Cancel, Escape, Dismissed and Destroyed all count as declined.
		ConfigurationFileLoader<TackleBox>.MessageDisplayer messageDisplayer = delegate(string message, string title, string ok, string cancel, Action<bool> onClose)
		{
			MessageQueue.SystemMessages.QueueMessage(message, title, delegate(MessageQueue.MessageResult result)
			{
				onClose(result.Result == DialogResult.Yes);
			}, ok, cancel, null);
		};
		TackleBoxLoader = new ConfigurationFileLoader<TackleBox>(tag, reader, remoteUrlFormat, homeRemoteUrlFormat, creator, messageDisplayer);
		// The item factories are registered during this one-time type initialization, right after
		// the loader is created.
		AldedexInventoryItems.Setup();
		AldedexExpirableItems.Setup();
		AldedexStoreItems.Setup();
	}

	/// <summary>
	/// Asks the loader to load again, then publishes the result as the base-class instance, so code
	/// reading ConfigurationFile.Instance sees the same object.
	/// </summary>
	public static void Reinitialize()
	{
		TackleBoxLoader.InitializeConfigurationFile();
		ConfigurationFile.Instance = TackleBoxLoader.Instance;
	}

	/// <summary>
	/// Hides the base Instance with a typed one. When the loader holds nothing yet, it calls
	/// Reinitialize first, so the first read triggers loading.
	/// </summary>
	public new static TackleBox Instance
	{
		get
		{
			if (TackleBoxLoader.Instance == null)
			{
				Reinitialize();
			}
			return TackleBoxLoader.Instance;
		}
	}

	protected override void Load(Dictionary<string, object> root)
	{
		// The base load runs first. Each database is then built from its root key, with null as
		// the fallback list and this file as its config.
		base.Load(root);
		Fish = new FishDatabase(root.Get("fish", (List<object>)null), this);
		Lakes = new LakeDatabase(root.Get("lakes", (List<object>)null), this);
		LakeLocations = new LakeLocationDatabase(root.Get("locations", (List<object>)null), this);
		Challenges = new ChallengeDatabase(root.Get("challenges", (List<object>)null), this);
		WeeklyLakeBonuses = new WeeklyLakeBonusDatabase(root.Get("aldedexReport", (List<object>)null), this);
		Hints = new HintDatabase(root.Get("ticker", (List<object>)null), this);
		// Action lists sit under a nested actions dictionary, with catch, outing and tournament
		// keys.
		Dictionary<string, object> childDictionary = root.GetChildDictionary("actions");
		AfterCatchActions = new EvaluatedActionDatabase(childDictionary.Get("catch", (List<object>)null), this);
		AfterOutingActions = new EvaluatedActionDatabase(childDictionary.Get("outing", (List<object>)null), this);
		AfterTournamentActions = new EvaluatedActionDatabase(childDictionary.Get("tournament", (List<object>)null), this);
		// Combines the three action databases, so it has to come after they are built.
		AllActions = new EvaluatedActionDatabase(AfterCatchActions, AfterOutingActions, AfterTournamentActions);
	}

	public override void Unload()
	{
		// The base unload runs before the listed databases are unloaded.
		base.Unload();
		Fish.Unload();
		Lakes.Unload();
		LakeLocations.Unload();
		Challenges.Unload();
		AfterCatchActions.Unload();
		AfterOutingActions.Unload();
	}
}
