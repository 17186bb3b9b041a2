// The loader's part and the game's part around the real plug-in, in the stand-in host of stubs/:
// BepInEx creates the plug-in, then the game opens its screens for a party of N heroes (default 8).
using System;
using System.Collections.Generic;
using System.Linq;
using PlayerLimitMod;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Creates the plug-in before anything else, then the game's managers, then opens each screen in
// the order a run meets them and prints what a player would see there. Character select decides
// the party. That one list then backs both NetworkingManager.PartyCharacters and
// GameLogic.ControlledCharacters, which later screens read through their static instances. n is
// then reset to the party's size, so later counts follow the party actually taken rather than the
// argument.
new GameObject("BepInEx_Manager").AddComponent<PlayerLimitPlugin>();

// int.Parse throws on an argument that isn't a whole number; with no argument, eight heroes are
// made.
int n = args.Length > 0 ? int.Parse(args[0]) : 8;
List<Character> roster = Enumerable.Range(1, n).Select(i => new Character { Name = "Hero " + i }).ToList();
// Each manager is created for its Awake, which stores the static instance that screens and
// formulas read. The two managers not kept in variables are reached only that way, so they must
// exist before the event, vote and colour steps.
var network = Singleton<NetworkingManager>();
var game = Singleton<GameLogic>();
Singleton<GUIManager>();
Singleton<DiceRollingManager>();

// Lobbies, character select, roster and portraits.
var menu = Singleton<MainMenu>();
// CreateLobbyAsync returns an already finished task, so the coroutine never yields and SteamLobby
// is set inside StartCoroutine, before the next line prints it.
menu.StartCoroutine(menu.CreateSteamLobby());
menu.CreatePlayFabLobby();
Console.WriteLine($"Main menu: Steam lobby for {menu.SteamLobby.MaxMembers}, PlayFab lobby for {menu.PlayFabLobby.MaxMemberCount} players");

var select = CharacterChoiceManager.Create();
select.Start();
foreach (Character hero in roster)
{
    select.SelectedCharacter = hero;
    select.ToggleSelectedCharacter();
}
select.Update();
// The party is the heroes character select took.
List<Character> heroes = select.partyHolder.GetComponentsInChildren<CharacterChoiceItem>(true).Select(s => s.Character).Where(c => c != null).ToList();
// Only slots that hold a hero count, inactive ones included. Both fields now share this one list,
// and n follows it: if character select keeps at most 6, asking for 8 gives n = 6.
network.PartyCharacters = game.ControlledCharacters = heroes;
n = heroes.Count;
var recruit = new GameObject("RosterItem").AddComponent<CharacterChoiceItem>();
recruit.Manager = select;
recruit.Character = new Character { Name = "Recruit" };
// MouseOver reads the party through Manager, so Manager is set first. The recruit is outside the
// party, so its hint shows whether a full party turns a new hero away.
recruit.MouseOver();
Console.WriteLine($"Character select (roster of {GlobalSettings.CharacterLimit}): slots {Shown<CharacterChoiceItem>(select, s => s.Character)}"
    + $" | {Texts(select)} | accept usable: {select.AcceptButton.interactable} | hovering a new hero: \"{recruit.Hint}\"");
Click(select, "PLM_PartyPrev");
Console.WriteLine($"Character select, previous page: slots {Shown<CharacterChoiceItem>(select, s => s.Character)} | {Texts(select)}");

var portraits = PortraitManager.Create();
game.CurrentlySelectedCharacter = heroes[n - 1];
portraits.Update();
Console.WriteLine($"Portrait column ({portraits.GetComponentsInChildren<Portrait>(true).Length} portraits), {heroes[n - 1]} selected:"
    + $" {Shown<Portrait>(portraits, p => p.Character)} | {Texts(portraits)}");

// Map events, battles and colours.
var window = EventWindow.Create();
window.ChooseCharacter(0, heroes);
Console.WriteLine($"Event, choose a hero: tiles {Shown<EventCharacterPortrait>(window, t => t.Character)} | {Texts(window)}");
// A scroll delta of (0, -1) is one wheel notch down; the ?. makes this a no-op when nothing on the
// tile holder handles scrolling.
window.CharacterImageTileHolder.GetComponent<IScrollHandler>()?.OnScroll(new PointerEventData { scrollDelta = new Vector2(0f, -1f) });
Console.WriteLine($"Event, wheel down: tiles {Shown<EventCharacterPortrait>(window, t => t.Character)} | {Texts(window)}");
window.ChooseOptionAsParty(1, heroes);
Console.WriteLine($"Event, choose as party: tiles {Shown<EventCharacterPortrait>(window, t => t.Character)} | {Texts(window)}");
window.ExecuteStartEvent();
// This writes into EventWindow.Instance, which the window's Awake set; the next line prints only
// the rows that ExecuteStartEvent switched on.
new GameObject("EventOption").AddComponent<EventOptionSelectionItem>().ShowAllCharacterResultEffectText();
Console.WriteLine($"Event results: {string.Join(", ", window.AllCharactersResultItems.Where(r => r.gameObject.activeSelf).Select(r => r.ResultText))}");

