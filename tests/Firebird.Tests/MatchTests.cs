/*
 * Drives whole matches through the game's static screen manager and level manager, frame by frame,
 * to check rounds, respawns, shields, spell and augment cooldowns, the AI ray cast, the heads-up
 * display and the pause menu. Start builds a Game1, fills CharacterSelect.players and pushes an
 * IngameScreen, then gives every fighter a Hands control that the tests set by hand. Step and Run
 * advance a test clock and run the level's input, update and physics in the in-game screen's
 * order. Strike hands a spell to the shield or body handler. Every test that calls Start disposes
 * the game in a finally block through Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Firebird;
using Firebird.GameScreens;
using Firebird.GameScreens.SelectionParts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Talmevik;
using Xunit;

public class MatchTests
{
    // What a player holds this frame, handed to the fighter in place of its pad.
    private class Hands : ControlMethod
    {
        /// <summary>
        /// Tests set these fields between frames. Each call to TakeControllerInput copies them into
        /// the control's flags, so a value stays held until the test changes it.
        /// </summary>
        public bool attack, block, augment;
        public Vector2 aim;

        /// <summary>
        /// The passed InputState is ignored, so keys set on the shared input never reach a fighter
        /// that has Hands.
        /// </summary>
        public override void TakeControllerInput(InputState input)
        {
            DoAttack = attack;
            DoBlock = block;
            DoAugment = augment;
            // The augment test sets aim to steer Nox's spell.
            attackVector = aim;
        }
    }

    /// <summary>
    /// State shared by the helpers within one test: Start sets game and level, Step advances clock,
    /// and Step and Press both pass on the same input.
    /// </summary>
    private Game1 game;
    private LevelManager level;
    private TimeSpan clock;
    private readonly InputState input = new InputState();

    // Fills the character select slots as the players did and opens the match on the first level.
    private void Start(GameType mode, int modifier, int hitsToKill, params string[] fighters)
    {
        game = new Game1();
        game.RunOneFrame();
        // CharacterSelect.players is static and outlives each test's game, so it is cleared here.
        // Adding the screen fills it again, since the loop below indexes its slots.
        CharacterSelect.players.Clear();
        Game1.screenManager.AddScreen(new CharacterSelect(), PlayerIndex.One);
        for (int i = 0; i < fighters.Length; i++)
        {
            // Only the first fighters.Length slots are activated and named.
            CharacterSelect.players[i].isActive = true;
            CharacterSelect.players[i].SelectedCharacterName = fighters[i];
        }
        // In these tests the modifier is the number of rounds in Deathmatch and of lives in
        // Survival, and hitsToKill is the fighters' health. Start(Deathmatch, 2, 2, ...) gives two
        // rounds with 2 health each.
        Game1.screenManager.AddScreen(new IngameScreen(LevelSelectRectangleGrid.FileNames[0], CharacterSelect.players,
            new MatchOptions(modifier, hitsToKill, false, mode)), PlayerIndex.One);
        // The static levelManager is read after the screen is added, so it holds the match just
        // built.
        level = IngameScreen.levelManager;
        // Until a test sets their fields, the Hands controls hold every flag false and aim at
        // zero.
        foreach (AbstractCharacter c in CharacterManager.characters)
            c.ControlMethod = new Hands();
    }

    private static AbstractCharacter Fighter(int i) { return CharacterManager.characters[i]; }
    /// <summary>
    /// The cast throws InvalidCastException for a fighter whose control a test has replaced.
    /// </summary>
    private static Hands HandsOf(int i) { return (Hands)Fighter(i).ControlMethod; }

    // One frame of the level as the in-game screen runs it: input, update, then the physics step and its responses.
    private void Step(double seconds = 1 / 60.0, bool physics = true)
    {
        TimeSpan dt = TimeSpan.FromSeconds(seconds);
        clock += dt;
        level.HandleInput(input);
        level.Update(new GameTime(clock, dt));
        if (physics)
        {
            // Physics is stepped with twice the frame time, so a 1/60 s frame advances it by 1/30
            // s.
            level.physicsManager.Update((float)seconds * 2);
            level.physicsManager.SerialResponses();
        }
    }

    private void Run(double seconds, bool physics = true)
    {
        // Run(1.2) takes about 72 frames. The loop sums t in floating point, so the count can be
        // one higher.
        for (double t = 0; t < seconds; t += 1 / 60.0)
            Step(1 / 60.0, physics);
    }

    // The countdown runs on a real clock.
    private void WaitCountdown()
    {
        // The test clock can't shorten the countdown, so the sleep has to outlast it. The single
        // Step afterwards moves the level into Playing.
        Assert.Equal(LevelManager.RoundState.Countdown, level.LevelRoundState);
        Thread.Sleep(4100);
        Step();
        Assert.Equal(LevelManager.RoundState.Playing, level.LevelRoundState);
    }

    private static AbstractProjectile Fire(AbstractCharacter shooter)
    {
        // The spell goes along +x, and the tests take lastProjectiles[0] as the one just fired.
        shooter.ShootProjectile(new Vector2(1, 0));
        return shooter.lastProjectiles[0];
    }

    // The spell strikes the target as the physics responses hand it over: on its shield or on its body.
    private AbstractProjectile Strike(AbstractCharacter target, AbstractProjectile p)
    {
        // The handler is chosen by whether the target's collider has a shield, so a blocker must
        // have been stepped at least once before it is struck.
        if (target.collider.shield != null)
            level.HandleShieldProjectileCollision(target, p);
        else
            level.HandleCharacterProjectileCollision(target, p);
        return p;
    }

    private void Shoot(AbstractCharacter shooter, AbstractCharacter target)
    {
        Strike(target, Fire(shooter));
    }

    // The match has left the screen stack and the loading screen brings up the game over screen.
    private void AssertGameOverShows()
    {
        Assert.DoesNotContain(Game1.screenManager.GetScreens(), s => s is IngameScreen);
        // Up to 400 frames run, stopping as soon as a GameOverScreen is on the stack.
        for (int i = 0; i < 400 && !Game1.screenManager.GetScreens().Any(s => s is GameOverScreen); i++)
            game.RunOneFrame();
        Assert.Contains(Game1.screenManager.GetScreens(), s => s is GameOverScreen);
    }

    // One press of a key, seen by the screen on top.
    private void Press(Keys key)
    {
        // The last state is empty and the current one holds the key, so every Press is a fresh
        // press, even of the same key twice.
        input.LastKeyboardStates[0] = new KeyboardState();
        input.CurrentKeyboardStates[0] = new KeyboardState(key);
        // Only the top screen gets the press, so after a press opens a screen, the next one goes
        // to that screen.
        Game1.screenManager.Peek().HandleInput(input);
    }

    private void Finish()
    {
        game.Dispose();
    }

    [Fact]
    public void Deathmatch_HitsKill_RoundGoesToSurvivor_AndTheLastRoundOpensGameOver()
    {
        Start(GameType.Deathmatch, 2, 2, "Nox", "Caleo");
        try
        {
            AbstractCharacter a = Fighter(0), b = Fighter(1);
            int roundEnds = 0;
            // Counts RoundIsOver events, so the check below can show the round ends only once.
            level.characterManager.RoundIsOver += survivor => roundEnds++;
            WaitCountdown();
            Shoot(a, b);
            // One hit takes one point: 2 health minus 1 leaves 1.
            Assert.Equal(1, b.playerHealth);
            Assert.False(b.isDead);
            Shoot(a, b);
            Assert.True(b.isDead);
            // The kill alone leaves the round open; the Step after it ends the round.
            Step();
            Assert.Equal(LevelManager.RoundState.Ended, level.LevelRoundState);
            Assert.Equal(1, a.stats.roundsWon());
            // The fighters updated again before the next round: the round ends once.
            level.characterManager.Update(new GameTime(clock, TimeSpan.FromSeconds(1 / 60.0)));
            Assert.Equal(1, roundEnds);
            // The camera zoom is still running; the Run(1.2) below waits it out.
            Assert.False(level.cameraManager.ZoomDone);

            // After the zoom the next round counts down with everyone back at full health.
            Run(1.2);
            Assert.Equal(LevelManager.RoundState.Countdown, level.LevelRoundState);
            Assert.False(b.isDead);
            Assert.Equal(2, b.playerHealth);
            WaitCountdown();
            Shoot(a, b);
            Shoot(a, b);
            Step();
            Assert.Equal(2, a.stats.roundsWon());
            Run(1.2);

            // Player 1 has won both of the two rounds.
            Assert.Equal("Player 1 Wins!", level.WinString());
            // getResults gives one string per slot: the two fighters' lines after player 1 took
            // both rounds, and null for the two empty slots.
            Assert.Equal(new[] { "1\n2\n2\n0", "2\n0\n0\n2", null, null }, level.characterManager.getResults());
            AssertGameOverShows();
        }
        finally { Finish(); }
    }

    [Fact]
    public void Deathmatch_TradedKillsInTheLastRound_EndInADraw()
    {
        Start(GameType.Deathmatch, 1, 1, "Nox", "Caleo");
        try
        {
            AbstractCharacter a = Fighter(0), b = Fighter(1);
            WaitCountdown();
            // Both spells are fired before either strikes, so with 1 health each fighter dies with
            // its own shot already out. Both are dead before the Step that ends the round.
            AbstractProjectile toB = Fire(a), toA = Fire(b);
            Strike(b, toB);
            Strike(a, toA);
            Step();
            Assert.Equal(LevelManager.RoundState.Ended, level.LevelRoundState);
            Run(1.2);

            Assert.Equal("It's a draw!", level.WinString());
            AssertGameOverShows();
            // A draw has no winner: both fighters stand among the losers.
            GameOverScreen over = Game1.screenManager.GetScreens().OfType<GameOverScreen>().Single();
            // loserTags is private, so it is read by reflection.
            Assert.Equal(new[] { "Nox", "Caleo" },
                (List<string>)typeof(GameOverScreen).GetField("loserTags", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(over));
        }
        finally { Finish(); }
    }

    [Fact]
    public void TimeAttack_TheDeadRespawnInvincible_AndTheClockEndsTheGame()
    {
        Start(GameType.TimeAttack, 1, 1, "Nox", "Caleo");
        try
        {
            AbstractCharacter a = Fighter(0), b = Fighter(1);
            WaitCountdown();
            Shoot(a, b);
            Assert.True(b.isDead);
            Assert.Equal(1, a.stats.kills);

            // After 1.6 s the dead fighter is back, and a shot at once doesn't kill it. After 1.1
            // s more, the next shot kills again.
            Run(1.6);
            Assert.False(b.isDead);
            Shoot(a, b);
            Assert.False(b.isDead);
            Run(1.1);
            Shoot(a, b);
            Assert.True(b.isDead);
            Assert.Equal(2, a.stats.kills);

            // Half-second steps without physics run the match clock out fast; 130 steps cap the
            // wait at 65 s of game time.
            for (int i = 0; i < 130 && level.LevelRoundState == LevelManager.RoundState.Playing; i++)
                Step(0.5, false);
            Assert.Equal(LevelManager.RoundState.Ended, level.LevelRoundState);
            Run(0.5, false);
            AssertGameOverShows();
        }
        finally { Finish(); }
    }

    [Fact]
    public void Camera_UpdatedBeforeItIsPlaced_StaysWhereItStarts()
    {
        // No game is started: the camera is built from the screen size alone.
        CameraManager camera = new CameraManager(1280, 720);
        Matrix view = camera.View;
        camera.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
        Assert.Equal(view, camera.View);
    }

    [Fact]
    public void Spawns_TakeTheHighestPriorityFirst_AndTheAISeesAClearShotThroughEmptySpace()
    {
        Start(GameType.Survival, 3, 3, "Nox", "Caleo");
        try
        {
            PlatformManager platforms = level.platformManager;
            // Each spawn point's X equals its priority, so the X of each GetRandomSpawn shows
            // which point came out: 3, then 2, then 1.
            platforms.spawnPoints.Clear();
            foreach (int priority in new[] { 1, 3, 2 })
                platforms.spawnPoints.Add(new SpawnPoint(priority, new Vector2(priority, 0)));
            // The sequence is reset after the list is replaced, so it is drawn from the new
            // points.
            platforms.ResetSpawnSequence();
            Assert.Equal(new[] { 3f, 2f, 1f }, new[] { platforms.GetRandomSpawn().X, platforms.GetRandomSpawn().X, platforms.GetRandomSpawn().X });

            // A ray from the computer's fighter, high above the level, to a point beside it.
            AIControl ai = new AIControl();
            ai.InitializeAIControl(Fighter(1), PlayerIndex.Two);
            Fighter(1).collider.Position = new Vector2(0, 300);
            // The private method is found by its name and its single Vector2 parameter.
            typeof(AIControl).GetMethod("getRayCastDistance", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Vector2) }, null)
                .Invoke(ai, new object[] { new Vector2(20, 300) });
            // From (0, 300) to (20, 300) is 20 units, so a clear ray gives rayDistance 20, to 3
            // decimal places.
            Assert.Equal(20f, (float)typeof(AIControl).GetField("rayDistance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ai), 3);
        }
        finally { Finish(); }
    }

    [Fact]
    public void HeadsUp_TintsTheCooldownPieWithTheFightersColour()
    {
        Start(GameType.Deathmatch, 1, 1, "Nox", "Caleo");
        try
        {
            PlayerHeadsUp hud = new PlayerHeadsUp(Fighter(0), Game1.inGameFont, GameType.Deathmatch);
            hud.LoadContent();
            float proportion;
            // The out proportion isn't used; the pie is rendered with 1f.
            Game1.graphics.RenderAugmentCooldowns(new[] { hud.GetPieCooldownInfo(out proportion) }, new[] { 1f });
            Color[] pixels = new Color[Game1.ScreenWidth * Game1.ScreenHeight];
            using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, Game1.ScreenWidth, Game1.ScreenHeight))
            using (SpriteBatch batch = new SpriteBatch(game.GraphicsDevice))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                // A transparent clear leaves colour only where the HUD draws.
                game.GraphicsDevice.Clear(Color.Transparent);
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                hud.Draw(batch, level.cameraManager);
                batch.End();
                // The render target is unset before GetData reads its pixels.
                game.GraphicsDevice.SetRenderTarget(null);
                target.GetData(pixels);
            }
            // Nox's pie colour.
            Assert.Contains(new Color(57, 0, 53), pixels);
        }
        finally { Finish(); }
    }

    [Fact]
    public void Survival_TheLastWithLivesLeftWins()
    {
        Start(GameType.Survival, 2, 1, "Nox", "Caleo");
        try
        {
            AbstractCharacter a = Fighter(0), b = Fighter(1);
            // Survival has no countdown here: the match is already Playing right after Start.
            Assert.Equal(LevelManager.RoundState.Playing, level.LevelRoundState);
            Shoot(a, b);
            Step();
            // The first death takes Caleo from 2 lives to 1, and the 2.7 s run brings him back.
            Assert.Equal(1, b.remainingLives);
            Run(2.7);
            Assert.False(b.isDead);

            Shoot(a, b);
            Assert.Equal(0, b.remainingLives);
            Step();

            Assert.Equal("Player 1 Wins!", level.WinString());
            AssertGameOverShows();
        }
        finally { Finish(); }
    }

    [Fact]
    public void Shields_ReflectForTera_TakeTurboHits_BreakWhenDrained_AndRegenerate()
    {
        Start(GameType.Survival, 3, 3, "Nox", "Tera");
        try
        {
            AbstractCharacter nox = Fighter(0);
            Tera tera = (Tera)Fighter(1);
            // Tera blocks for one Step, so her shield is there when Nox's spell strikes.
            HandsOf(1).block = true;
            Step();
            Shoot(nox, tera);
            // Tera keeps her 3 health, the reflected spell is in her own projectile list, and her
            // turbo charge is now 1.
            Assert.Equal(3, tera.playerHealth);
            Assert.Single(tera.projectileManager.projectileList);
            Assert.Equal(1, tera.powerOfTurboCharge);

            // A charged spell eats shield points; the spent shard fires a second spell shortly after.
            HandsOf(1).block = false;
            HandsOf(0).block = true;
            Step();
            // With a charge stored, Tera's next spell starts a burst.
            AbstractProjectile charged = Fire(tera);
            Assert.True(tera.burstActive);
            Strike(nox, charged);
            Assert.Equal(3, nox.playerHealth);
            // Nox's health stays at 3 and the charged hit costs his shield one point: 4 left,
            // where 5 is the value it regenerates to below.
            Assert.Equal(4, nox.shieldPoints);
            Run(0.1);
            Assert.False(tera.burstActive);
            Assert.NotSame(charged, tera.lastProjectiles[0]);
            level.projectileManager.Reset();

            // Holding the block for 1.4 s drains the rest, breaking the shield and ending the
            // block.
            Run(1.4);
            Assert.True(nox.shieldBroken);
            Assert.False(nox.isBlocking);
            Step();
            Shoot(tera, nox);
            // The hit now takes health, from 3 to 2.
            Assert.Equal(2, nox.playerHealth);

            HandsOf(0).block = false;
            // After 6.5 s without blocking, the shield is whole again at 5 points.
            Run(6.5);
            Assert.False(nox.shieldBroken);
            Assert.Equal(5, nox.shieldPoints);
        }
        finally { Finish(); }
    }

    [Fact]
    public void SpellAndAugmentCooldowns_CaleoExplodesHisSpell_AndHitsShortenHisCooldown()
    {
        Start(GameType.Survival, 3, 3, "Caleo", "Nox");
        try
        {
            AbstractCharacter caleo = Fighter(0), nox = Fighter(1);
            HandsOf(0).attack = true;
            // Physics steps are skipped, so only the level's own update runs.
            Run(0.05, false);
            AbstractProjectile first = caleo.lastProjectiles[0];
            Run(0.2, false);
            // Attack is held the whole time: the first spell appears within 0.05 s, no new one by
            // 0.25 s, and a new one by 0.35 s, which brackets the spell cooldown.
            Assert.Same(first, caleo.lastProjectiles[0]);
            Run(0.1, false);
            Assert.NotSame(first, caleo.lastProjectiles[0]);

            HandsOf(0).attack = false;
            HandsOf(0).augment = true;
            Step(1 / 60.0, false);
            // The augment turned Caleo's spell into a single explosion and emptied his
            // lastProjectiles.
            Assert.Empty(caleo.lastProjectiles);
            Assert.Single(level.projectileManager.projectiles, p => p is ExplosionProjectile);

            // The next spell can't be augmented until the cooldown has run, which a hit shortens.
            HandsOf(0).augment = false;
            HandsOf(0).attack = true;
            Run(0.3, false);
            HandsOf(0).attack = false;
            HandsOf(0).augment = true;
            // Augment is held for 0.7 s but the spell stays, as the cooldown hasn't run out. After
            // Nox's hit, one more frame lets the augment go through.
            Run(0.7, false);
            Assert.Single(caleo.lastProjectiles);
            Shoot(nox, caleo);
            Step(1 / 60.0, false);
            Assert.Empty(caleo.lastProjectiles);
        }
        finally { Finish(); }
    }

    [Fact]
    public void Augments_NoxSteers_VitreusSplitsTwice_TeraStops()
    {
        Start(GameType.Survival, 3, 3, "Nox", "Vitreus", "Tera");
        try
        {
            AbstractProjectile nox = Fire(Fighter(0));
            Fire(Fighter(1));
            AbstractProjectile tera = Fire(Fighter(2));
            // All three fighters hold augment over the same two frames, each with one spell
            // already out.
            for (int i = 0; i < 3; i++)
                HandsOf(i).augment = true;
            HandsOf(0).aim = new Vector2(0, 1);
            Step(1 / 60.0, false);
            Step(1 / 60.0, false);

            Assert.Equal(0, nox.collider.Velocity.X, 3);
            Assert.True(nox.collider.Velocity.Y > 0);
            Assert.Equal(2, Fighter(1).lastProjectiles.Count);
            Assert.Equal(Vector2.Zero, tera.collider.Velocity);

            // Each further 1.6 s splits Vitreus's spells again, 2 to 4. After that his
            // lastProjectiles is empty while four of his spells stay in the level.
            Run(1.6, false);
            Assert.Equal(4, Fighter(1).lastProjectiles.Count);
            Run(1.6, false);
            Assert.Empty(Fighter(1).lastProjectiles);
            Assert.Equal(4, level.projectileManager.projectiles.Count(p => p is VitreusProjectile));
        }
        finally { Finish(); }
    }

    [Fact]
    public void KeyboardAndRemotePlayers_WalkTheWayTheirKeysSay()
    {
        Start(GameType.Survival, 3, 3, "Caleo", "Nox");
        try
        {
            AbstractCharacter player = Fighter(0), remote = Fighter(1);
            // GamePadControl for player one reads the keyboard held in slot 0 of the shared input,
            // which Step passes to the level each frame.
            player.ControlMethod = new GamePadControl(PlayerIndex.One);
            NetworkedPlayerInGame remoteTag = new NetworkedPlayerInGame(PlayerIndex.Two, null);
            // NetControl moves the remote fighter by the tag's InputState, set directly below.
            remote.ControlMethod = new NetControl(remoteTag);
            float playerX = player.collider.Position.X, remoteX = remote.collider.Position.X;
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Left);
            remoteTag.InputState.IsMoveRight = true;
            Run(0.3);
            // Both fighters must move more than half a unit in 0.3 s, in opposite directions.
            Assert.True(player.collider.Position.X < playerX - 0.5f);
            Assert.True(remote.collider.Position.X > remoteX + 0.5f);

            // An attack from the keyboard, with the right stick centred, keeps a real aim angle.
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.J);
            // TakeControllerInput is called directly, so no frame runs before the flags are read.
            player.ControlMethod.TakeControllerInput(input);
            Assert.True(player.ControlMethod.DoAttack);
            Assert.False(float.IsNaN(player.ControlMethod.attackAngle));
        }
        finally { Finish(); }
    }

    [Fact]
    public void PauseMenu_OptionsKeepTheVolumesThroughMuteAndUnmute_AndExitGoesBackToTheMenus()
    {
        Start(GameType.Survival, 3, 3, "Nox", "Caleo");
        try
        {
            // Set the volumes first, so the check can show mute and unmute bring back these exact
            // values.
            MusicManager.MusicVolume = 0.5f;
            MusicManager.SoundVolume = 0.7f;
            ((IngameScreen)Game1.screenManager.Peek()).PlayerPause(PlayerIndex.One);
            Assert.IsType<PauseScreen>(Game1.screenManager.Peek());

            // Down and Enter on the pause menu open the second item, Options.
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.IsType<OptionsScreen>(Game1.screenManager.Peek());
            // Enter on the options screen toggles mute, and Escape leaves it. The next Enter,
            // Enter, Escape reopens options, toggles again and leaves.
            Press(Keys.Enter);
            Press(Keys.Escape);
            Assert.True(MusicManager.IsMuted);

            Press(Keys.Enter);
            Press(Keys.Enter);
            Press(Keys.Escape);
            Assert.False(MusicManager.IsMuted);
            Assert.Equal(0.5f, MusicManager.MusicVolume, 3);
            Assert.Equal(0.7f, MusicManager.SoundVolume, 3);

            // Down and Enter on the pause menu, from the Options item, lead back to
            // CharacterSelect.
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.IsType<CharacterSelect>(Game1.screenManager.Peek());
        }
        finally { Finish(); }
    }
}
