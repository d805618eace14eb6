/*
 * Describes fish species and individual caught fish. FishSize orders fish by level and then scale,
 * FishEntry pairs a species with a size and relinks its species by ID after Unity deserialization,
 * and Fish reads a species' config into FishExpression fields. Each FishExpression parses an infix
 * formula once and evaluates it for a given size by writing FishSize, FishScale and
 * FishScaleFactor into one shared variable set, so stats such as speed, weight and length scale
 * with the individual fish. Fish also builds random legendary names from fixed word lists and
 * lazily creates fallback default and school-of-fish species.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rebar.Util;
using UnityEngine;
using Rebar.Config;

/// <summary>
/// Ordering puts level first and uses scale only to break ties, so Large at 0.9 sorts below Monster
/// at 0.1.
/// </summary>
[Serializable]
public struct FishSize : IComparable, IComparable<FishSize>
{
    public Level FishLevel;
    public float FishScale;

    /// <summary>
    /// Levels outside the enum are pulled to the nearest defined level and scale is clamped to
    /// 0..1, so a scale of 1.4 becomes 1.
    /// </summary>
    public FishSize(Level level, float scale)
    {
        if (level < Level.Medium)
        {
            level = Level.Medium;
        }
        else if (level > Level.Legendary)
        {
            level = Level.Legendary;
        }

        FishLevel = level;
        FishScale = Mathf.Clamp01(scale);
    }

    /// <summary>
    /// Anything that is not a boxed FishSize, including null, throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is FishSize)
        {
            return CompareTo((FishSize)obj);
        }
        throw new ArgumentException();
    }

    public int CompareTo(FishSize other)
    {
        if (FishLevel > other.FishLevel)
        {
            return 1;
        }
        if (FishLevel < other.FishLevel)
        {
            return -1;
        }

        // Equal levels fall through to a plain float comparison of scales; equal scales give 0.
        if (FishScale > other.FishScale)
        {
            return 1;
        }
        if (FishScale < other.FishScale)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Declaration order fixes the integer values 0 to 3 used by comparisons, the constructor's
    /// clamping and the FishSize expression variable, so reordering changes all three.
    /// </summary>
    public enum Level
    {
        Medium,
        Large,
        Monster,
        Legendary
    }
}

/// <summary>
/// One caught fish. Only FishID is marked for serialization here; ReferenceFish is rebuilt from it
/// after deserializing.
/// </summary>
[Serializable]
public class FishEntry : ISerializationCallbackReceiver
{
    [SerializeField]
    string FishID;
    public Fish ReferenceFish;
    public FishSize Size;

    public bool IsLegendary { get { return Size.FishLevel == FishSize.Level.Legendary; } }

    public FishEntry(Fish referenceFish, FishSize size)
    {
        // referenceFish must be non-null, since its ID is read immediately.
        FishID = referenceFish.ID;
        ReferenceFish = referenceFish;
        this.Size = size;
    }

    #region ISerializationCallbackReceiver implementation
    /// <summary>
    /// Looks the species up by the stored ID and falls back to DefaultFish when the ID is empty or
    /// the lookup yields null, so ReferenceFish is set afterwards.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        if (!string.IsNullOrEmpty(FishID))
        {
            ReferenceFish = TackleBox.Instance.Fish.Get(FishID);
        }

        if (ReferenceFish == null)
        {
            ReferenceFish = Fish.DefaultFish;
        }
    }

    /// <summary>
    /// Nothing to prepare: FishID is already set by the constructor.
    /// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }
    #endregion

    public override string ToString()
    {
        // Weight and length are evaluated for this entry's size; with the default formulas a fish
        // at scale 0.5 reads 4.50 lb and 18.00 in.
        return string.Format("A {0} {1:F2} lb, {2:F2} in. {3}", Size.FishLevel, ReferenceFish.Weight[this], ReferenceFish.Length[this], ReferenceFish.Name);
    }
}

public class Fish : Item
{
    public readonly string ResourceName;
    public readonly string FishType;

    #region Movement attributes
    public readonly FishDepth Depth;
    public readonly float JumpCount;
    #endregion

    public readonly FishExpression BasePerceptionRadius;
    public readonly FishExpression TurnDamping;
    public readonly FishExpression ScaleFactor;
    public readonly FishExpression InterestedSpeed;
    public readonly FishExpression AttackSpeed;
    public readonly FishExpression IdleSpeed;
    public readonly FishExpression StoppedSpeed;

    public readonly FishExpression FightSpeed;
    public readonly FishExpression FightForce;
    public readonly FishExpression ExhaustionTime;
    public readonly FishExpression PanickyExhaustionTime;
    public readonly FishExpression RestTime;

    public readonly FishExpression Weight;
    public readonly FishExpression Length;

    public readonly FishExpression BiteDuration;
    public readonly FishExpression WaitAtLureTime;
    public readonly string LureID;

    public Fish(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        ResourceName = dict.Get<string, string, object>("gameResources", null);
        if (ResourceName == null)
        {
            // A missing gameResources entry is rejected, but an empty string is accepted, which
            // SchoolOfFish relies on.
            throw new ArgumentException("Fish " + Name + " (" + ID + ") has no resources");
        }

        // Defaults to the ID, so a fish without a type is matched in challenge filters by its ID
        // alone.
        FishType = dict.Get<string, string, object>("fishType", ID);

        Depth = (FishDepth)dict.GetValueType<int>("depth", (int)FishDepth.Middle);
        // Depth values above Over are replaced with Undefined.
        if (Depth > FishDepth.Over)
        {
            Depth = FishDepth.Undefined;
        }

        // Reads as zero when absent, since no default is given.
        JumpCount = dict.GetValueType<float>("jumpCount");

        // Every stat is an expression string defaulting to the literal shown. FishScaleFactor runs
        // from 1 at scale 0 to 2 at scale 1, so the default attack speed spans 1.7 to 3.4 and the
        // default rest time falls from 2 to 1.
        BasePerceptionRadius = ToFunc(dict.Get<string, string, object>("basePerceptionRadius", ".15"));
        TurnDamping = ToFunc(dict.Get<string, string, object>("turnDamping", "180"));
        ScaleFactor = ToFunc(dict.Get<string, string, object>("scaleFactor", "@lerp(.75, 2, FishScale)"));
        InterestedSpeed = ToFunc(dict.Get<string, string, object>("interestedSpeed", "1.2 * FishScaleFactor"));
        AttackSpeed = ToFunc(dict.Get<string, string, object>("attackSpeed", "1.7 * FishScaleFactor"));
        IdleSpeed = ToFunc(dict.Get<string, string, object>("idleSpeed", "1.15"));
        StoppedSpeed = ToFunc(dict.Get<string, string, object>("stoppedSpeed", ".25"));

        FightSpeed = ToFunc(dict.Get<string, string, object>("fightSpeed", "9 * FishScaleFactor"));
        FightForce = ToFunc(dict.Get<string, string, object>("fightForce", "3 * FishScaleFactor"));
        ExhaustionTime = ToFunc(dict.Get<string, string, object>("exhaustionTime", "5 * FishScaleFactor"));
        // The default draws a random term, so each evaluation of this stat can differ.
        PanickyExhaustionTime = ToFunc(dict.Get<string, string, object>("panickyExhaustionTime", "3 + @rand() * 3"));
        RestTime = ToFunc(dict.Get<string, string, object>("restTime", "2 / FishScaleFactor"));

        Weight = ToFunc(dict.Get<string, string, object>("weight", "3 * FishScaleFactor"));
        Length = ToFunc(dict.Get<string, string, object>("length", "12 * FishScaleFactor"));

        BiteDuration = ToFunc(dict.Get<string, string, object>("biteDuration", "0.25"));
        WaitAtLureTime = ToFunc(dict.Get<string, string, object>("waitAtLureTime", "0.25"));

        // Without a configured lure, the ID is the fish ID with a lure_ prefix.
        LureID = dict.Get<string, string, object>("lureID", "lure_" + ID);
    }

    static FishExpression ToFunc(string infix)
    {
        return new FishExpression(infix);
    }

    /// <summary>
    /// Largest possible values use Legendary at scale 1, giving FishScaleFactor 2, so the default
    /// formulas yield 24 in and 6 lb.
    /// </summary>
    public float MaxLength { get { return Length[new FishEntry(this, new FishSize(FishSize.Level.Legendary, 1))]; } }

    public float MaxWeight { get { return Weight[new FishEntry(this, new FishSize(FishSize.Level.Legendary, 1))]; } }

    public Lure GetLure(FishEntry fishEntry)
    {
        // Only Medium and Large fish get a lure from the inventory; Monster and Legendary fish
        // return null.
        if (fishEntry.Size.FishLevel < FishSize.Level.Monster)
        {
            return TackleBox.Instance.Inventory.Get<Lure>(LureID);
        }
        return null;
    }

    #region Legendary names
    /// <summary>
    /// Single-list categories, where one whole entry is the name.
    /// </summary>
    static readonly string[][] DefaultLegendaryNames = new string[][]
    {
        new string[]
        {
            "Abaddon", "Abdiel", "Abduxuel", "Abigar", "Abigor", "Aclahayr", "Adad", "Addu", "Adramalech",
            "Adriel", "Aeshma", "Aesma", "Agaliarept", "Agares", "Agathodemon", "Agramon", "Agrat", "Aguares",
            "Ahazu", "Ahpuch", "Ahriman", "Alastor", "Aldinach", "Allocen", "Allocer", "Alocer", "Alu", "Amaimon",
            "Amaymon", "Amducias", "Amducious", "Ammon", "Amon", "Amy", "Anamelech", "Andrealphus", "Andromalius",
            "Anini", "Anneberg", "Anomylech", "Ansitif", "Apollyn", "Ardat", "Arioch", "Arphaxat", "Ashtaroth",
            "Asmoday", "Asmodeus", "Astaroth", "Astarte", "Aym", "Ayperos", "Azazel", "Baal", "Baalberith", "Baalphegor",
            "Baalzephon", "Babael", "Bael", "Balaam", "Balan", "Balberith", "Baltazo", "Baphomet", "Bar", "Barbas",
            "Barbetos", "Barqu", "Barzabel", "Bast", "Bathim", "Bathin", "Bathym", "Bayemon", "Bechard", "Bechaud",
            "Beelzebub", "Beelzebuth", "Behemoth", "Beherit", "Belial", "Beliar", "Belphegor", "Belphegore",
            "Belzebath", "Berith", "Biffant", "Bifrons", "Bile", "Bileth", "Blisargon", "Botis", "Buer", "Bune",
            "Caacrinolaas", "Caim", "Cambions", "Carreau", "Caspiel", "Cassiel", "Caym", "Charon", "Chax", "Chemosh",
            "Chomie", "Cimeries", "Clauneck", "Clisthert", "Colopatiron", "Cresil", "Cunali", "Cusion", "Dabriel",
            "Dagon", "Dameal", "Dantalian", "Deamiel", "Decarabia", "Delepitorae", "Demogorgon", "Demoriel", "Diriel",
            "Dracula", "Eblis", "Emma", "Euronymous", "Eurynomous", "Feurety", "Flereous", "Furfur", "Geryon", "Gorgo",
            "Guecubu", "Haborym", "Hecate", "Hela", "Ifrits", "Incubus", "Ishtar", "Jezebeth", "Kali", "Kasdeya", "Kobal",
            "Kostchtchie", "Leonard", "Leviathan", "Lilith", "Loki", "Lucifer", "Lucifuge", "Lucifuge Rofocale", "Malphas",
            "Mammon", "Mandragoras", "Mania", "Mantus", "Mara", "Mastema", "Melchom", "Mephistopholes", "Merihim",
            "Mesphito", "Metztli", "Mictain", "Moloch", "Mormo", "Murmur", "Naamah", "Naberios", "Naburus", "Nebiros",
            "Nergal", "Nihasa", "Nija", "Nina", "Nybras", "Nysrogh", "O'Yama", "Orias", "Oroan", "Orthon", "Pan", "Paymon",
            "Philotanus", "Pluto", "Proserpine", "Pwcca", "Pyro", "Pytho", "Rahu", "Rakshasa", "Raum", "Rimmon", "Ronwe",
            "Sabazios", "Samael", "Samnu", "Sargatanas", "Satan", "Satanchia", "Sedit", "Sekhmet", "Semiazas", "Set",
            "Shabriri", "Shaitan", "Shiva", "Sonnilion", "Sonnillon", "Succorbenoth", "Succubus", "Succumbus", "Supay",
            "T'an", "Tchort", "Tezcatlipoca", "Tezrian", "Thamuz", "Thoth", "Troian", "Tunrida", "Typhon", "Ukobach",
            "Unsere", "Uphir", "Urobach", "Valafar", "Veltis", "Verdelet", "Verin", "Vetis", "Xaphan", "Yaotzin", "Yen",
            "Zabulon", "Zaebos", "Zagam", "Zapan", "Zeernebooch", "Zepar"
        },
        new string[]
        {
            "Abraxas", "Aido-Hwedo", "Akhekhu", "Amphiptere", "Ananta Boga", "Anbraxas", "Apalala", "Apep", "Apophis", "Apsu",
            "Azhi Dahaki", "Brinsop", "Drachenstein", "Eingana", "Fafnir", "Galeru", "Hatuibwari", "Illuyankas", "Jormungandr",
            "Julunggul", "Kalseru", "Knucker", "Ladon", "Manasa", "Nithhogr", "Scylla", "Sirrush", "Smok Wawelski", "Stoorworm",
            "Uwibami", "Vasuki", "Whiro", "Xiuhcoatl", "Y Ddraig Goch", "Yam-nahar", "Yofune-Nushi", "Zu"
        },
        new string[]
        {
            "Achcauhtli", "Acolmixtli", "Ahuiliztli", "Amoxtli", "Atl", "Chicahua", "Chimalli", "Chipahua", "Cipactli", "Citlali",
            "Coatl", "Coyotl", "Cualli", "Cuauhtemoc", "Cuetlachtli", "Cuetzpalli", "Cuixtli", "Ehecatl", "Eleuia", "Etalpalli", "Eztli",
            "Huemac", "Huitzilihuitl", "Huitzilli", "Iccauhtli", "Ichtaca", "Icnoyotl", "Ihuicatl", "Ilhicamina", "Ilhuitl", "Itotia",
            "Itztli", "Iuitl", "Ixtli", "Mahuizoh", "Manauia", "Matlal", "Matlalihuitl", "Mazatl", "Mecatl", "Meztli", "Milintica",
            "Momoztli", "Moyolehuani", "Nahuatl", "Namacuix", "Natlalihuitl", "Necalli", "Necuametl", "Nelli", "Nezahualcoyotl",
            "Nezahualpilli", "Nochehuatl", "Nochtli", "Nopaltzin", "Ohtli", "Ollin", "Patli", "Quauhtli", "Tenoch", "Teoxihuitl",
            "Tepiltzin", "Tezcacoatl", "Tlacaelel", "Tlacelel", "Tlachinolli", "Tlanextic", "Tlanextli", "Tlazohtlaloni", "Tlazopilli",
            "Tlexictli", "Tlilpotonqui", "Tochtli", "Toltecatl", "Tonauac", "Tototl", "Ueman", "Uetzcayotl", "Xicohtencatl", "Xihuitl",
            "Xipil", "Xipilli", "Xiuhcoatl", "Xochipepe", "Xochitl", "Yaotl", "Yayauhqui", "Yolotli", "Yolyamanitzin", "Zipactonal", "Zolin"
        }
    };

    /// <summary>
    /// Dual categories: each inner array is a slot filled left to right, and an empty slot is
    /// always skipped.
    /// </summary>
    static readonly string[][][] DefaultDualLegendaryNames = new string[][][]
    {
        new string[][]
        {
            new string[]
            {
                "Alarm", "Ambitious", "Angel", "Bane", "Beautiful", "Blue", "Brave", "Champion", "Chaotic", "Chaste",
                "Contemplation", "Contemplative", "Courage", "Covert", "Cunning", "Disrupting", "Diviner", "Duchess",
                "Duke", "Eastern", "Endless", "Ernest", "Exalted", "Fame", "Father", "Fighter", "First", "Fletcher's", "Friendship",
                "Goddess", "Groom", "Infamous", "Irrational", "Liberator", "Lone", "Marvelous", "Mysterious", "Northern",
                "Paladin", "Peaceful", "Radiant", "Royal", "Secret", "Serene", "Serious", "Sorceror's", "Southern", "Splendid",
                "Tracker", "Trader", "Wandering", "Western", "White"
            },
            new string[]
            {},
            new string[]
            {
                "Air", "Bane", "Blade", "Blood", "Bowman", "Challenger", "Chariot", "Courage", "Dawn", "Doom", "Faith",
                "Fate", "Glory", "Guardian", "Hero", "Hope", "Knight", "Lagoon", "Liberator", "Luck", "Mage", "Mead",
                "Moon",  "Night", "Orca", "Paladin", "Saber", "Scythe", "Sea", "Seeker", "Shark", "Shield", "Sigil", "Slayer",
                "Soldier", "Sorcerer", "Speed", "Spell", "Star", "Sunrise", "Sunset", "Surf", "Sword", "Tale", "Thought",
                "Trident", "Truth", "Unity", "Warrior"
            },
            new string[]{}
        },
        new string[][]
        {
            new string[]
            {
                "Captain's", "Davy Jones'", "Devil's", "Dragon's", "Hades'", "Killer's", "Murderer's", "Neptune's", "Night's",
                "Ocean's", "Pirate's", "Posideon's", "Sea's", "The Anger of the", "The Angry", "The Awful", "The Black", "The Bloody",
                "The Cruel", "The Cruelty of the", "The Cursed", "The Damnation of the", "The Damned", "The Dark", "The Death of the",
                "The Deciet of the", "The Decietful", "The Dirty", "The Disgrace of the", "The Disgraceful", "The Dishonorable",
                "The Doom of the", "The Dreaming", "The Evil", "The Fall of the", "The Fallen", "The Fear of the", "The Fearful",
                "The Foul", "The Gold", "The Greedy", "The Hate of the", "The Hateful", "The Hell-born", "The Horrible", "The Horrid",
                "The Horror of the", "The Howl of the", "The Howling", "The Insanity of the", "The Lust of the", "The Lustful", "The Mad",
                "The Poison", "The Pride of the", "The Rage of the", "The Red", "The Sadness of the", "The Screaming", "The Scurvy",
                "The Shame of the", "The Shameful", "The Vile", "The Wandering"
            },
            new string[]
            {
                "Damned", "Disgraceful", "Evil", "Foul", "Horid"
            },
            new string[]
            {
                "Anger", "Atlantis", "Blade", "Buccaneer", "Cannon", "Captain", "Caribbean", "Compass", "Corsair", "Cruelty", "Cry",
                "Curse", "Cutlass", "Dagger", "Damnation", "Death", "Deciet", "Demon", "Disgrace", "Doom", "Doubloon", "Dream", "East",
                "Eel", "Executioner", "Fall", "Fear", "Gold", "Grail", "Hades", "Hangman", "Hate", "Hell", "Hoard", "Horror", "Howl",
                "Insanity", "Killer", "Knave", "Lie", "Lightning", "Lust", "Manta", "Murderer", "Night", "North", "Ocean", "Pearl",
                "Pirate", "Plague", "Plunder", "Poison", "Privateer", "Rage", "Raider", "Saber", "Sadness", "Sea", "Secret", "Serpent",
                "Servant", "Shame", "Shark", "Slave", "South", "Star", "Storm", "Strumpet", "Sword", "Thunder", "Trident", "West", "Wolf"
            },
            new string[]
            {
                "of the North", "of the South", "of the East", "of the West", "of the Ocean", "of Hades", "of the Seven Seas", "of Tortuga",
                "of the Captain", "of Hell", "of the Caribbean"
            }
        }
    };

    public static string RandomLegendaryName(int category = -1)
    {
        // Five categories in all: indexes 0 to 2 use DefaultLegendaryNames and 3 to 4 use
        // DefaultDualLegendaryNames. Only -1 picks at random; any other value is clamped, so 9
        // becomes 4 and -3 becomes 0.
        int categoryCount = DefaultLegendaryNames.Length + DefaultDualLegendaryNames.Length;
        if (category == -1)
        {
            category = UnityEngine.Random.Range(0, categoryCount);
        }
        else
        {
            category = Mathf.Clamp(category, 0, categoryCount - 1);
        }

        // Category 3 reaches the dual lists at index 0 and category 4 at index 1.
        if (category < DefaultLegendaryNames.Length)
        {
            //Single name type.
            return RandomEntry(DefaultLegendaryNames[category]);
        }

        //Otherwise we're doing a "dual" type.

        string[][] nameCategory = DefaultDualLegendaryNames[category - DefaultLegendaryNames.Length];

        StringBuilder nameBuilder = new StringBuilder();

        for (int i = 0; i < nameCategory.Length; i++)
        {
            bool shouldIncludeName = nameCategory[i].Length > 0;

            // Non-empty even slots always contribute, while odd slots do only when Range(0, 3)
            // returns 0, one chance in three since the upper bound is exclusive. Category 3 has
            // empty odd slots and so always gives two parts; category 4 gives two to four.
            if (shouldIncludeName && (i % 2) != 0)
            {
                //Odd numbers get a random chance of not appearing.
                shouldIncludeName = UnityEngine.Random.Range(0, 3) == 0;
            }

            if (shouldIncludeName)
            {
                string name = RandomEntry(nameCategory[i]);
                // Spaces are added only between parts, so the result has no leading or trailing
                // space.
                if (nameBuilder.Length > 0)
                {
                    nameBuilder.Append(' ');
                }
                nameBuilder.Append(name);
            }
        }

        return nameBuilder.ToString();
    }

    static string RandomEntry(string[] list)
    {
        // The list must be non-empty; the integer Range excludes its upper bound, so every index
        // is reachable and none overflows.
        return list[UnityEngine.Random.Range(0, list.Length)];
    }
    #endregion

    static Fish defaultFish;
    public static Fish DefaultFish
    {
        get
        {
            // Built once with only a resource name, id and name, so every stat takes the
            // constructor defaults; FishEntry falls back to it when its species cannot be found.
            if (defaultFish == null)
            {
                defaultFish = new Fish(new Dictionary<string, object>()
                {
                    {"gameResources", "FishLargemouthBass"},
                    {"id", "defaultFish"},
                    {"name", "Fishus Defaultus"}
                }, 0);
            }

            return defaultFish;
        }
    }

    static Fish school;
    public static Fish SchoolOfFish
    {
        get
        {
            if (school == null)
            {
                // Passes an empty resource name, which the constructor accepts, and sets idle,
                // interested and stopped speeds to 0.5 in place of their defaults.
                school = new Fish(new Dictionary<string, object>()
                {
                    {"gameResources", string.Empty },
                    {"id", "school" },
                    {"name", "School Of Fish"},
                    {"idleSpeed", "0.5"},
                    {"interestedSpeed", "0.5"},
                    {"stoppedSpeed", "0.5"}
                }, 0);
            }

            return school;
        }
    }

    public class FishExpression
    {
        public EvaluatorExpression Expression { get; private set; }

        string source;
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                // A failed parse leaves the previous source and expression untouched; in the
                // constructor there is no previous pair, so both remain null.
                var expression = ExpressionParser.ParseInfixToExpression(value);
                if (expression != null)
                {
                    source = value;
                    Expression = expression;
                }
            }
        }

        public FishExpression(string infix)
        {
            Source = infix;
        }

        /// <summary>
        /// One variable set shared by every FishExpression; each evaluation overwrites the three
        /// size variables first, so earlier calls do not affect them.
        /// </summary>
        static EvaluatorVariables vars = new EvaluatorVariables();

        public float this[FishEntry fish]
        {
            get { return this[fish.Size]; }
        }

        public float this[FishSize size]
        {
            get
            {
                // FishSize receives the level as 0 to 3, FishScale the clamped scale and
                // FishScaleFactor one more than it: Monster at 0.25 sets 2, 0.25 and 1.25.
                vars.SetVariable("FishSize", (int)size.FishLevel);
                vars.SetVariable("FishScale", size.FishScale);
                vars.SetVariable("FishScaleFactor", 1 + size.FishScale);

                // The evaluator's result is narrowed to float.
                return (float)Expression.GetValue(vars);
            }
        }
    }

    #region Prefab handling
    /// <summary>
    /// Prefab, LoadPrefab and UnloadPrefab all address the same resource by ResourceName through
    /// the base class's resource methods.
    /// </summary>
    public GameObject Prefab
    {
        get
        {
            return GetResource<GameObject>(ResourceName);
        }
    }

    public void UnloadPrefab()
    {
        UnloadResource(ResourceName);
    }

    public void LoadPrefab(Action<GameObject> callback = null)
    {
        // Passes the optional callback through to LoadResource unchanged.
        LoadResource(ResourceName, null, callback);
    }
    #endregion
}
