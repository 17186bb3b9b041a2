// Stand-in for the game's screens that the plug-in grows and pages: each Create() builds the screen with the
// game's vanilla element count under an overlay canvas, and each method does only what the plug-in relies on.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal static class GameUi
{
    /// <summary>An overlay canvas filling the screen, so that world units are screen pixels.</summary>
    public static Transform Canvas(string name) =>
        Add<Canvas>(name, null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height).transform;

    /// <summary>A rect of the given size centred at (x, y) from its parent's pivot.</summary>
    public static RectTransform Rect(string name, Transform parent, float x, float y, float width, float height)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    public static T Add<T>(string name, Transform parent, float x, float y, float width, float height) where T : Component =>
        Rect(name, parent, x, y, width, height).gameObject.AddComponent<T>();
}

public class LoadableUIWindow<T> : MonoBehaviour where T : LoadableUIWindow<T>
{
    public static T Instance;

    protected void Awake() { Instance = (T)this; }
}

public class EventCharacterPortrait : MonoBehaviour
{
    public Character Character;
}

public class AllCharactersResultItem : MonoBehaviour
{
    public Character Character;
    public string ResultText;
}

public class EventWindow : LoadableUIWindow<EventWindow>
{
    public GameObject CharacterImageTileHolder;
    public AllCharactersResultItem[] AllCharactersResultItems;
    private EventCharacterPortrait[] _EventCharacterPortraits;

    public static EventWindow Create()
    {
        var window = GameUi.Add<EventWindow>("EventWindow", GameUi.Canvas("EventCanvas"), 0f, 0f, 900f, 640f);
        var holder = GameUi.Rect("CharacterImageTileHolder", window.transform, 0f, 150f, 540f, 90f);
        holder.gameObject.AddComponent<LayoutGroup>();
        window.CharacterImageTileHolder = holder.gameObject;
        for (int i = 0; i < 6; i++) GameUi.Add<EventCharacterPortrait>("CharacterTile", holder, -225f + i * 90f, 0f, 80f, 80f);
        var rows = GameUi.Rect("ResultRows", window.transform, 0f, -150f, 600f, 180f);
        window.AllCharactersResultItems = new AllCharactersResultItem[6];
        for (int i = 0; i < 6; i++)
        {
            window.AllCharactersResultItems[i] = GameUi.Add<AllCharactersResultItem>("ResultRow", rows, 0f, 75f - i * 30f, 600f, 28f);
            window.AllCharactersResultItems[i].gameObject.SetActive(false);
        }
        return window;
    }

    public void ChooseCharacter(int option, List<Character> characters) => ShowTiles(characters);

    public void ChooseOptionAsParty(int option, List<Character> characters) => ShowTiles(characters);

    private void ShowTiles(List<Character> characters)
    {
        if (_EventCharacterPortraits == null)
            _EventCharacterPortraits = CharacterImageTileHolder.GetComponentsInChildren<EventCharacterPortrait>(true);
        for (int i = 0; i < _EventCharacterPortraits.Length; i++)
        {
            _EventCharacterPortraits[i].Character = i < characters.Count ? characters[i] : null;
            _EventCharacterPortraits[i].gameObject.SetActive(i < characters.Count);
        }
    }

    public void ExecuteStartEvent()
    {
        List<Character> party = NetworkingManager.Instance.PartyCharacters;
        for (int i = 0; i < party.Count; i++)
        {
            AllCharactersResultItems[i].Character = party[i];
            AllCharactersResultItems[i].gameObject.SetActive(true);
        }
    }
}

public class EventOptionSelectionItem : MonoBehaviour
{
    public string ResultEffect = "+1 Gold";

    public void ShowAllCharacterResultEffectText()
    {
        List<Character> party = NetworkingManager.Instance.PartyCharacters;
        for (int i = 0; i < party.Count; i++)
            EventWindow.Instance.AllCharactersResultItems[i].ResultText = party[i].Name + ": " + ResultEffect;
    }
}

public class VotingColorTiles : MonoBehaviour
{
    public static VotingColorTiles Create()
    {
        var tiles = GameUi.Add<VotingColorTiles>("VotingColorTiles", GameUi.Canvas("VoteCanvas"), 0f, 200f, 120f, 20f);
        for (int k = 0; k < 6; k++) GameUi.Add<Image>("VoteDot", tiles.transform, -50f + k * 20f, 0f, 16f, 16f);
        return tiles;
    }

    public void UpdateTiles(List<int> activeIndicies)
    {
        for (int k = 0; k < transform.childCount; k++) transform.GetChild(k).gameObject.SetActive(activeIndicies.Contains(k));
    }
}

