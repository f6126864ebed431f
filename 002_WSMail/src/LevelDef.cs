/*
 * Defines one puzzle level: its type, scoring rules, star thresholds, powerups, objectives,
 * advanced tiles, enemy spawns and per-tile drop rates. Levels round-trip through XML with a
 * shared static XmlSerializer. XmlSerializer cannot write a Dictionary, so CustomDropRates is
 * excluded by an override. Its contents travel in SerializedCustomDropRates as "key value" strings
 * instead: Serialize fills that array before writing, and Deserialize rebuilds the dictionary from
 * it after reading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System;

[ExecuteInEditMode]
public class LevelDef
{
    [HideInInspector]
    public Defines.Cities City;
    [HideInInspector]
    public Defines.LevelType LevelType;
    [HideInInspector]
    public Defines.ScoreType ScoreType;
    [HideInInspector]
    public Defines.ChallengeType ChallengeType;

    [HideInInspector]
    public string LevelID = "new level";
    [HideInInspector]
    public int NumObjectives = 7;
    [HideInInspector]
    public int ParTimeInSeconds = 120;
    [HideInInspector]
    public int ScoreBonusPerSecond = 250;
    [HideInInspector]
    public int MoveLimit = 15;
    [HideInInspector]
    public int ScoreBonusPerMove = 5000;
    [HideInInspector]
    public int AdvanceTileSpawnDelay = 10;
    [HideInInspector]
    public int NumberOfAdvancedSpawns = 5;
    [HideInInspector]
    public Defines.InventoryItem[] LevelPowerups = new Defines.InventoryItem[5];

    [HideInInspector]
    public int FirstStarGoalScore = 10000;
    [HideInInspector]
    public int SecondStarGoalScore = 15000;
    [HideInInspector]
    public int ThirdStarGoalScore = 20000;

    [HideInInspector]
    public Dictionary<string, int> CustomDropRates = new Dictionary<string, int>();
    [HideInInspector]
    public string[] SerializedCustomDropRates = new string[0];

    [Serializable]
    public class ObjectiveElement
    {
        public Objective.ObjectiveType type;
        public string serializedData;
    }
    [HideInInspector]
    public List<ObjectiveElement> MiscObjectives = new List<ObjectiveElement>();

    [Serializable]
    public class AdvancedTileDef
    {
        public Defines.AdvancedTileTypes myType;
        public int damage;
        public int numStartAdvancedTiles = 5;
        public int advEffectCountdown = 5;
        public float chanceForRubble = 0.5f;
    }
    [HideInInspector]
    public List<AdvancedTileDef> AdvTileDefs = new List<AdvancedTileDef>();
    [HideInInspector]
    public bool OverwriteTileDrops = false;

    [HideInInspector]
    public bool DisablePowerNodes;

    public bool _randomizeEnemies = false;

    public List<EnemySpawnInfo> _enemyPrefabs = new List<EnemySpawnInfo>();

    public LevelDef()
    {
        this.UpdateDropRates();
    }

    /// <summary>
    /// Rebuilds CustomDropRates so it holds exactly the Defines.TileTypes values 1 through 7, keyed
    /// by their enum names. Each key keeps its old rate if present and otherwise gets 14. Keys
    /// outside that range are dropped. When called from the constructor, the field initializer has
    /// already made the dictionary empty, so all seven entries start at 14.
    /// </summary>
    public void UpdateDropRates()
    {
        Dictionary<string, int> original = this.CustomDropRates;

        this.CustomDropRates = new Dictionary<string, int>();
        string tileType;
        int defaultValue = 14;
        for (int i = 1; i < 8; ++i)
        {
            tileType = ((Defines.TileTypes)i).ToString();
            if (original.ContainsKey(tileType))
                this.CustomDropRates.Add(tileType, original[tileType]);
            else
                this.CustomDropRates.Add(tileType, defaultValue);
        }
    }

    public EnemySpawnInfo[] GetEnemyPrefabs()
    {
        return _enemyPrefabs.ToArray();
    }

	/// <summary>
	/// Case-sensitive substring test, so any level name containing "CH" anywhere counts as a
	/// challenge.
	/// </summary>
	public static bool IsChallengeLevel(string levelName)
	{
		return (levelName.Contains("CH"));
	}

    #region Serialization
    static XmlSerializer Serializer;

    /// <summary>
    /// Creates the serializer on first use, then flattens the dictionary into one "key value"
    /// string per entry, e.g. a rate of 14 becomes "&lt;key&gt; 14".
    /// </summary>
    public string Serialize()
    {
        if (Serializer == null)
            SetUpSerializer();

        this.SerializedCustomDropRates = new string[this.CustomDropRates.Count];
        int i = 0;
        foreach (string key in this.CustomDropRates.Keys)
        {
            this.SerializedCustomDropRates[i++] = key + " " + this.CustomDropRates[key].ToString();
        }

        var stringBuilder = new System.Text.StringBuilder();
        Serializer.Serialize(XmlWriter.Create(stringBuilder), this);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Setting XmlResolver to null keeps the reader from resolving external resources that the XML
    /// references.
    /// </summary>
    public static LevelDef Deserialize(string serializedData)
    {
        if (Serializer == null)
            SetUpSerializer();

        var readerSettings = new XmlReaderSettings();
        readerSettings.XmlResolver = null;
        LevelDef result = Serializer.Deserialize(XmlReader.Create(new System.IO.StringReader(serializedData), readerSettings)) as LevelDef;

        // XmlSerializer builds the object through the parameterless constructor, which fills
        // default rates, so the dictionary is replaced here. Each entry is split on spaces:
        // pair[0] is the key, and pair[1] must parse as an int, or int.Parse throws.
        result.CustomDropRates = new Dictionary<string,int>();
        foreach (string item in result.SerializedCustomDropRates)
        {
            string[] pair = item.Split(new char[]{' '});
            result.CustomDropRates.Add(pair[0], int.Parse(pair[1]));
        }

        return result;
    }

    /// <summary>
    /// The override marks CustomDropRates as XmlIgnore so the serializer skips the dictionary
    /// field, which it could not handle.
    /// </summary>
    static void SetUpSerializer()
    {
        var overrides = new XmlAttributeOverrides();
        var ignore = new XmlAttributes();
        ignore.XmlIgnore = true;
        overrides.Add(typeof(LevelDef), "CustomDropRates", ignore);

        Serializer = new XmlSerializer(typeof(LevelDef), overrides);
    }
    #endregion
}
