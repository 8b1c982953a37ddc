/*
 * Checks the bot and input guards. It tests how a player is classed as AI or as a keyboard human.
 * It tests how character selection and GeneralInput move a keyboard human onto the keyboard with
 * no device. It tests how PlayerAssigner limits joins. NewPlayer builds a player set to Controller
 * whose actions carry the given device, so a change of type or device shows that a guard acted.
 * JoinGuardTests drive PlayerAssigner.LateUpdate one frame at a time with a key held, and they
 * depend on real time, because presses inside a cooldown are refused.
 */
using System.Threading;
using InControl;
using Photon.Pun;
using RoundsPatchFpsFix.Patches;
using RoundsWithBots.Extensions;
using UnityEngine;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class PlayerTests
    {
        public PlayerTests()
        {
            _ = Host.Plugin;
        }

        /// <summary>
        /// Every player starts as Controller with the given device (null by default). Switching to
        /// Keyboard or clearing the device is therefore visible.
        /// </summary>
        internal static CharacterData NewPlayer(InputDevice device = null)
        {
            GameObject go = new GameObject("Player");
            CharacterData data = go.AddComponent<CharacterData>();
            data.input = go.AddComponent<GeneralInput>();
            data.input.inputType = GeneralInput.InputType.Controller;
            data.playerActions = new PlayerActions { Device = device };
            go.AddComponent<Player>();
            return data;
        }

        [Fact]
        public void IsAI_DecidesByBrainApiOrBotData()
        {
            // A null player is never AI, and neither is a plain player with no brain, API or bot
            // flag.
            Assert.False(BotSafetyFixPatch.IsAI(null));
            Assert.False(BotSafetyFixPatch.IsAI(NewPlayer()));

            CharacterData brain = NewPlayer();
            new GameObject("Brain").transform.parent = brain.transform;
            // A PlayerAI on a child object is enough to class the player as AI.
            brain.transform.GetChild(0).gameObject.AddComponent<PlayerAI>();
            Assert.True(BotSafetyFixPatch.IsAI(brain));

            CharacterData api = NewPlayer();
            api.gameObject.AddComponent<PlayerAPI>();
            Assert.True(BotSafetyFixPatch.IsAI(api));
            api.GetComponent<PlayerAPI>().enabled = false;
            // A disabled PlayerAPI no longer counts.
            Assert.False(BotSafetyFixPatch.IsAI(api));

            CharacterData bot = NewPlayer();
            // The bot flag in the player's extension data also counts as AI.
            bot.GetAdditionalData().IsBot = true;
            Assert.True(BotSafetyFixPatch.IsAI(bot));
        }

        [Fact]
        public void IsKeyboardHuman_UnlessAiOrRealDevice()
        {
            // A newly built InputDevice counts as a real device, unlike InputDevice.Null or no
            // device.
            InputDevice pad = new InputDevice();

            // No device or InputDevice.Null makes a keyboard human. A real pad, an AI or a null
            // player does not.
            Assert.True(BotSafetyFixPatch.IsKeyboardHuman(NewPlayer()));
            Assert.True(BotSafetyFixPatch.IsKeyboardHuman(NewPlayer(InputDevice.Null)));
            Assert.False(BotSafetyFixPatch.IsKeyboardHuman(NewPlayer(pad)));
            CharacterData ai = NewPlayer();
            ai.gameObject.AddComponent<PlayerAPI>();
            Assert.False(BotSafetyFixPatch.IsKeyboardHuman(ai));
            Assert.False(BotSafetyFixPatch.IsKeyboardHuman(null));
        }

        [Fact]
        public void CharacterSelection_KeyboardHumanGetsKeyboardAndNoDevice()
        {
            CharacterSelectionInstance keyboard = new GameObject("Selection").AddComponent<CharacterSelectionInstance>();
            keyboard.currentPlayer = NewPlayer(InputDevice.Null).GetComponent<Player>();
            CharacterSelectionInstance pad = new GameObject("Selection").AddComponent<CharacterSelectionInstance>();
            pad.currentPlayer = NewPlayer(new InputDevice()).GetComponent<Player>();

            // Both screens update in the same frame with Space held. Only the keyboard player is
            // expected to lose its device, switch to Keyboard and become ready, while the pad
            // player keeps both.
            Host.Hold(KeyCode.Space, () =>
            {
                keyboard.Update();
                pad.Update();
            });

            Assert.Null(keyboard.currentPlayer.data.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Keyboard, keyboard.currentPlayer.data.input.inputType);
            Assert.True(keyboard.isReady);
            Assert.NotNull(pad.currentPlayer.data.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Controller, pad.currentPlayer.data.input.inputType);
            Object.Destroy(keyboard.gameObject);
            Object.Destroy(pad.gameObject);
        }

        [Fact]
        public void GeneralInput_LocalKeyboardHumanGetsKeyboard_MainCamRepaired()
        {
            // MainCam.instance is cleared, so Update has to rebuild it from the camera created
            // next and also use that camera for aiming.
            MainCam.instance = null;
            Camera camera = new GameObject("Camera").AddComponent<Camera>();
            CharacterData data = NewPlayer(InputDevice.Null);
            // Set beforehand so the test can show it being cleared for a local keyboard human.
            data.input.controlledElseWhere = true;

            data.input.Update();

            Assert.Null(data.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Keyboard, data.input.inputType);
            Assert.False(data.input.controlledElseWhere);
            Assert.Same(camera, MainCam.instance.cam);
            Assert.Same(camera, data.input.aimCamera);
        }

        [Fact]
        public void GeneralInput_LeavesAiRemoteAndGamepadPlayersAlone()
        {
            InputDevice pad = new InputDevice();
            CharacterData local = NewPlayer(pad);
            CharacterData ai = NewPlayer(pad);
            ai.gameObject.AddComponent<PlayerAPI>();
            CharacterData remote = NewPlayer(pad);
            remote.view = remote.gameObject.AddComponent<PhotonView>();
            // A PhotonView not owned locally while the client is in a room makes this player
            // remote. InRoom is reset in finally because it is shared static state.
            remote.view.IsMine = false;
            PhotonNetwork.InRoom = true;
            try
            {
                ai.input.Update();
                remote.input.Update();
                // The local player has a real pad, so it is not a keyboard human either. All three
                // keep Controller and the pad.
                local.input.Update();
            }
            finally
            {
                PhotonNetwork.InRoom = false;
            }

            Assert.Equal(GeneralInput.InputType.Controller, ai.input.inputType);
            Assert.Same(pad, ai.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Controller, remote.input.inputType);
            Assert.Same(pad, remote.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Controller, local.input.inputType);
            Assert.Same(pad, local.playerActions.Device);
        }
    }

    /// <summary>
    /// Drives join handling through PlayerAssigner.LateUpdate, holding one key per frame.
    /// </summary>
    public class JoinGuardTests
    {
        private readonly PlayerAssigner assigner;

        public JoinGuardTests()
        {
            _ = Host.Plugin;
            // Selection screens left by earlier tests are destroyed, the game is marked not
            // playing and there is no PlayerManager, so no join is blocked by leftovers.
            foreach (CharacterSelectionInstance screen in Object.FindObjectsOfType<CharacterSelectionInstance>()) Object.Destroy(screen.gameObject);
            (GameManager.instance ?? new GameObject("GameManager").AddComponent<GameManager>()).isPlaying = false;
            PlayerManager.instance = null;
            assigner = new GameObject("PlayerAssigner").AddComponent<PlayerAssigner>();
            // Lets the cooldowns of earlier presses run out.
            Thread.Sleep(850);
        }

        private void Frame(KeyCode key)
        {
            // One frame: the key counts as held only while LateUpdate runs.
            Host.Hold(key, assigner.LateUpdate);
        }

        [Fact]
        public void Lobby_OneKeyboardJoin_BotOnB_EveryPlayerSanitised()
        {
            // A gamepad player with its stick at rest is already in.
            InputDevice device = new InputDevice();
            CharacterData pad = PlayerTests.NewPlayer(device);
            // Added straight to the list, as if this pad player had already joined.
            assigner.players.Add(pad);

            Frame(KeyCode.Space);
            // The second Space frame falls inside the cooldown, so only one keyboard player joins:
            // 1 + 1 = 2.
            Frame(KeyCode.Space);
            Assert.Equal(2, assigner.players.Count);
            // B adds a bot, making three players.
            Frame(KeyCode.B);
            Assert.Equal(3, assigner.players.Count);

            // A frame with no key held still sanitises every player. The keyboard player ends with
            // no device and Keyboard, the bot gets InputDevice.Null, and the pad player is
            // untouched.
            assigner.LateUpdate();

            CharacterData keyboard = assigner.players[1];
            Assert.Null(keyboard.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Keyboard, keyboard.input.inputType);
            Assert.Same(InputDevice.Null, assigner.players[2].playerActions.Device);
            Assert.Same(device, pad.playerActions.Device);
            Assert.Equal(GeneralInput.InputType.Controller, pad.input.inputType);
        }

        [Fact]
        public void Cooldowns_PressInsideRefused_PressAfterLetThrough()
        {
            Frame(KeyCode.B);
            Frame(KeyCode.B);
            Assert.Single(assigner.players);
            // After 450 ms a third B press is accepted, so the B cooldown has run out within that
            // time.
            Thread.Sleep(450);
            Frame(KeyCode.B);
            Assert.Equal(2, assigner.players.Count);

            assigner.players.Clear();
            Frame(KeyCode.Space);
            // The list is cleared before each Space frame, so the refusal comes from the cooldown
            // and not from an existing keyboard player. It is accepted again after 850 ms.
            assigner.players.Clear();
            Frame(KeyCode.Space);
            Assert.Empty(assigner.players);
            Thread.Sleep(850);
            Frame(KeyCode.Space);
            Assert.Single(assigner.players);
        }

        [Fact]
        public void InBattle_NoJoinOnceAPlayerExists()
        {
            GameManager.instance.isPlaying = true;
            PlayerManager manager = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            manager.players.Add(PlayerTests.NewPlayer().GetComponent<Player>());

            // While the game is playing, one player in PlayerManager blocks any join. With that
            // list emptied, Space joins again.
            Frame(KeyCode.Space);
            Assert.Empty(assigner.players);

            manager.players.Clear();
            Frame(KeyCode.Space);
            Assert.Single(assigner.players);
        }
    }
}
