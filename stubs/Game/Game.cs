// Stand-in for the game's own types (Assembly-CSharp): the fields the project reads and writes, and
// each method the project patches doing the game's plain work. NoInlining keeps every patch in effect.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class MainMenuHandler : MonoBehaviour
{
    public static MainMenuHandler instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }
}

public class LowFrameRate : MonoBehaviour
{
    /// <summary>
    /// Drops the frame rate once a room is joined.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnJoinedRoom()
    {
        Application.targetFrameRate = 30;
    }
}

public class Optionshandler : MonoBehaviour
{
    public bool vSync = true;
    public int fpsCap = 144;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyOptions()
    {
        QualitySettings.vSyncCount = vSync ? 1 : 0;
        Application.targetFrameRate = fpsCap;
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool isPlaying;

    private void Awake()
    {
        instance = this;
    }
}

public class GM_ArmsRace : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartGame()
    {
        GameManager.instance.isPlaying = true;
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerAssigner : MonoBehaviour
{
    public static PlayerAssigner instance;
    public List<CharacterData> players = new List<CharacterData>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Joins a keyboard player while Space is held, and a bot when B is pressed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (Input.GetKey(KeyCode.Space)) CreatePlayer(false);
        if (Input.GetKeyDown(KeyCode.B)) CreatePlayer(true);
    }

    private void CreatePlayer(bool bot)
    {
        GameObject go = new GameObject(bot ? "Bot" : "Player");
        CharacterData data = go.AddComponent<CharacterData>();
        data.input = go.AddComponent<GeneralInput>();
        data.playerActions = bot ? new PlayerActions() : PlayerActions.CreateWithKeyboardBindings();
        go.AddComponent<Player>();
        if (bot) go.AddComponent<PlayerAPI>();
        players.Add(data);
    }
}

public class Player : MonoBehaviour
{
    public CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }
}

public class CharacterData : MonoBehaviour
{
    public PlayerActions playerActions;
    public GeneralInput input;
    public PhotonView view;
    public WeaponHandler weaponHandler;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gun : MonoBehaviour
{
    public float currentCharge;
}

public class PlayerAI : MonoBehaviour
{
}

public class PlayerAIZorro : MonoBehaviour
{
}

public class PlayerAPI : MonoBehaviour
{
}

public class PlayerActions : PlayerActionSet
{
    public PlayerTwoAxisAction Aim = new PlayerTwoAxisAction();
    public readonly List<KeyCode> Bindings = new List<KeyCode>();

    public static PlayerActions CreateWithKeyboardBindings()
    {
        PlayerActions actions = new PlayerActions();
        actions.Bindings.AddRange(new[] { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Space });
        return actions;
    }
}

public class GeneralInput : MonoBehaviour
{
    public enum InputType
    {
        Either,
        Keyboard,
        Controller
    }

    public InputType inputType;
    public bool controlledElseWhere;
    public Camera aimCamera;

    /// <summary>
    /// A keyboard player aims through the main camera.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!controlledElseWhere && inputType == InputType.Keyboard) aimCamera = MainCam.instance.cam;
    }
}

public class CharacterSelectionInstance : MonoBehaviour
{
    public Player currentPlayer;
    public bool isReady;

    /// <summary>
    /// A player with a device readies with its device, a keyboard player with Space.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        InputDevice device = currentPlayer.data.playerActions.Device;
        isReady = device != null ? device.Action1.WasPressed : Input.GetKey(KeyCode.Space);
    }
}

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;
}

public class RemoveAfterSeconds : MonoBehaviour
{
}

public class DestructibleBoxDestruction : MonoBehaviour
{
}

public class RayCastTrail : MonoBehaviour
{
    public TrailRenderer trail;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        trail = GetComponentInChildren<TrailRenderer>();
    }
}

public class ListMenuPage : MonoBehaviour
{
    public bool isOpen;

    public void Open()
    {
        isOpen = true;
    }
}

public class GoBack : MonoBehaviour
{
    public UnityEvent goBackEvent = new UnityEvent();
    public ListMenuPage target;

    /// <summary>
    /// Any device's back button, or Escape, goes back.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        foreach (InputDevice device in InputManager.ActiveDevices)
        {
            if (device.Action2.WasPressed) Back();
        }
        if (Input.GetKeyDown(KeyCode.Escape)) Back();
    }

    private void Back()
    {
        goBackEvent.Invoke();
        target.Open();
    }
}

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        DestructiveRed,
        DefensiveBlue
    }

    public CardThemeColorType themeType;
    public Color targetColor;
}

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public CardThemeColor[] cardThemes;

    private void Awake()
    {
        instance = this;
    }
}
