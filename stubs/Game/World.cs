// Stand-in for the game's heroes, managers, map, battle and colour code that the plug-in patches or reads:
// each method does only what the plug-in relies on, with the game's fixed party size of 6.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Character
{
    public string Name;

    public override string ToString() => Name;
}

public class ItemSlot { }

public class NetworkingManager : MonoBehaviour
{
    public static NetworkingManager Instance;
    public List<Character> PartyCharacters = new List<Character>();

    private void Awake() { Instance = this; }
}

public class GlobalSettings
{
    /// <summary>The roster's size cap.</summary>
    public static int CharacterLimit => 12;
}

public class HexCell : MonoBehaviour
{
    public bool IsValid = true;
    public bool IsWalkable = true;
}

public class RoomInfo
{
    public List<HexCell> Hexes = new List<HexCell>();
}

public class WorldMapGenerator : MonoBehaviour
{
    public static WorldMapGenerator instance;
    public RoomInfo CurrentRoom;

    private void Awake() { instance = this; }
}

public class GameLogic : MonoBehaviour
{
    public static GameLogic instance;
    public Character CurrentlySelectedCharacter;
    /// <summary>The heroes this player controls.</summary>
    public List<Character> ControlledCharacters = new List<Character>();
    public HashSet<HexCell> UsedSpawnHexes = new HashSet<HexCell>();

    private void Awake() { instance = this; }

    public bool SpawnHexUsed(HexCell hex, bool includeCharacters) => UsedSpawnHexes.Contains(hex);

    /// <summary>The first valid, walkable, unused cell, else null.</summary>
    public HexCell GetSpawnPoint(List<HexCell> cells) =>
        cells.FirstOrDefault(c => c.IsValid && c.IsWalkable && !SpawnHexUsed(c, true));

    public void SetupBattleInfo(Burst2Flame.BattleInfo battle, int pointsToSpend)
    {
        battle.EnemyPoints += pointsToSpend;
    }
}

namespace Burst2Flame
{
    public class BattleInfo
    {
        /// <summary>The points spent on this battle's enemies.</summary>
        public int EnemyPoints;
    }
}

public class BattleManager : MonoBehaviour
{
    public int[] BattleDropSpawnCountPerPlayer = { 1, 1, 2, 2, 3, 3 };
    public int DropsToSpawn;

    public void CheckBattleDrops()
    {
        DropsToSpawn = BattleDropSpawnCountPerPlayer[NetworkingManager.Instance.PartyCharacters.Count - 1];
    }
}

public class DiceRollingManager : MonoBehaviour
{
    public static DiceRollingManager instance;
    public int[] PartyCountRollModifiers = { 0, 1, 1, 2, 2, 3 };

    private void Awake() { instance = this; }
}

public class EventResultSetting
{
    public int RollLimit;

    public int RollLimitWithCharacterCountModifier =>
        RollLimit + DiceRollingManager.instance.PartyCountRollModifiers[NetworkingManager.Instance.PartyCharacters.Count - 1];
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    /// <summary>Six colours per player slot, for six slots.</summary>
    public List<Color> ConnectionColors = new List<Color>();
    public Color NoCharacterColor = new Color(0.5f, 0.5f, 0.5f);

    private void Awake()
    {
        instance = this;
        for (int k = 0; k < 36; k++) ConnectionColors.Add(Color.HSVToRGB(k / 6 / 6f, 0.9f - k % 6 * 0.1f, 1f));
    }
}

public class Root
{
    public Dictionary<int, string> ActiveConnections = new Dictionary<int, string>();

    public Color GetPlayerControllerColor(int owner, int controllerPlayerId) =>
        GUIManager.instance.ConnectionColors[ActiveConnections.Count(c => c.Key < owner) * 6 + controllerPlayerId];

    public List<Color> PartyCharactersColor =>
        NetworkingManager.Instance.PartyCharacters.Select((c, i) => GUIManager.instance.ConnectionColors[i * 6]).ToList();
}

public class MainMenu : MonoBehaviour
{
    public Steamworks.Lobby SteamLobby;
    public PlayFab.Multiplayer.Lobby PlayFabLobby;

    public System.Collections.IEnumerator CreateSteamLobby()
    {
        var created = Steamworks.SteamMatchmaking.CreateLobbyAsync(6);
        while (!created.IsCompleted) yield return null;
        var lobby = created.Result;
        lobby.MaxMembers = 6;
        SteamLobby = lobby;
    }

    public void CreatePlayFabLobby()
    {
        PlayFabLobby = PlayFab.Multiplayer.PlayFabMultiplayer.CreateAndJoinLobby(
            new PlayFab.Multiplayer.LobbyCreateConfiguration { MaxMemberCount = 6 });
    }
}
