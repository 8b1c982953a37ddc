// The host's part: lays BepInEx/config, loads the plug-ins as the chainloader would, then plays one plain
// session through the stand-in game and prints what the plug-in changed.
// Usage: dotnet run --project example [-- --without-unboundlib]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RoundsPatchFpsFix;
using Sonigon;
using Sonigon.Internal;
using TMPro;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

// Runs one scripted game session and prints engine and game state after each step, so the effect
// of the loaded plug-ins can be read off. It first creates the config folder, records each plug-in
// in Chainloader.PluginInfos by its GUID, and only then sends Start to the shared manager object.
// Each later step builds the game's objects with AddComponent, whose Awake runs at once, or calls
// their methods directly, and then calls a Print helper. Passing --without-unboundlib leaves
// Unbound out, which also skips the MODS menu page and every TriggerHook call.
bool withUnboundLib = !args.Contains("--without-unboundlib");
Directory.CreateDirectory(Paths.ConfigPath);
Console.WriteLine($"== Loading plug-ins (config in {Paths.ConfigPath}){(withUnboundLib ? "" : ", UnboundLib left out")}");
// Installed mods are loaded beside the plug-ins.
Assembly.Load("OtherMods");
Assembly.Load("RoundsWithBots");
GameObject manager = new GameObject("BepInEx_Manager");
// Both plug-ins are registered before Start is sent, so any Start that reads
// Chainloader.PluginInfos already sees every entry.
if (withUnboundLib) Register(manager.AddComponent<Unbound>());
Register(manager.AddComponent<RoundsPatchFpsFixPlugin>());
// SendMessage calls Start on each component of the manager in the order they were added, so
// Unbound's Start runs before the plug-in's.
manager.SendMessage("Start");
PrintEngine();

Console.WriteLine("== Main menu loads");
// Adding the component runs its Awake at once, which sets MainMenuHandler.instance; the prints
// that follow show the state right after that Awake.
new GameObject("MainMenu").AddComponent<MainMenuHandler>();
PrintEngine();
PrintTuning();

Console.WriteLine("== The game applies its options (vSync on, 144 FPS cap)");
// With the field defaults, ApplyOptions writes vSyncCount 1 and targetFrameRate 144, so the next
// line shows whether those values are still in place afterwards.
new GameObject("Options").AddComponent<Optionshandler>().ApplyOptions();
PrintEngine();

if (withUnboundLib)
{
    Console.WriteLine("== MODS menu, page FpsFix");
    // OpenMenu runs the GUI action registered under this name on a fresh page object; if nothing
    // was registered under "FpsFix", the dictionary lookup throws.
    GameObject page = Unbound.OpenMenu("FpsFix");
    for (int i = 0; i < page.transform.childCount; i++)
    {
        GameObject item = page.transform.GetChild(i).gameObject;
        Toggle toggle = item.GetComponent<Toggle>();
        // Toggle items also carry a TextMeshProUGUI, so the Toggle check comes first and only
        // plain text items reach the text branch.
        Console.WriteLine(toggle == null ? $"  text   \"{item.GetComponent<TextMeshProUGUI>().text}\"" : $"  toggle [{(toggle.isOn ? "x" : " ")}] {item.name}");
    }
}

Console.WriteLine("== Arms race starts");
// StartGame writes GameManager.instance.isPlaying, and instance is set in GameManager's Awake, so
// this object must be added first.
new GameObject("GameManager").AddComponent<GameManager>();
new GameObject("GM_ArmsRace").AddComponent<GM_ArmsRace>().StartGame();
PrintTuning();

Console.WriteLine($"== Battle starts{(withUnboundLib ? "" : " (no UnboundLib, so no battle hooks fire)")}");
if (withUnboundLib) GameModeManager.TriggerHook("BattleStart");
PrintBattle();

Console.WriteLine("== One sound event played five times at once, a bullet trail starts");
SoundManagerData sound = new SoundManagerData();
SoundEvent shot = new SoundEvent();
// Each call that reaches PlaySoundEvent adds one entry to played, so 5 of 5 means no call was held
// back.
for (int i = 0; i < 5; i++) sound.PlaySoundEvent(shot);
Console.WriteLine($"  plays that went through: {sound.played.Count} of 5");
GameObject bullet = new GameObject("Bullet");
GameObject trailObject = new GameObject("Trail");
// The trail must already be a child when RayCastTrail's Start runs, because Start finds it with
// GetComponentInChildren; Start runs only through the SendMessage below.
trailObject.transform.parent = bullet.transform;
TrailRenderer trail = trailObject.AddComponent<TrailRenderer>();
trail.time = 1f;
trail.minVertexDistance = 0.02f;
bullet.AddComponent<RayCastTrail>();
bullet.SendMessage("Start");
Console.WriteLine($"  trail: time 1 -> {trail.time}, minVertexDistance 0.02 -> {trail.minVertexDistance}");