public class CharacterChoiceItem : MonoBehaviour
{
    public Character Character;
    public CharacterChoiceManager Manager;
    public string Hint;

    public void MouseOver()
    {
        Hint = !Manager.partyChars.Contains(Character) && Manager.partyChars.Count >= 6 ? "Party is full" : Character.Name;
    }
}

public class CharacterChoiceManager : MonoBehaviour
{
    private int partyMax = 6;
    private List<CharacterChoiceItem> partySlots = new List<CharacterChoiceItem>();
    internal List<Character> partyChars = new List<Character>();
    public Transform partyHolder;
    public Character SelectedCharacter;
    public Button AcceptButton;
    public GameObject PartyFullMark;

    public static CharacterChoiceManager Create()
    {
        var mgr = GameUi.Add<CharacterChoiceManager>("CharacterSelect", GameUi.Canvas("CharacterSelectCanvas"), 0f, 0f, 1600f, 900f);
        var panel = GameUi.Rect("PartyPanel", mgr.transform, 0f, -300f, 640f, 140f);
        mgr.partyHolder = GameUi.Rect("PartyHolder", panel, 0f, -10f, 600f, 100f);
        mgr.partyHolder.gameObject.AddComponent<LayoutGroup>();
        for (int i = 0; i < 6; i++)
        {
            var slot = GameUi.Add<CharacterChoiceItem>("PartySlot", mgr.partyHolder, -250f + i * 100f, 0f, 90f, 90f);
            slot.Manager = mgr;
            slot.gameObject.SetActive(false);
            mgr.partySlots.Add(slot);
        }
        mgr.PartyFullMark = GameUi.Rect("PartyFull", panel, 0f, 60f, 120f, 20f).gameObject;
        mgr.PartyFullMark.SetActive(false);
        mgr.AcceptButton = GameUi.Add<Button>("Accept", mgr.transform, 700f, -400f, 160f, 50f);
        return mgr;
    }

    public void Start() => StartCoroutine(ExecuteRefreshCharacters());

    public void RefreshCharacters() => StartCoroutine(ExecuteRefreshCharacters());

    public void ToggleSelectedCharacter()
    {
        if (partyChars.Contains(SelectedCharacter)) partyChars.Remove(SelectedCharacter);
        else if (partyChars.Count < partyMax) partyChars.Add(SelectedCharacter);
        RefreshCharacters();
    }

    public void Update()
    {
        AcceptButton.interactable = partyChars.Count > 0 && partyChars.Count <= 6;
    }

    private IEnumerator ExecuteRefreshCharacters()
    {
        for (int i = 0; i < partyChars.Count && i < 6; i++)
        {
            if (i >= partySlots.Count)
                partySlots.Add(Instantiate(partySlots[partySlots.Count - 1].gameObject, partyHolder).GetComponent<CharacterChoiceItem>());
            partySlots[i].Character = partyChars[i];
            partySlots[i].gameObject.SetActive(true);
        }
        for (int i = partyChars.Count; i < partySlots.Count; i++) partySlots[i].gameObject.SetActive(false);
        yield return null;
        PartyFullMark.SetActive(partyChars.Count >= 6);
    }
}

public class Portrait : MonoBehaviour
{
    public Character Character;
}

public class PortraitManager : MonoBehaviour
{
    private Portrait[] portraits;

    public static PortraitManager Create()
    {
        var mgr = GameUi.Add<PortraitManager>("PortraitColumn", GameUi.Canvas("PortraitCanvas"), -880f, 0f, 100f, 600f);
        mgr.gameObject.AddComponent<LayoutGroup>();
        mgr.portraits = new Portrait[6];
        for (int i = 0; i < 6; i++) mgr.portraits[i] = GameUi.Add<Portrait>("Portrait", mgr.transform, 0f, 250f - i * 100f, 90f, 90f);
        return mgr;
    }

    public void Update() => UpdatePortraits();

    private void UpdatePortraits()
    {
        List<Character> party = NetworkingManager.Instance.PartyCharacters;
        for (int i = 0; i < portraits.Length; i++)
        {
            if (i < party.Count) portraits[i].Character = party[i];
            portraits[i].gameObject.SetActive(i < party.Count);
        }
    }
}

public class GoldSendItem : MonoBehaviour
{
    public Character Character;
}

public class GoldSendManager : MonoBehaviour
{
    private GoldSendItem[] _GoldSendItems;

    public GoldSendItem[] GoldSendItems => _GoldSendItems ?? (_GoldSendItems = GetComponentsInChildren<GoldSendItem>(true));

