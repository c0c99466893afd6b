/*
 * Drives PhysicsManager through short simulated runs to check how fighters, platforms, projectiles
 * and shields behave. The constructor runs one game frame so the profiler exists, then writes and
 * loads a small config whose values the expected positions rely on. It builds the manager around a
 * LevelManager whose constructor never ran. Helpers create game objects without running their
 * constructors and attach only colliders. Run then steps at 60 Hz, handing out the previous step's
 * hits before each step, and each test reads positions, velocities and flags after a fixed number
 * of frames.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Firebird;
using Microsoft.Xna.Framework;
using Talmevik;
using Xunit;

public class PhysicsTests
{
    /// <summary>
    /// Fixed step: 60 frames make one simulated second.
    /// </summary>
    private const float Dt = 1 / 60f;
    private PhysicsManager physics;

    // A 1 x 3 fighter (feet at Position), gravity 30, jumps of 25 for 0.15 s, shields of radius 3.
    public PhysicsTests()
    {
        // The physics step is timed by the profiler, which a started game sets up.
        using (Game1 game = new Game1())
            game.RunOneFrame();
        // The file goes in the program folder, and LoadConfig is given only its name. A height of
        // 3 puts a standing fighter's head 3 above its Position.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "physicstests.dat"),
            "Gravity = 30\nPlayerWidth = 1\nPlayerHeight = 3\nPlayerScale = 1\nMoveJumpVelocity = 25\nMoveJumpDuration = 0.15\n" +
            "MoveMaxGroundSpeed = 10\nMoveGroundAcceleration = 60\nMoveAirAcceleration = 30\nIceBlockFrictionReduction = 4\n" +
            "PlayerShieldRadius = 3\nPlayerShieldHitPoints = 3\nMoveProjectileRadius = 0.5\nExplosionRadius = 0.5\n" +
            "MoveSpellSpeedMinimum = 10\nMoveSpellSpeedReduction = 5\n");
        Config.LoadConfig("physicstests.dat");
        // GetUninitializedObject skips the LevelManager constructor, so every field of the object
        // handed to the manager keeps its default value.
        physics = new PhysicsManager((LevelManager)RuntimeHelpers.GetUninitializedObject(typeof(LevelManager)));
    }

    private Platform AddPlatform(Platform platform, float x, float y, float width, float height)
    {
        platform.Collider = physics.GeneratePlatformCollider(platform, width, height);
        platform.Collider.Position = new Vector2(x, y);
        return platform;
    }

    private CharacterCollider AddCharacter(Type type, float x, float y)
    {
        // No constructor runs, so the only set state is what the collider and the tests assign,
        // such as shieldPoints, isBlocking and isDead.
        AbstractCharacter character = (AbstractCharacter)RuntimeHelpers.GetUninitializedObject(type);
        character.collider = physics.GenerateCharacterCollider(character);
        character.collider.Position = new Vector2(x, y);
        return character.collider;
    }

    private ProjectileCollider Fire(Type type, Vector2 position, Vector2 velocity)
    {
        AbstractProjectile projectile = (AbstractProjectile)RuntimeHelpers.GetUninitializedObject(type);
        // A launch speed of 20 here ends at 15 after the bounce test, which matches 20 less the
        // configured reduction of 5.
        projectile.CurrentSpeed = velocity.Length();
        projectile.collider = physics.GenerateProjectileCollider(projectile);
        projectile.collider.Position = position;
        projectile.collider.Velocity = velocity;
        return projectile.collider;
    }

    // As the in-game screen does each frame: hand out last step's hits, then step.
    private void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            // Hits found in one step are handed out just before the next, so the last frame's hits
            // stay pending after the loop.
            physics.SerialResponses();
            physics.Update(Dt);
        }
    }

    [Fact]
    public void Fighter_StandsOnOneSidedPlatform_DropsThroughIt_ButNotThroughSolidGround()
    {
        // The ground's top is at 0.5 and the one-sided platform's top is at 6.5. A fighter dropped
        // from y = 10 at x = 0 lands on the one-sided platform first.
        AddPlatform(Platform.CreateSolidPlatform(null), 0, 0, 20, 1);
        AddPlatform(Platform.CreateOneSidedPlatform(null), 0, 6, 10, 1);
        CharacterCollider fighter = AddCharacter(typeof(Caleo), 0, 10);

        Run(90);
        Assert.True(fighter.IsStanding);
        Assert.Equal(6.5f, fighter.Position.Y, 1);

        fighter.DoDrop();
        Run(90);
        Assert.True(fighter.IsStanding);
        Assert.Equal(0.5f, fighter.Position.Y, 1);

        // A drop on solid ground changes nothing, so the fighter stays at 0.5.
        fighter.DoDrop();
        Run(60);
        Assert.Equal(0.5f, fighter.Position.Y, 1);
    }

    [Fact]
    public void Jump_PassesUpThroughOneSidedPlatformAndLandsOnIt_ButHitsHeadOnSolidOne()
    {
        // Standing at 0.5, a fighter's head reaches 3.5, which is the one-sided platform's
        // underside. The solid platform at x = 15 has its underside at 4.5, so that jumper's feet
        // can rise only to about 1.5, hence the 1.6 bound.
        AddPlatform(Platform.CreateSolidPlatform(null), 0, 0, 60, 1);
        AddPlatform(Platform.CreateOneSidedPlatform(null), 0, 4, 6, 1);
        AddPlatform(Platform.CreateSolidPlatform(null), 15, 5, 6, 1);
        CharacterCollider underOneSided = AddCharacter(typeof(Caleo), 0, 0.5f);
        CharacterCollider underSolid = AddCharacter(typeof(Caleo), 15, 0.5f);
        // Thirty frames let both fighters settle on the ground, so DoJump returns true.
        Run(30);

        Assert.True(underOneSided.DoJump());
        Assert.True(underSolid.DoJump());
        float highestUnderSolid = 0;
        // Three simulated seconds, recording the solid-side jumper's peak height.
        for (int i = 0; i < 180; i++)
        {
            Run(1);
            highestUnderSolid = Math.Max(highestUnderSolid, underSolid.Position.Y);
        }

        Assert.True(underOneSided.IsStanding);
        Assert.Equal(4.5f, underOneSided.Position.Y, 1);
        Assert.True(highestUnderSolid < 1.6f, "head went into the solid platform: " + highestUnderSolid);
        Assert.Equal(0.5f, underSolid.Position.Y, 1);
    }

    [Fact]
    public void Projectile_BouncesOffPlatform_AndKeepsItsReducedSpeed()
    {
        AddPlatform(Platform.CreateSolidPlatform(null), 0, 0, 20, 1);
        // Fired straight down at 20 units per second from 5 toward the ground top at 0.5.
        ProjectileCollider shot = Fire(typeof(VitreusProjectile), new Vector2(0, 5), new Vector2(0, -20));

        Run(60);

        // After the bounce, both the stored speed and the velocity's magnitude are 15, and the
        // shot is moving up.
        Assert.Equal(15, shot.projectile.CurrentSpeed);
        Assert.True(shot.Velocity.Y > 0);
        Assert.Equal(15, shot.Velocity.Length(), 2);
        Assert.True(shot.Position.Y > 5);
    }

    [Fact]
    public void Projectile_IsStoppedByFighter_UnlessExplosionOrLeavingItsCaster()
    {
        // The shot from -5 runs into the target at 0 and must come back. The caster's own shot
        // starts inside the caster at 20 and must pass out past 22. The explosion from -25 must
        // pass through the bystander at -20 without moving it.
        AddPlatform(Platform.CreateSolidPlatform(null), 0, 0, 80, 1);
        CharacterCollider target = AddCharacter(typeof(Caleo), 0, 0.5f);
        CharacterCollider caster = AddCharacter(typeof(Caleo), 20, 0.5f);
        CharacterCollider bystander = AddCharacter(typeof(Caleo), -20, 0.5f);
        ProjectileCollider shot = Fire(typeof(VitreusProjectile), new Vector2(-5, 2), new Vector2(20, 0));
        ProjectileCollider own = Fire(typeof(VitreusProjectile), new Vector2(20, 2), new Vector2(20, 0));
        // Listing the shot's fixture in the caster's passing set lets it leave its caster without
        // a hit.
        caster.passing.Add(own.fixture);
        ProjectileCollider blast = Fire(typeof(ExplosionProjectile), new Vector2(-25, 2), new Vector2(20, 0));

        // Stepped without handing the hits to the level: only their physics is checked here.
        for (int i = 0; i < 40; i++)
            physics.Update(Dt);

        Assert.True(shot.Velocity.X < 0);
        Assert.True(own.Position.X > 22);
        Assert.True(blast.Position.X > -18);
        Assert.Equal(-20, bystander.Position.X, 1);
    }

    [Fact]
    public void Shield_AppearsWhileBlocking_TakesTheHit_AndGoesAwayAfter()
    {
        AddPlatform(Platform.CreateSolidPlatform(null), 0, 0, 40, 1);
        CharacterCollider blocker = AddCharacter(typeof(Vitreus), 0, 0.5f);
        blocker.character.shieldPoints = 3;
        Run(10);

        blocker.character.isBlocking = true;
        Run(2);
        Assert.NotNull(blocker.shield);
        // The shield's centre is 1.5 above the feet, the fighter's middle. With radius 3 it
        // reaches y = 5.0, so a ray at 4.5, above the head at 3.5, can hit only the shield.
        Assert.Equal(blocker.Position.Y + 1.5f, blocker.shield.Body.Position.Y, 2);
        Assert.Equal(0, blocker.Position.X, 2);
        Assert.True(RayHits(new Vector2(-5, 4.5f), new Vector2(5, 4.5f)));

        ProjectileCollider shot = Fire(typeof(VitreusProjectile), new Vector2(-8, 2), new Vector2(20, 0));
        // After the hit, the shield falls from 3 points to 1 and the charge is cleared.
        shot.projectile.turboCharge = 2;
        Run(40);
        Assert.Equal(1, blocker.character.shieldPoints);
        Assert.Equal(0, shot.projectile.turboCharge);
        Assert.True(shot.Velocity.X < 0);

        blocker.character.isBlocking = false;
        Run(1);
        Assert.Null(blocker.shield);
        Assert.False(RayHits(new Vector2(-5, 4.5f), new Vector2(5, 4.5f)));
    }

    private bool RayHits(Vector2 from, Vector2 to)
    {
        bool hit = false;
        // Returning the fraction clips the ray at each hit, as in Box2D. Any callback at all means
        // something lay on the segment.
        PhysicsManager.world.RayCast((fixture, point, normal, fraction) =>
        {
            hit = true;
            return fraction;
        }, from, to);
        return hit;
    }

    [Fact]
    public void IntersectCharactersInRadius_FindsLivingFightersInReach()
    {
        // Fighters are 1 wide, so near's right edge at x = 0.5 lies 1.5 from the query centre,
        // inside 1.8. Far's left edge at 5.5 lies 3.5 away. Dead is in reach but must be left out.
        CharacterCollider near = AddCharacter(typeof(Caleo), 0, 0);
        CharacterCollider dead = AddCharacter(typeof(Caleo), 3, 0);
        CharacterCollider far = AddCharacter(typeof(Caleo), 6, 0);
        dead.character.isDead = true;

        var found = physics.IntersectCharactersInRadius(new Vector2(2, 1.5f), 1.8f);

        Assert.Equal(new[] { near.character }, found);
    }
}