Console.WriteLine("== Debris on the map: an impact, box pieces, and an effect under a player");
new GameObject("Impact").AddComponent<RemoveAfterSeconds>();
new GameObject("Box pieces").AddComponent<DestructibleBoxDestruction>();
GameObject playerObject = new GameObject("Player");
// Player's Awake fetches CharacterData with GetComponent, so CharacterData has to be added before
// Player or Player.data stays null.
CharacterData playerData = playerObject.AddComponent<CharacterData>();
playerObject.AddComponent<Player>();
GameObject effect = new GameObject("Player effect");
// Parenting the effect under the player is the only difference from the first impact piece, so any
// difference in their outcome comes from that.
effect.transform.parent = playerObject.transform;
effect.AddComponent<RemoveAfterSeconds>();
PrintDebris();

Console.WriteLine("== Round ends");
if (withUnboundLib) GameModeManager.TriggerHook("RoundEnd");
PrintBattle();
PrintDebris();

Console.WriteLine("== Main menu loads again");
// A second Awake overwrites MainMenuHandler.instance; the first MainMenu object stays in the scene
// list.
new GameObject("MainMenu").AddComponent<MainMenuHandler>();
PrintBattle();
PrintEngine();

Console.WriteLine("== Another mod loads LocalZoom by name and calls GetData");
Assembly localZoom = Assembly.Load("LocalZoom");
// GetData is a static extension method, so Invoke gets a null target and the CharacterData as its
// only argument.
object extra = localZoom.GetType("LocalZoom.Extensions.CharacterDataExtension").GetMethod("GetData").Invoke(null, new object[] { playerData });
object images = extra.GetType().GetField("allWobbleImages").GetValue(extra);
// Assembly.Location is an empty string for an assembly loaded from bytes, and that case is printed
// as memory.
Console.WriteLine($"  {localZoom.GetName().Name} from {(localZoom.Location == "" ? "memory" : localZoom.Location)}: GetData -> {extra.GetType().Name}, allWobbleImages {images.GetType().Name} with {((System.Collections.ICollection)images).Count} items");

static void Register(BaseUnityPlugin plugin)
{
    // Assigning through the indexer means a second plug-in with the same GUID replaces the earlier
    // entry instead of throwing.
    Chainloader.PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
}

static void PrintEngine()
{
    Console.WriteLine($"  engine: runInBackground={Application.runInBackground}, vSyncCount={QualitySettings.vSyncCount}, targetFrameRate={Application.targetFrameRate}");
}

static void PrintTuning()
{
    Console.WriteLine($"  physics: autoSyncTransforms={Physics2D.autoSyncTransforms}, reuseCollisionCallbacks={Physics2D.reuseCollisionCallbacks}, velocityIterations={Physics2D.velocityIterations}, positionIterations={Physics2D.positionIterations}");
    Console.WriteLine($"  render: pixelLightCount={QualitySettings.pixelLightCount}, shadowCascades={QualitySettings.shadowCascades}, shadowDistance={QualitySettings.shadowDistance}, particleRaycastBudget={QualitySettings.particleRaycastBudget}");
}

static void PrintBattle()
{
    Console.WriteLine($"  Unity logging {(UnityEngine.Debug.unityLogger.logEnabled ? "on" : "off")}, GC mode {GarbageCollector.GCMode}");
}

static void PrintDebris()
{
    // FindObjectsOfType searches only objects still in the scene list, so every name printed is
    // debris that is still alive; RemoveAfterSeconds holders come first, then box pieces.
    string[] left = UnityEngine.Object.FindObjectsOfType<RemoveAfterSeconds>().Select(r => r.gameObject.name)
        .Concat(UnityEngine.Object.FindObjectsOfType<DestructibleBoxDestruction>().Select(b => b.gameObject.name)).ToArray();
    Console.WriteLine($"  debris left: {left.Length} ({string.Join(", ", left)})");
}
