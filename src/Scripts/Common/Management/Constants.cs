/*
 * Scene-persistent singleton holding inspector-set game data: teams, skin colours, weighted player
 * part lists, arenas, match timing, music and sound cues, together with static tags and lookup
 * tables. Awake builds a name-to-sprite dictionary from two parallel arrays. Static helpers
 * resolve teams by id and build layer masks. Random part picks go through one
 * WeightedShuffledIndex per part list, each built lazily on first use from the item weights.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class GameMusic
{
    public string m_name = string.Empty;
    public string m_artist = string.Empty;

    public AudioCue m_fullMix;
    public AudioCue m_quietMix;
}

public class Constants : Singleton<Constants>
{
    #region Public Variables

    public GameObject m_spawnGroupContainer;

    public TeamData[] m_teamData;
    public Color[] m_skinColors;

    public Color m_colorNoTeamLight = Color.white;
    public Color m_colorNoTeamDark = Color.grey;

    [Header("Player Parts")]
    [WeightedArray]
    public List<PlayerPartData> m_playerBodies;

    [WeightedArray]
    public List<PlayerPartData> m_playerHeads;

    [WeightedArray]
    public List<PlayerPartData> m_playerArms;

    [WeightedArray]
    public List<PlayerPartData> m_playerLegs;

    [WeightedArray]
    public List<PlayerPartData> m_playerHats;

    [WeightedArray]
    public List<PlayerPartData> m_playerBelts;

    [Header("Arenas")]
    [ReorderableArray]
    public List<ArenaData> m_arenas;
    public AnimationClip m_goalSpeedLinesOwnGoal;

    [Header("Match Timing")]
    public float m_publicMatchTimeLimit = 240;

    [Tooltip("Match bonus time length (Time after match time is up before match ends. It'll end if a goal is scored in this time)")]
    public float m_matchBonusTime = 60;

    [Tooltip("If > 0, match automatically goes to lobby after the time is up, rather than waiting fo retart/quit menu")]
    public float m_matchAutoRestartTime = -1;

    public AudioCue m_musicTitle;
    public List<GameMusic> m_musicGame;

    [Header("Music")]
    public float m_gameMusicVolLoud = 1;
    public float m_gameMusicVolQuiet = 0.286f;
    public float m_gameMusicVolDuck = 0.5f;
    
    [Header("Sounds")]

    public AudioCue m_soundControlOn;
    public AudioCue m_soundControlOff;
    public AudioCue m_soundAmbient;
    public AudioCue m_soundGameStart;
    public AudioCue m_soundGoal;
    public AudioCue m_soundMatchOver;
    public AudioCue m_soundBuzzerShort;
    public AudioCue m_soundBuzzerLong;
    public AudioCue m_soundMusicScratch;

    #endregion

    #region Constants

    // Tags
    public static readonly string TAG_PLAYER = "Player";
    public static readonly string TAG_WHEEL = "Wheel";
    public static readonly string TAG_MECH = "Mech";
    public static readonly string TAG_CONTROL = "Control";
    public static readonly string TAG_LOBBY_TEAMA = "LobbyTeamA";
    public static readonly string TAG_LOBBY_TEAMB = "LobbyTeamB";
    public static readonly string TAG_LOBBY_PARTS = "LobbyParts";
    public static readonly string TAG_LOBBY_DISCONNECT = "LobbyDisconnect";
    public static int LAYER_PLAYER_COLLIDE = 0x021216;      // 1, 2, 4, 9, 12, 17

    /// <summary>
    /// Parallel to GIF_TEXT by index; a size of 0 at index 0 is the "Disabled" choice.
    /// </summary>
    public static readonly int[] GIF_SIZES = new int[] { 0, 320, 456, 600, 960, 1280, 1920};
    public static readonly string[] GIF_TEXT = new string[] { "Disabled", "320 (Tiny)", "456 (Small)", "600 (Medium)", "960 (Large)", "1280 (Giant)", "1920 (Full)"};

    /// <summary>
    /// Multiplied into a scale to mirror it horizontally.
    /// </summary>
    public static Vector2 SCALE_FLIP_X = new Vector2(-1, 1);

    #endregion

    // Platform
    public static ePlatform Platform { get { return ePlatform.PC; } }

    // Player textures
    [HideInInspector]
    public Dictionary<string, Sprite> m_playerSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Index-matched with m_playerSpriteSprites. Awake pairs them, so a duplicate name makes
    /// Dictionary.Add throw, and a shorter sprite array throws an index error.
    /// </summary>
    [HideInInspector]
    public string[] m_playerSpriteNames;

    [HideInInspector]
    public Sprite[] m_playerSpriteSprites;
    
    // Materials
    [Header("Misc")]
    public Material m_materialSpriteTint = null;

    /********************MONOBEHAVIOR**********************/

    public Constants()
    {
        // Registered in the constructor, so the instance is available before Awake runs.
        SetSingleton(this);
    }

    private void Awake()
    {
        // Keep alive
        DontDestroyOnLoad( this );

        // Load player sprites into buffer

        if( m_playerSpriteNames != null )
        {
            // Cleared first so a second Awake doesn't hit duplicate keys.
            m_playerSprites.Clear();

            for( int i = 0; i < m_playerSpriteNames.Length; ++i )
            {
                m_playerSprites.Add( m_playerSpriteNames[i], m_playerSpriteSprites[i] );
            }
        }
    }

    /********************PUBLIC FUNCTIONS******************/

    public static TeamData GetTeam(int teamId)
    {
        // No bounds check; teamId must be a valid index into m_teamData.
        return m_instance.m_teamData[teamId];
    }

    public static TeamData GetOtherTeam(int teamId)
    {
        // Only 0 maps to 1, and every other id maps to 0: 1 gives 0, and 5 also gives 0.
        int otherTeamId = (teamId == 0) ? 1 : 0;
        return GetTeam(otherTeamId);
    }

    public static int GetOtherTeamId(int teamId)
    {
        int otherTeamId = (teamId == 0) ? 1 : 0;
        return otherTeamId;
    }

    public int GetRandomPlayerHead()
    {
        // Each part list has its own index field, passed by ref so it is created once and then
        // reused.
        return GetRandomPlayerPart(m_playerHeads, ref m_playerHeadsIndex);
    }

    public int GetRandomPlayerBody()
    {
        return GetRandomPlayerPart(m_playerBodies, ref m_playerBodiesIndex);
    }

    public int GetRandomPlayerArm()
    {
        return GetRandomPlayerPart(m_playerArms, ref m_playerArmsIndex);
    }

    public int GetRandomPlayerLeg()
    {
         return GetRandomPlayerPart(m_playerLegs, ref m_playerLegsIndex);
    }

    public int GetRandomPlayerHat()
    {
        return GetRandomPlayerPart(m_playerHats, ref m_playerHatsIndex);
    }

    public int GetRandomPlayerBelt()
    {
        return GetRandomPlayerPart(m_playerBelts, ref m_playerBeltsIndex);
    }

    public static int GetLayerMask(params eLayers[] layers)
    {
        // ORs one bit per layer value, so values 0 and 3 give 1 | 8 = 9. An empty call returns 0.
        int mask = 0;

        for( int i = 0; i < layers.Length; ++i )
        {
            mask |= (1 << (int)layers[i]);
        }

        return mask;
    }

    /********************PRIVATE FUNCTIONS*****************/

    // Returns a random part, using the weightings specified in the list. NOTE: This does NOT work with negative weightings. So make them all positive.
    private int GetRandomPlayerPart(List<PlayerPartData> list, ref WeightedShuffledIndex index)
    {
        // An empty list returns 0 without creating an index.
        if(list.Count == 0)
            return 0;

        // Weights are read only on the first call, so later changes to the list aren't seen.
        if (index == null)
        {
            index = new WeightedShuffledIndex();
            index.SetWeights(list, delegate (PlayerPartData item) { return item.m_weight; });
        }

        // The result comes from WeightedShuffledIndex's int conversion.
        return (int)index;
    }
    
    /// <summary>
    /// Null until the first request for that part type.
    /// </summary>
    WeightedShuffledIndex m_playerBodiesIndex = null;
    WeightedShuffledIndex m_playerHeadsIndex = null;
    WeightedShuffledIndex m_playerArmsIndex = null;
    WeightedShuffledIndex m_playerLegsIndex = null;
    WeightedShuffledIndex m_playerHatsIndex = null;
    WeightedShuffledIndex m_playerBeltsIndex = null;

}