var votes = VotingColorTiles.Create();
votes.UpdateTiles(Enumerable.Range(0, n).ToList());
Image[] dots = votes.GetComponentsInChildren<Image>(false);
Console.WriteLine($"Vote from every player: {dots.Length} dots lit, the added ones coloured {string.Join(" ", dots.Skip(6).Select(d => d.color))}");
Console.WriteLine($"Event dice: roll limit 10 becomes {new EventResultSetting { RollLimit = 10 }.RollLimitWithCharacterCountModifier} for {n} heroes");

var battle = new Burst2Flame.BattleInfo();
game.SetupBattleInfo(battle, 2 * n);
var room = new RoomInfo();
// Twelve cells on a 4 by 3 grid: column i % 4, row i / 4, so cell 5 sits at (1, 1).
for (int i = 0; i < 12; i++)
{
    var hex = new GameObject("Hex").AddComponent<HexCell>();
    hex.transform.localPosition = new Vector3(i % 4, i / 4, 0f);
    room.Hexes.Add(hex);
}
Singleton<WorldMapGenerator>().CurrentRoom = room;
// The spawn area is the first row, four cells, but six enemies are placed. Recording each pick in
// UsedSpawnHexes keeps GetSpawnPoint from returning the same cell again.
List<HexCell> spawnArea = room.Hexes.Take(4).ToList();
var placed = new List<string>();
for (int enemy = 0; enemy < 6; enemy++)
{
    HexCell at = game.GetSpawnPoint(spawnArea);
    game.UsedSpawnHexes.Add(at);
    placed.Add((spawnArea.Contains(at) ? "area " : "nearby ") + at.transform.localPosition);
}
var drops = Singleton<BattleManager>();
drops.CheckBattleDrops();
Console.WriteLine($"Battle: {battle.EnemyPoints} enemy points for {2 * n} asked; 6 enemies at {string.Join(", ", placed)}; {drops.DropsToSpawn} drops");

var root = new Root();
// Root counts the connections keyed below the owner and multiplies by six, so with keys 0 to n-1,
// player 2 gets colour index 12.
for (int player = 0; player < n; player++) root.ActiveConnections[player] = "Player " + (player + 1);
Console.WriteLine($"Controller colours: {string.Join(" ", heroes.Select((h, player) => root.GetPlayerControllerColor(player, 0)))};"
    + $" party colours: {root.PartyCharactersColor.Count}");

// Give Gold, the item menu and the XP bars.
var gold = GoldSendManager.Create();
game.CurrentlySelectedCharacter = heroes[0];
gold.ShowGoldSendWindow();
Console.WriteLine($"Give Gold from {heroes[0]}: rows {Shown<GoldSendItem>(gold, r => r.Character)} | {Texts(gold)}");
Click(gold, "PLM_GoldNavNext");
Console.WriteLine($"Give Gold, next page: rows {Shown<GoldSendItem>(gold, r => r.Character)} | {Texts(gold)}");

var items = ItemRightClick.Create();
((RectTransform)items.transform).anchoredPosition = new Vector2(-200f, -400f);
items.ShowRightClickTooltip(heroes[0], new ItemSlot());
// GetWorldCorners starts at the bottom-left corner, so corners[0].y is the menu's bottom edge. On
// the overlay canvas, world units are pixels, so a value below 0 lies off the screen.
var corners = new Vector3[4];
((RectTransform)items.transform).GetWorldCorners(corners);
Console.WriteLine($"Item menu, opened near the bottom: {items.Options.Count(o => o.gameObject.activeSelf)} options"
    + $" ({string.Join(", ", items.Options.Where(o => o.gameObject.activeSelf).Select(o => o.Label))}), its bottom edge at {corners[0].y}px");

var rewards = AdventureRewards.Create();
rewards.ExecuteOpenAdventureRewards();
Console.WriteLine($"Adventure results: XP bars {Shown<CharXpMeter>(rewards, m => m.Character)}");
var postBattle = PostBattleManager.Create();
postBattle.OpenPostBattleMenu();
Console.WriteLine($"Post-battle: XP bars {Shown<CharXpMeter>(postBattle, m => m.Character)}");

static T Singleton<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

// What a player sees: the heroes on the shown elements, and the shown labels.
static string Shown<T>(Component screen, Func<T, Character> hero) where T : Component =>
    string.Join(", ", screen.GetComponentsInChildren<T>(false).Select(hero));

static string Texts(Component screen) =>
    string.Join(" | ", screen.GetComponentsInChildren<TMP_Text>(false).Select(t => t.text));

// A pager's arrows are there only while it has more than one page.
static void Click(Component screen, string button) =>
    screen.GetComponentsInChildren<Button>(false).FirstOrDefault(b => b.name == button)?.onClick.Invoke();