    public static GoldSendManager Create()
    {
        var window = GameUi.Add<GoldSendManager>("GoldSendWindow", GameUi.Canvas("GoldCanvas"), 0f, 0f, 600f, 400f);
        var grid = GameUi.Rect("RecipientGrid", window.transform, 0f, 20f, 500f, 250f);
        grid.gameObject.AddComponent<LayoutGroup>();
        for (int i = 0; i < 5; i++) GameUi.Add<GoldSendItem>("GoldSendItem", grid, 0f, 100f - i * 50f, 500f, 46f);
        return window;
    }

    public void ShowGoldSendWindow()
    {
        Character sender = GameLogic.instance.CurrentlySelectedCharacter;
        GoldSendItem[] items = GoldSendItems;
        int row = 0;
        foreach (Character hero in NetworkingManager.Instance.PartyCharacters)
        {
            if (hero == sender) continue;
            items[row].Character = hero;
            items[row++].gameObject.SetActive(true);
        }
        for (; row < items.Length; row++) items[row].gameObject.SetActive(false);
    }
}

public class ItemRightClickOption : MonoBehaviour
{
    public string Label;
}

public class ItemRightClick : MonoBehaviour
{
    public ItemRightClickOption[] Options;

    public static ItemRightClick Create()
    {
        var menu = GameUi.Add<ItemRightClick>("ItemRightClick", GameUi.Canvas("ItemCanvas"), 0f, 0f, 160f, 360f);
        ((RectTransform)menu.transform).pivot = new Vector2(0f, 1f);
        menu.Options = new ItemRightClickOption[12];
        for (int i = 0; i < 12; i++) menu.Options[i] = GameUi.Add<ItemRightClickOption>("Option", menu.transform, 80f, -15f - i * 30f, 150f, 28f);
        menu.gameObject.SetActive(false);
        return menu;
    }

    public void ShowRightClickTooltip(Character character, ItemSlot slot)
    {
        string[] entries = { "EQUIP", "SEND TO", "LOOT", "USE ITEM", "STACK", "DESTROY" };
        List<Character> party = NetworkingManager.Instance.PartyCharacters;
        for (int i = 0; i < Options.Length; i++)
        {
            Options[i].Label = i < 6 ? entries[i] : i - 6 < party.Count ? party[i - 6].Name : null;
            Options[i].gameObject.SetActive(Options[i].Label != null);
        }
        gameObject.SetActive(true);
    }
}

public class CharXpMeter : MonoBehaviour
{
    public Character Character;
}

public class AdventureRewards : MonoBehaviour
{
    public static AdventureRewards Create()
    {
        var rewards = GameUi.Add<AdventureRewards>("AdventureRewards", GameUi.Canvas("RewardsCanvas"), 0f, 0f, 1000f, 600f);
        XpBars(rewards.transform);
        return rewards;
    }

    internal static CharXpMeter[] XpBars(Transform parent)
    {
        var bars = GameUi.Rect("XpBars", parent, 0f, 0f, 900f, 300f);
        bars.gameObject.AddComponent<LayoutGroup>();
        var meters = new CharXpMeter[6];
        for (int i = 0; i < 6; i++)
        {
            meters[i] = GameUi.Add<CharXpMeter>("CharXpMeter", bars, 0f, 125f - i * 50f, 900f, 46f);
            meters[i].gameObject.SetActive(false);
        }
        return meters;
    }

    public void ExecuteOpenAdventureRewards()
    {
        CharXpMeter[] meters = GetComponentsInChildren<CharXpMeter>(true);
        List<Character> heroes = GameLogic.instance.ControlledCharacters;
        for (int i = 0; i < meters.Length; i++)
        {
            meters[i].Character = i < heroes.Count ? heroes[i] : null;
            meters[i].gameObject.SetActive(i < heroes.Count);
        }
    }
}

public class PostBattleManager : MonoBehaviour
{
    private CharXpMeter[] xpMeters;

    public static PostBattleManager Create()
    {
        var screen = GameUi.Add<PostBattleManager>("PostBattle", GameUi.Canvas("PostBattleCanvas"), 0f, 0f, 1000f, 600f);
        screen.xpMeters = AdventureRewards.XpBars(screen.transform);
        return screen;
    }

    public void OpenPostBattleMenu()
    {
        List<Character> heroes = GameLogic.instance.ControlledCharacters;
        for (int i = 0; i < heroes.Count; i++)
        {
            xpMeters[i].Character = heroes[i];
            xpMeters[i].gameObject.SetActive(true);
        }
    }
}
