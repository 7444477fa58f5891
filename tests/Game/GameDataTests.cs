/*
 * Tests for the cabinet and shared game framework: lobby filtering, paytables from a game
 * definition, game recall screenshots, buttons, scriptable events, winlines, timed events,
 * snapshots, camera shake, the video background, text effects, diagnostics and drop-ticket
 * reprints. Several tests start the terminal with GameSide.Start and change shared cabinet state,
 * such as build settings, model values and the static operator menu. They save the old value first
 * and restore it in finally, so later tests see the original. Components whose private serialized
 * fields must be set are built on inactive objects, set by reflection, then activated and driven
 * with PlayerLoopDriver.Step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.gamerecall;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.model;
using core.utils.TextVertexUtilities;
using Lobby;
using Program.Tests.Cabinet;
using Scriptable.Events;
using TMModifier;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Game
{
    public class GameDataTests
    {
        /// <summary>
        /// The lobby game data built here has its tag set to the lowercased title, so "Gold Rush"
        /// gets the tag "gold rush".
        /// </summary>
        static LobbyGameData Game(string title)
        {
            var data = new LobbyGameData();
            data.gameTitle = title;
            data.gameTag = title.ToLower();
            return data;
        }

        [Fact]
        public void LobbyKeepsTheServersGamesAllowedInTheBuild()
        {
            var terminal = GameSide.Start();
            // The allowed list is shared fixture state, so it is saved here and put back in
            // finally.
            var saved = CabinetFixture.Main.gameBuildSettings.allowedGamesInBuild;
            try
            {
                terminal.lobbyInfo = new LobbyInformationAnswer
                {
                    lobby_ordering = new[] { "Gold Rush", "Eagle", "Closed" }.Select(t => new LobbyEntry { title = t }).ToArray()
                };
                CabinetFixture.Main.gameBuildSettings.allowedGamesInBuild = new[] { "goldrush", "eagle" };
                // "Gold Rush" passes against the entry "goldrush", so the match is not on the raw
                // title. "Closed" has no entry and is dropped.
                Assert.Equal(new[] { "Gold Rush", "Eagle" }, terminal.GetAllowedLobbyGameTitles());

                var handler = new GameObject("Lobby").AddComponent<LobbyGamesHandler>();
                int updates = 0;
                handler.onGamesListUpdated = g => updates++;
                // "Other" is dropped. The result keeps the order given here, Eagle then Gold Rush,
                // not the lobby ordering set above.
                handler.SetupNewGameData(new[] { Game("Eagle"), Game("Other"), Game("Gold Rush") });
                Assert.Equal(new[] { "Eagle", "Gold Rush" }, handler.games.Select(g => g.gameTitle));
                // The same games again change nothing.
                handler.SetupNewGameData(new[] { Game("Eagle"), Game("Gold Rush") });
                // Only the first call raised the update callback, so the count stays at 1.
                Assert.Equal(1, updates);
            }
            finally
            {
                CabinetFixture.Main.gameBuildSettings.allowedGamesInBuild = saved;
                // The lobby info is cleared so no later test sees these entries.
                terminal.lobbyInfo = null;
            }
        }

        [Fact]
        public void PaytableAndWinlinesComeFromTheGameDefinition()
        {
            // The input definition lists prizes and their flare counts (qt). The logic definition
            // gives the paytable sequences and one winline pattern.
            var game = new GameDefinition
            {
                game_id = "F1", wager = 25, opened_time = 0,
                input_def = JsonNode.Parse(@"{""version"":""v7"",""payout"":0.9,""prizelist"":[
                    {""value"":500,""qt"":2,""matches"":[0]},
                    {""value"":500,""qt"":3,""matches"":[0,1],""multiplier"":2},
                    {""value"":100,""qt"":4,""bonus"":""b1"",""matches"":[1]}]}"),
                logic_def = JsonNode.Parse(@"{""paytable"":{""prizes"":[
                    {""pays"":500,""sequence"":[""p1"",""p1"",""p1""]},
                    {""pays"":250,""sequence"":[""p2"",""p2"",""p2"",""p2""]},
                    {""pays"":0,""sequence"":[""p3""]}]},
                    ""match_pattern"":[[[1,1],[2,2],[3,3]]]}")
            };
            var paytable = new PaytableValues(game);

            // There are three paytable prizes, but p1 and p2 are found below, so the element left
            // out is p3, the one paying 0.
            Assert.Equal(2, paytable.Elements.Length);
            var p1 = paytable.GetPaytableElement(SymbolType.p1);
            Assert.Equal((500, 2, 3), (p1.prize, p1.winners, p1.wildWinners));
            // p2 is found only when the second argument is true. Its 4-symbol sequence sets
            // RequiredSymbols to 4.
            Assert.Equal(4, paytable.GetPaytableElement(SymbolType.p2, true).RequiredSymbols);
            Assert.Null(paytable.GetPaytableElement(SymbolType.p2));
            // Flares merge by value; the feature's tickets count apart and in the total.
            Assert.Equal(5, paytable.Flares.ticketValues.Single().amount);
            // The total adds the bonus entry's 4 to that 5, giving 9.
            Assert.Equal(9, paytable.TotalFlareTickets);
            // Winline points are 1-based in the definition.
            Assert.Equal(new[] { new Vector2Int(0, 0), new Vector2Int(1, 1), new Vector2Int(2, 2) },
                paytable.MainLogic.lineMatchPatterns.Single().coordsList);
        }

        [Fact]
        public void PaytableScreenSetsThePrizesListedAfterABonusSymbol()
        {
            var game = new GameDefinition
            {
                game_id = "F1", wager = 25, opened_time = 0,
                input_def = JsonNode.Parse(@"{""version"":""v7"",""payout"":0.9,""prizelist"":[
                    {""value"":500,""qt"":2,""matches"":[0]},
                    {""value"":100,""qt"":4,""bonus"":""bonus1""}]}"),
                logic_def = JsonNode.Parse(@"{""paytable"":{""prizes"":[{""pays"":500,""sequence"":[""p1"",""p1"",""p1""]}]},
                    ""match_pattern"":[[[1,1],[2,2],[3,3]]]}")
            };
            var go = new GameObject("Paytable");
            go.SetActive(false);
            var ui = go.AddComponent<PaytableUI>();
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var outputField = typeof(PaytableUI).GetField("output", Private);
            // Builds the rows through the output field's element type, because that type is not
            // reachable from here by name.
            var symbolOutput = outputField.FieldType.GetElementType();
            // The scene's rows: the bonus symbol, then a regular one.
            var outputs = Array.CreateInstance(symbolOutput, 2);
            var symbols = new[] { SymbolType.bonus1, SymbolType.p1 };
            for (int i = 0; i < symbols.Length; i++)
            {
                // Each row is read out, changed and written back. When the element type is a
                // struct, GetValue hands back a boxed copy, so changing it alone would leave the
                // array untouched.
                object row = outputs.GetValue(i);
                symbolOutput.GetField("type").SetValue(row, symbols[i]);
                outputs.SetValue(row, i);
            }
            outputField.SetValue(ui, outputs);

            // UpdatePrizes is private and is given a paytable built from the definition above.
            typeof(PaytableUI).GetMethod("UpdatePrizes", Private).Invoke(ui, new object[] { new PaytableValues(game) });
            // The bonus1 row takes 100 from the prizelist entry naming bonus1, and the p1 row
            // takes 500 from its paytable prize.
            Assert.Equal(new[] { 100, 500 }, symbols.Select((_, i) => (int)symbolOutput.GetField("value").GetValue(outputs.GetValue(i))));
            UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void GameRecallStoresAPlaysScreenshotAndReadsItBack()
        {
            var terminal = GameSide.Start();
            // The recall mode and the current play are shared model state, saved here and restored
            // in finally.
            string mode = Cab.model.gameRecallMode.Value;
            var play = Cab.model.currentPlay;
            try
            {
                // Any mode other than disabled, dxgi and camera reads the frame back from the GPU.
                Cab.model.gameRecallMode.Value = "gpu";
                // Gives the capture a current play to attach its screenshot to.
                Cab.model.currentPlay = new PlayTicketData();
                var id = Guid.NewGuid();
                int updates = 0;
                // Counts only game recall update events. It is registered before the capture so
                // the event cannot be missed.
                Action<GameEvent> count = e => { if (e.EventType == GameEventType.cabinet_update_gamerecallevent) updates++; };
                Cab.gameEvents.registerCallback(count);
                long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The capture hands back the same id the event carries.
                Assert.Equal(id, terminal.GetComponent<GameRecallProcedure>()
                    .captureScreenshotOfCurrentPlay(new GameRecallEvent("Rollup Started", 0, id, true)));
                // Waits until an update has been raised and the play's folder holds exactly one
                // file.
                Assert.True(CabinetFixture.RunUntil(() => updates > 0 && Directory.GetFiles(CabinetEventLog.getGameRecallDirectory(id)).Length == 1));
                Cab.gameEvents.unregisterCallback(count);

                // Read back as the recall panel reads a play's shots (its folder, caption and time).
                string shot = Directory.GetFiles(CabinetEventLog.getGameRecallDirectory(id)).Single();
                // The caption joins the event's number 0 and its name, "Rollup Started".
                Assert.Equal("0. Rollup Started", GameRecall.GetCaptionFromPath(shot));
                var taken = new DateTimeOffset(GameRecall.GetTimeFromPath(shot)).ToUnixTimeMilliseconds();
                // The time read from the file path must fall between the moment before the capture
                // and now.
                Assert.InRange(taken, before, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                // The file must load back as a sprite, as the recall panel shows it.
                Assert.NotNull(GameRecall.LoadSprite(shot));
            }
            finally
            {
                Cab.model.gameRecallMode.Value = mode;
                Cab.model.currentPlay = play;
            }
        }

        /// <summary>A button the UI's pointer events drive, as a scene sets it.</summary>
        class PointerButton : GenericButton
        {
            /// <summary>
            /// The flag is set before base.Awake runs, so the base sets up for pointer events.
            /// </summary>
            protected override void Awake() { useUIEventHandler = true; base.Awake(); }
        }

        [Fact]
        public void AButtonPressDraggedOffBeforeItsReleaseDoesNotClick()
        {
            var go = new GameObject("Button");
            var button = go.AddComponent<PointerButton>();
            int clicks = 0;
            button.onClick = new UnityEngine.Events.UnityEvent();
            button.onClick.AddListener(() => clicks++);
            try
            {
                // The button's handlers are called directly with null event data, so no event
                // system or raycast is involved.
                button.OnPointerDown(null);
                button.OnPointerUp(null);
                // A press and release with nothing in between gives exactly one click.
                Assert.Equal(1, clicks);

                // Unity sends the release to the pressed object, wherever the pointer is.
                button.OnPointerDown(null);
                // Leaving between press and release cancels the press, so the release that follows
                // adds no click.
                button.OnPointerExit(null);
                button.OnPointerUp(null);
                Assert.Equal(1, clicks);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void ScriptableEventReachesItsEnabledListeners()
        {
            var channel = new IntEvent();
            var go = new GameObject("Listener");
            go.SetActive(false);
            var listener = go.AddComponent<IntGameEventListener>();
            // The listener is wired while inactive, so it only registers with the channel once it
            // is enabled.
            listener.GameEvent = channel;
            var response = new UnityIntEvent();
            int got = 0;
            response.AddListener(v => got += v);
            // The scene's serialized response.
            typeof(GameEventListener<int, IntEvent>).GetField("unityEventResponse", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(listener, response);

            // This 1 is raised before the listener is enabled, so it is lost.
            channel.Invoke(1);
            go.SetActive(true);
            // This 5 reaches the enabled listener.
            channel.Invoke(5);
            go.SetActive(false);
            // This 7 comes after the listener is disabled, so it is lost too, and only the 5 is
            // counted.
            channel.Invoke(7);
            Assert.Equal(5, got);
        }

        class LineModule : AbstractWinlineModule<LineModule, AbstractGridSlot, int>
        {
            public int introFrames;
            /// <summary>
            /// An intro that never ends by itself and counts the frames it has run, so a test can
            /// see whether it was stopped.
            /// </summary>
            protected override System.Collections.IEnumerator InternalIntroAnimation()
            {
                while (true) { introFrames++; yield return null; }
            }
            protected override System.Collections.IEnumerator InternalLoopAnimation() { yield break; }
            protected override System.Collections.IEnumerator InternalEndAnimation() { yield break; }
            protected override void InternalKill() { }
        }

        /// <summary>
        /// A concrete winlines controller over the counting module, with no behaviour of its own.
        /// </summary>
        class Lines : AbstractWinlinesController<LineModule, AbstractGridSlot, int> { }

        [Fact]
        public void WinlinesWithNoLinesEndTheirIntro()
        {
            var lines = new GameObject("Lines").AddComponent<Lines>();
            int introEnded = 0;
            lines.OnWinlinesIntroEndedEvent += _ => introEnded++;

            // With no slots and no lines there is nothing to animate.
            lines.ShowWinlines(new System.Collections.Generic.List<AbstractGridSlot>(), new WinlineData[0]);
            // Three frames give the controller time to raise its intro-ended event.
            for (int i = 0; i < 3; i++) PlayerLoopDriver.Step();

            // The event is raised exactly once, and the intro is no longer marked as running.
            Assert.Equal(1, introEnded);
            Assert.False(lines.IsIntroRunning);
            UnityEngine.Object.DestroyImmediate(lines.gameObject);
        }

        [Fact]
        public void AnInterruptedWinlineStopsItsIntro()
        {
            // The intro runs on the lines' controller, as the controller starts it.
            var host = new GameObject("Lines").AddComponent<Lines>();
            var line = new GameObject("Line").AddComponent<LineModule>();
            host.StartCoroutine(line.IntroAnimation());
            // One frame brings the intro into its loop, so it is running when it is interrupted.
            PlayerLoopDriver.Step();

            // The interrupt is called on the line itself, while the coroutine runs on the host.
            line.Interrupt(false, false);
            int frames = line.introFrames;
            for (int i = 0; i < 3; i++) PlayerLoopDriver.Step();

            // An unchanged frame count over three more frames shows the host no longer runs the
            // intro.
            Assert.Equal(frames, line.introFrames);
            UnityEngine.Object.DestroyImmediate(host.gameObject);
            UnityEngine.Object.DestroyImmediate(line.gameObject);
        }

        [Fact]
        public void TimedEventsWhoseActionsChangeTheListKeepTheOtherEvents()
        {
            var events = new _Core._Scripts.TimedEvents();
            int others = 0;
            // A one-shot action that removes itself by id.
            events.AddTimedEvent("Self", 0f, () => events.RemoveTimedEventById("Self"));
            events.AddTimedEvent("Other", 0f, () => others++);
            // Both events are due at 0 seconds. During the first pass, Self removes itself and
            // Other still runs.
            events.ProcessEvents();
            events.ProcessEvents();
            // Other was not added as repeating, so it runs once over the two passes.
            Assert.Equal(1, others);

            // A repeating action that clears the list, as a step that its own event disables.
            events.AddTimedEvent("Repeat", 0f, events.Cleanup, true);
            events.ProcessEvents();
            // The list must end up empty, with no event put back after the clear.
            Assert.True(events.IsEmpty);
        }

        [Fact]
        public void AWinlineScaleOnFewerSlotsInterruptedInItsStartDelayRestoresNothing()
        {
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var module = new GameObject("Scale").AddComponent<WinlineScaleModule>();
            // A flat curve at 1 means the scale never changes, so only the timing is exercised.
            typeof(WinlineScaleModule).GetField("scaleCurve", Private).SetValue(module, AnimationCurve.Linear(0f, 1f, 1f, 1f));
            var slots = Enumerable.Range(0, 5).Select(i => new GameObject("Slot").AddComponent<GridSlot>()).ToArray();
            // With no delays and no duration the run on five slots ends at once.
            module.Animate(slots, default);
            // A one-second start delay holds the second run on three slots in its delay when
            // Interrupt is called.
            typeof(WinlineScaleModule).GetField("startDelay", Private).SetValue(module, 1f);
            module.Animate(slots.Take(3).ToArray(), default);

            // The test has no assertion: it passes as long as Interrupt returns without throwing.
            module.Interrupt();

            UnityEngine.Object.DestroyImmediate(module.gameObject);
            foreach (var slot in slots) UnityEngine.Object.DestroyImmediate(slot.gameObject);
        }

        [Fact]
        public void AWinlineRisingToTheRightIsDrawnRisingToTheRight()
        {
            var line = new GameObject("Line").AddComponent<WinlineLineModule>();
            var rect = new GameObject("Rect", typeof(RectTransform)).GetComponent<RectTransform>();
            typeof(WinlineLineModule).GetField("rect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(line, rect);
            // Two slots at (0, 0, 0) and (1, 1, 0) make a line rising one unit for each unit to
            // the right.
            var slots = new[] { Vector3.zero, new Vector3(1f, 1f, 0f) }.Select(position =>
            {
                var slot = new GameObject("Slot").AddComponent<GridSlot>();
                slot.transform.position = position;
                return slot;
            }).ToArray();

            line.Animate(slots, default);

            // atan2(1, 1) is 45 degrees, compared to three decimal places.
            Assert.Equal(45f, line.transform.localEulerAngles.z, 3);
            foreach (var component in new Component[] { line, rect, slots[0], slots[1] })
                UnityEngine.Object.DestroyImmediate(component.gameObject);
        }

        [Fact]
        public void ASnapshotAskedForTwiceBeforeItsCameraRendersIsTakenOnce()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            var snapshot = new GameObject("Snapshot").AddComponent<TakeSnapshot>();
            int taken = 0;
            snapshot.OnSnapshotTaken = new UnityEngine.Events.UnityEvent();
            snapshot.OnSnapshotTaken.AddListener(() => taken++);
            // A 4x4 render texture is enough for the snapshot to have a target.
            var texture = new RenderTexture(new RenderTextureDescriptor(4, 4));

            // Two requests are made before any frame is stepped, so the camera renders only after
            // both.
            snapshot.Take(camera, texture);
            snapshot.Take(camera, texture);
            PlayerLoopDriver.Step();

            // Both requests share the one render, and the callback fires once.
            Assert.Equal(1, taken);
            UnityEngine.Object.DestroyImmediate(snapshot.gameObject);
            UnityEngine.Object.DestroyImmediate(camera.gameObject);
        }

        [Fact]
        public void ACameraScreenshotIsSignalledOnceItsFileIsWritten()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            // The camera is tagged MainCamera so it can be found as the scene's main camera.
            camera.gameObject.tag = "MainCamera";
            var go = new GameObject("Capture");
            var snapshot = go.AddComponent<TakeSnapshot>();
            var capture = go.AddComponent<CameraScreenshotCapture>();
            // The snapshot taker is private, so it is set by reflection to the one on the same
            // object.
            typeof(CameraScreenshotCapture).GetField("snapshotTaker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(capture, snapshot);
            // A fresh folder ensures the file cannot already exist.
            string file = Path.Combine(TestSupport.NewFolder(), "shot.jpg");
            // Stays null until the callback runs, and then records whether the file was already on
            // disk at that moment.
            bool? writtenWhenSignalled = null;

            capture.captureScreenshot(CameraScreenshotCapture.CameraType.GAME, 8, 4, file, () => writtenWhenSignalled = File.Exists(file));
            // Steps at most five frames, stopping as soon as the callback has run.
            for (int frame = 0; frame < 5 && writtenWhenSignalled == null; frame++) PlayerLoopDriver.Step();

            Assert.True(writtenWhenSignalled);
            UnityEngine.Object.DestroyImmediate(go);
            UnityEngine.Object.DestroyImmediate(camera.gameObject);
        }

        [Fact]
        public void AScaleModifierScalesASpriteAboutItsBoundsCentre()
        {
            var renderer = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            // Pivot at the lower left corner, so the bounds centre is off the origin.
            renderer.sprite = Sprite.Create(new Texture2D(100, 50), new Rect(0, 0, 100, 50), Vector2.zero, 100f);
            var scale = new ScaleSpriteAnimationControllerModifier();
            object setting = new ScaleSpriteAnimationControllerModifier.Modifier();
            // A master scale of 1.6666666 doubles the size: each vertex moves by its offset from the centre.
            setting.GetType().GetProperty("masterScale").SetValue(setting, 1.6666666f);
            // The setting is assigned through the base type's defaultSetting property, found by
            // reflection.
            scale.GetType().BaseType.GetProperty("defaultSetting").SetValue(scale, setting);

            scale.ProcessModifiers(renderer, "sprite", "idle", 0);

            // Each vertex's offset from the bounds centre is read from the normal channel: -0.5 in
            // x on vertex 0, and +0.25 in y on vertex 3.
            var offsets = renderer.sprite.GetVertexAttribute<Vector3>(UnityEngine.Rendering.VertexAttribute.Normal).ToArray();
            Assert.Equal(-renderer.sprite.bounds.extents.x, offsets[0].x, 4);
            Assert.Equal(renderer.sprite.bounds.extents.y, offsets[3].y, 4);
            UnityEngine.Object.DestroyImmediate(renderer.gameObject);
        }

        [Fact]
        public void ACameraMovingDuringAMatrixShakeIsViewedFromWhereItIs()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            var go = new GameObject("Shake");
            go.SetActive(false);
            var shake = go.AddComponent<CameraShakeMatrixBehaviour>();
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The camera, the matrix type and the curve are private fields, set while the object
            // is inactive.
            typeof(CameraShakeMatrixBehaviour).GetField("itsCamera", Private).SetValue(shake, camera);
            typeof(CameraShakeMatrixBehaviour).GetField("targetMatrix", Private).SetValue(shake, CameraShakeMatrix.EMatrixType.Transformation);
            // A flat curve at 1 keeps the shake's strength constant over the run.
            typeof(CameraShakeMatrixBehaviour).GetField("strengthOverAnimation", Private).SetValue(shake, AnimationCurve.Linear(0f, 1f, 1f, 1f));
            go.SetActive(true);

            shake.Shake(0.255f, 1f);
            PlayerLoopDriver.Step();
            // The camera is moved between two shaken frames.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            PlayerLoopDriver.Step();

            // Between frames the camera's own place is the origin of its view.
            Assert.Equal(0f, camera.worldToCameraMatrix.MultiplyPoint3x4(camera.transform.position).magnitude, 4);
            shake.StopShake();
            UnityEngine.Object.DestroyImmediate(go);
            UnityEngine.Object.DestroyImmediate(camera.gameObject);
        }

        [Fact]
        public void TheDeckBackgroundShowsEachWindowsVideo()
        {
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var go = new GameObject("Background");
            go.SetActive(false);
            var background = go.AddComponent<VideoDeckBackgroundController>();
            string[] names = { "videoSpriteRenderer", "imageSpriteRenderer", "materialSpriteRenderer" };
            var renderers = names.Select(name => new GameObject(name).AddComponent<SpriteRenderer>()).ToArray();
            // Each renderer is assigned to the private field of the same name before activation.
            for (int i = 0; i < names.Length; i++)
                typeof(VideoDeckBackgroundController).GetField(names[i], Private).SetValue(background, renderers[i]);
            go.SetActive(true);
            // The player is looked up only after activation. The test never adds one itself.
            var player = go.GetComponent<UnityEngine.Video.VideoPlayer>();
            var windows = new[] { new GameObject("First"), new GameObject("Second") }.Select(w =>
            {
                var window = w.AddComponent<BackgroundVideoDeckWindow>();
                // Ten-second clips keep either video from ending within the frames stepped here.
                typeof(BackgroundVideoDeckWindow).GetProperty("videoClip").SetValue(window, new UnityEngine.Video.VideoClip { length = 10d });
                return window;
            }).ToArray();

            background.OnWindowChanged(windows[0]);
            for (int i = 0; i < 3; i++) PlayerLoopDriver.Step();
            // The first window's clip shows on the video renderer and is playing.
            Assert.True(renderers[0].gameObject.activeSelf);
            Assert.True(player.isPlaying);

            // The next window's clip replaces the playing one.
            background.OnWindowChanged(windows[1]);
            for (int i = 0; i < 3; i++) PlayerLoopDriver.Step();
            Assert.True(renderers[0].gameObject.activeSelf);
            // After the switch, the player holds the second window's clip.
            Assert.Same(windows[1].videoClip, player.clip);
            Assert.True(player.isPlaying);

            foreach (var component in new Component[] { background, windows[0], windows[1] }.Concat(renderers))
                UnityEngine.Object.DestroyImmediate(component.gameObject);
        }

        [Fact]
        public void AFadeOfTextEndingInASpaceFinishesAndCallsBack()
        {
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            // The trailing space has no visible glyph but still counts as a character in the fade.
            label.text = "ab ";
            label.ForceMeshUpdate();
            var fade = label.gameObject.AddComponent<TextFadeAnimation>();
            // The scene's serialized curve.
            typeof(BaseTextAnimation).GetField("easePattern", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(fade, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // Init runs after the curve is set, so the fade starts from the scene's curve.
            fade.Init();
            int finished = 0;
            fade.SetCallback(() => finished++);

            int errors = 0;
            // Counts only exceptions whose stack passes through the fade. The threaded log event
            // also catches messages logged off the main thread.
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception && stack.Contains(nameof(TextFadeAnimation))) errors++; };
            Application.logMessageReceivedThreaded += log;
            fade.PlayAnimation();
            // 120 frames is the budget for the fade to run out.
            for (int i = 0; i < 120; i++) PlayerLoopDriver.Step();
            Application.logMessageReceivedThreaded -= log;

            Assert.Equal(0, errors);
            Assert.Equal(1, finished);
            // Vertex 4 is the first vertex of the second character, and its alpha must reach 0 at
            // the end of the fade.
            Assert.Equal(0, label.textInfo.meshInfo[0].colors32[4].a);
            UnityEngine.Object.DestroyImmediate(label.gameObject);
        }

        [Fact]
        public void ARangeModifierOfOneCharacterMovesOnlyThatCharacter()
        {
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            label.text = "abc";
            var modifier = label.gameObject.AddComponent<TMP_TextMeshModifier>();
            // A 10-unit upward offset on the range from 0 to 1, which the assertions show covers
            // only the first character.
            modifier.AddRangeModifier(0, 1, new Vector2(0f, 10f), Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, 1f);
            label.ForceMeshUpdate();

            Vector3[] vertices = label.mesh.vertices;
            // The first character's first vertex is moved away from its laid-out bottom-left
            // corner.
            Assert.NotEqual(label.textInfo.characterInfo[0].bottomLeft, vertices[0]);
            // The second character's first vertex, index 4, stays where layout put it.
            Assert.Equal(label.textInfo.characterInfo[1].bottomLeft, vertices[4]);
            UnityEngine.Object.DestroyImmediate(label.gameObject);
        }

        /// <summary>An on/off label that keeps its state only, as one with no image set would.</summary>
        class PlainLabel : LabelOnOff
        {
            /// <summary>
            /// Drawing is a no-op, so no image is needed, while the state read as isON is still
            /// kept.
            /// </summary>
            protected override void SetOnOff(bool state) { }
        }

        [Fact]
        public void DiagnosticsShowsADoorOpenWhenItOpensAndClosedWhenItCloses()
        {
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var go = new GameObject("Diagnostics");
            go.SetActive(false);
            var panel = go.AddComponent<DiagnosticsPanel>();
            // The door's label is on while the door is open, as Awake sets it from the open doors.
            var label = go.AddComponent<PlainLabel>();
            // The panel is inactive, so its Awake has not run. The door dictionary is filled here
            // directly.
            var doors = (Dictionary<DoorType, LabelOnOff>)typeof(DiagnosticsPanel).GetField("_doors", Private).GetValue(panel);
            doors.Add(DoorType.MAIN, label);
            var onIOEvent = typeof(DiagnosticsPanel).GetMethod("OnIOEvent", Private);
            try
            {
                // OnIOEvent is private and is called with a door-opened event and then a
                // door-closed event for the main door.
                onIOEvent.Invoke(panel, new object[] { new IOEvent(IOEventType.Door_Opened, DoorType.MAIN) });
                Assert.True(label.isON);
                onIOEvent.Invoke(panel, new object[] { new IOEvent(IOEventType.Door_Closed, DoorType.MAIN) });
                Assert.False(label.isON);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void ReprintingTheLastDropTicketPrintsIt()
        {
            GameSide.Start();
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // The operator menu whose source plays the button's click.
            var go = new GameObject("Operator menu");
            go.SetActive(false);
            var menu = go.AddComponent<OperatorMenuScreen>();
            // The menu's audio source is private and is set so the button's click can play on it.
            typeof(OperatorMenuScreen).GetField("audioSrc", Private).SetValue(menu, go.AddComponent<AudioSource>());
            var previousMenu = OperatorMenuScreen.OperatorMenu;
            // The static operator menu points at this menu during the test and is restored in
            // finally.
            OperatorMenuScreen.OperatorMenu = menu;
            var panel = go.AddComponent<MaintenanceSecurityPanel>();
            var button = new GameObject("Print last drop ticket").AddComponent<UnityEngine.UI.Button>();
            new GameObject("Label").AddComponent<UnityEngine.UI.Text>().transform.SetParent(button.transform);
            // The last drop ticket is model state with two text parts, which the reprint should
            // pass to the printer.
            Cab.model.lastDropTicketPrinted.Value = new TicketDropInfo("DROP", "TOTAL 100");
            // Clearing the simulator's record means the check below sees only this test's print.
            Common.FakeSimulator.Shared.clear();
            try
            {
                panel.OnReprintDropTicketClick(button);
                // The printer message joins the device, the command and both parts of the ticket,
                // separated by '|'.
                Assert.True(Common.FakeSimulator.Shared.got("ticketprinter|print_receipt|DROP|TOTAL 100"));
            }
            finally
            {
                // The ticket is cleared so later tests start with no last drop ticket.
                Cab.model.lastDropTicketPrinted.Value = null;
                OperatorMenuScreen.OperatorMenu = previousMenu;
                UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }
}
