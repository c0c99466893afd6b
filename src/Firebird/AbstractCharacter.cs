/*
 * Holds the shared state and per-frame behaviour of a playable character: health and lives, a
 * point-based shield, spell and augment cooldowns, stun, invincibility blinking, animation and
 * drawing. Each frame HandleInput feeds the ControlMethod, and Update then reads its flags to move
 * the physics collider, pick animation clips, fire projectiles through the CharacterManager, drain
 * or refill the shield and tick the timers. UpdateAnimation and Draw run separately. Damage
 * arrives through TakeHit and can end in KillPlayer. After that the respawn timer runs until
 * CanRespawn is true, and Spawn or Respawn restore defaults through Reset. Subclasses set the
 * projectile type and supply DoBlock, which Update calls on every frame spent blocking.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Diagnostics; // for StopWatch() object
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using SkinnedModel;
using Talmevik;
using Microsoft.Xna.Framework.Audio;
#endregion //Using Statements

namespace Firebird
{
    /// <summary>
    /// Subclasses must set projectileType and implement DoBlock. The constructor reads the model at
    /// the path built from the tag, so that asset has to be loadable.
    /// </summary>
    abstract class AbstractCharacter
    {
        #region Properties
        public string name { get; protected set; }
        /// <summary>
        /// Input source that Update polls for its move, jump, attack, block and augment flags;
        /// HandleInput and Reset both call its Reset.
        /// </summary>
        public ControlMethod ControlMethod;
        public CharacterCollider collider;

        public int team;
        protected string mesh;
        protected string shieldMesh;

        protected AnimationPlayer animationPlayer;
        protected Stopwatch jumpTimer;
        protected Stopwatch landTimer;

        // Increase/Decrease the speed of shield shrinking/expanding
        private float shieldScaleSpeed;
        
        #region Time Handling

        private GameType gametype;
        private const int FOOTSTEPS_TIME = 500; //time between footsteps
        private const int BLINK_TIME = 400; //time between blinks during invulnerability
        private Stopwatch footstepStopwatch; //keeps track of the above time
        /// <summary>
        /// Together with footstepStopwatch this times footsteps: when true, the watch is started on
        /// the next walking frame.
        /// </summary>
        private bool startStopwatch;
        #endregion

        public String tag;

        public int maxHealth = 1;
        public int playerHealth = 1;
        /// <summary>
        /// Lowered by one on every KillPlayer; nothing in this class sets it back.
        /// </summary>
        public int remainingLives = -1;
        public bool isDead { get; set; }

        public int targetScore { get; set; }
        public bool isScoring { get; set; }
        public TimeSpan timeScore { get; set; }
        public TimeSpan respawnTimer { get; private set; }
        public TimeSpan invincibilityTimer { get; private set; }
        /// <summary>
        /// Config-backed values like this are looked up on every access rather than cached, so a
        /// changed setting applies at the next read.
        /// </summary>
        private float timeToRespawn { get { return Config.GetValue("TimeToRespawn"); } }
        private float maxInvulnTime { get { return Config.GetValue("Invincibility"); } }

        /// <summary>
        /// Counts down from BLINK_TIME and wraps around while invincible; Draw hides the character
        /// whenever less than half of it remains.
        /// </summary>
        private TimeSpan blinkTimer;

        /// <summary>
        /// Projectiles that a move augment acts on. ShootProjectile replaces the contents with the
        /// one new shot, an augment replaces them with whatever the augment produced, and entries
        /// leave through LastProjectileDestroyed.
        /// </summary>
        public List<AbstractProjectile> lastProjectiles;
        public bool LastProjectileExists { get { return lastProjectiles.Count > 0; } }

        private int mTurboPower;
        public int powerOfTurboCharge {
            get { return mTurboPower; }
            // Clamped to the range 0 to TeraTurboChargedSpellMax: with a maximum of 3, setting 5
            // stores 3 and setting -1 stores 0.
            set { mTurboPower = (int)MathHelper.Clamp((float)value, 0, Config.GetValue("TeraTurboChargedSpellMax")); }
        }

        public Vector2 lastProjectileVector { get; protected set; }
        protected CharacterManager characterManager;
        protected ProjectileType projectileType;

        /*********************
         * SHIELD PROPERTIES *
         *********************/
        public bool isBlocking;
        private int mShieldPoints;
        public bool shieldBroken;
        protected TimeSpan shieldDuration;
        protected TimeSpan shieldRegeneration;
        public int shieldPoints
        {
            get { return mShieldPoints; }
            // Clamped to the range 0 to maxShieldPoints, so the increments and decrements in
            // Update cannot leave that range.
            set { mShieldPoints = (int)MathHelper.Clamp((float)value, 0, maxShieldPoints); }
        }
        private float shieldTargetScale
        {
            // Fraction of shield points left, used as the scale the drawn shield eases toward: 3
            // of 5 points gives 0.6.
            get { return (float)shieldPoints / (float)maxShieldPoints; }
        }
        protected float shieldDurationRate { get { return Config.GetValue("PlayerShieldDurationTime"); } }
        protected float shieldRegenRate { get { return Config.GetValue("PlayerShieldRegenTime"); } }
        protected float shieldRegenRateBroken { get { return Config.GetValue("PlayerShieldRegenTimeBreak"); } }
        protected int maxShieldPoints { get { return (int)Config.GetValue("PlayerShieldHitPoints"); } }
        protected TimeSpan spellCooldown;

        public bool isRoundOver;

        public Vector3 position;
        public Vector2 projectedPosition;

        protected float pitch;
        protected float yaw;

        protected TimeSpan augmentCooldown;
        private float augmentCooldownRate { get { return Config.GetValue("MoveAugmentCooldown"); } }

        public CharacterStats stats;
        
        public PlayerIndex playerIndex { get; set; }
        public bool isReadyForNextRound { get; set; }

        /// <summary>
        /// Only gamepad and AI control methods carry a controlling player; any other control method
        /// yields null.
        /// </summary>
        public PlayerIndex? controllingPlayer
        {
            get
            {
                if (ControlMethod is GamePadControl)
                {
                    return ((GamePadControl)ControlMethod).controllingPlayer;
                }
                if (ControlMethod is AIControl)
                {
                    return ((AIControl)ControlMethod).controllingPlayer;
                }
                return null;
            }
        }

        protected TimeSpan stunCooldown;
        /// <summary>
        /// Stun time stacks because Stun adds to this value, and Update drains it while it is
        /// positive.
        /// </summary>
        public bool Stunned { get { return stunCooldown > TimeSpan.Zero; } }

        public float JumpVelocity { get { return Config.GetValue("MoveJumpVelocity"); } }
        public float MaxGroundSpeed { get { return Config.GetValue("MoveMaxGroundSpeed"); } }
        public float MaxAirSpeed { get { return Config.GetValue("MoveMaxAirSpeed"); } }
        /// <summary>
        /// Virtual so subclasses can change it; while blocking the base value is zero, so the
        /// character cannot accelerate on the ground.
        /// </summary>
        public virtual float GroundAcceleration { get { return isBlocking ? 0 : Config.GetValue("MoveGroundAcceleration"); } }
        public float AirAcceleration { get { return Config.GetValue("MoveAirAcceleration"); } }
        public float TerminalVelocity { get { return Config.GetValue("MoveTerminalVelocity"); } }
        public float ShieldRadius { get { return Config.GetValue("PlayerShieldRadius"); } }

        public Character characterType;

        #endregion
        #region Event Handling
        public delegate void HealthDecreasedEvent();
        public event HealthDecreasedEvent HealthDecreased;
        #endregion Event Handling
        #region Static Properties
        /// <summary>
        /// Collider size scaled by PlayerScale; Draw uses the same values for its bounding box, and
        /// ShootProjectile uses the height to offset the spawn point.
        /// </summary>
        public static float ColliderWidth { get { return Config.GetValue("PlayerWidth") * Config.GetValue("PlayerScale"); } }
        public static float ColliderHeight { get { return Config.GetValue("PlayerHeight") * Config.GetValue("PlayerScale"); } }
        #endregion
        #region Networking Properties
        /// <summary>
        /// Teams 1 to 4 map to fixed colours; any other team number gives white.
        /// </summary>
        public Color TeamColor {
            get {
                switch (team) {
                    case(1): return Color.Red;
                    case(2): return Color.Blue;
                    case(3): return Color.Green;
                    case(4): return Color.Yellow;
                }
                return Color.White;
            }
        }
        /// <summary>
        /// A game counts as networked whenever a network session exists; Attack uses this to decide
        /// whether to broadcast a shot.
        /// </summary>
        protected bool isNetworkedGame { get { return NetworkManager.NetworkSession != null; } }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public AbstractCharacter(ControlMethod ControlMethod, CharacterManager characterManager, PhysicsManager physicsManager, int team, PlayerIndex playerIndex, String tag, String name, int playerHealth, Character characterType)
        {
            this.characterType = characterType;
            this.ControlMethod = ControlMethod;
            this.characterManager = characterManager;
            this.team = team;
            this.playerIndex = playerIndex;

            // Must exist before Reset below, because Reset clears it.
            lastProjectiles = new List<AbstractProjectile>();

            this.playerHealth = playerHealth;
            // Starting health also becomes the maximum that Reset restores.
            maxHealth = playerHealth;

            // Sets up the stopwatch used to keep track of walking sounds
            footstepStopwatch = new Stopwatch();
            startStopwatch = true;

            // Reset runs before the collider is generated, so its collider null guard skips the
            // velocity reset at this point.
            Reset();

            stats = new CharacterStats(playerIndex);

            // Asset paths come from the tag: tag Caleo gives Game/Character/Caleo/mesh and
            // Game/Character/Caleo/shield.
            mesh = "Game/Character/" + tag + "/mesh";
            shieldMesh = "Game/Character/" + tag + "/shield";
            this.name = name;
            this.tag = tag;

            // Only skinned models get an animation player. Each clip's frame range and transition
            // time come from Config keys named Anim plus the clip name plus Start, End or
            // Transition.
            if (Game1.graphics.GetModel(mesh).skinningData != null)
            {
                animationPlayer = new AnimationPlayer(Game1.graphics.GetModel(mesh).skinningData);

                animationPlayer.CreateAnimation("t", (int)Config.GetValue("AnimTStart"), (int)Config.GetValue("AnimTEnd"), Config.GetValue("AnimTTransition"));
                animationPlayer.CreateAnimation("walk", (int)Config.GetValue("AnimWalkStart"), (int)Config.GetValue("AnimWalkEnd"), Config.GetValue("AnimWalkTransition"));
                animationPlayer.CreateAnimation("idle", (int)Config.GetValue("AnimIdleStart"), (int)Config.GetValue("AnimIdleEnd"), Config.GetValue("AnimIdleTransition"));

                foreach (var animName in new string[] {"JumpUp","JumpFall", "JumpLand"})
                    animationPlayer.CreateAnimation(animName, (int)Config.GetValue("Anim" + animName + "Start"), (int)Config.GetValue("Anim" + animName + "End"), Config.GetValue("Anim" + animName + "Transition"));
                animationPlayer.Speed = Config.GetValue("PlayerAnimationSpeed");
            }
            // The physics collider is generated only after the animation setup and is given this
            // character.
            collider = physicsManager.GenerateCharacterCollider(this);

            // AI control is bound to this character only after the collider and the other state
            // exist.
            if (this.ControlMethod is AIControl)
            {
                ((AIControl)this.ControlMethod).InitializeAIControl(this, this.playerIndex);
            }

            // Measured in scale units per second, so a full shield shrinking to nothing takes 1 /
            // 0.8 = 1.25 s.
            shieldScaleSpeed = 0.8f;
            // Score for the current turn
            targetScore = 0;
            isScoring = false;
            timeScore = TimeSpan.Zero;

            jumpTimer = new Stopwatch();
            landTimer = new Stopwatch();
        }
        /// <summary>
        /// Reset to default state.
        /// </summary>
        public virtual void Reset()
        {
            // Restores round-start state: full health and shield, cleared cooldowns and stun, aim
            // pointing right and a fresh respawn delay. invincibilityTimer is left untouched so
            // that Respawn can set it first.
            respawnTimer = TimeSpan.FromSeconds(timeToRespawn);
            ControlMethod.Reset();
            // Zero is not below zero, so Attack stays blocked until the next Update subtracts a
            // frame from this; the same holds for augmentCooldown and CanAugment.
            spellCooldown = TimeSpan.Zero;
            blinkTimer = TimeSpan.FromMilliseconds(BLINK_TIME);
            augmentCooldown = TimeSpan.Zero;
            shieldPoints = maxShieldPoints;
            shieldBroken = false;
            shieldDuration = TimeSpan.FromSeconds(shieldDurationRate);
            shieldRegeneration = TimeSpan.FromSeconds(shieldRegenRate);
            augmentCooldown = TimeSpan.Zero;
            lastProjectiles.Clear();
            // Default aim points right until the attack stick is pushed far enough to replace it.
            lastProjectileVector = new Vector2(1, 0);

            isDead = false;
            playerHealth = maxHealth;
            isReadyForNextRound = false;
            isRoundOver = false;
            stunCooldown = TimeSpan.Zero;
            if(collider != null)
                collider.Velocity = Vector2.Zero;
            yaw = pitch = 0;
        }
        public void Respawn()
        {
            // Invincibility is set before Reset because Reset does not touch it. Reset then sets
            // the blink timer again to the same value.
            invincibilityTimer = TimeSpan.FromSeconds(maxInvulnTime);
            blinkTimer = TimeSpan.FromMilliseconds(BLINK_TIME);
            Reset();
        }
        /// <summary>
        /// Move character to position.
        /// </summary>
        public void Spawn(Vector2 position)
        {
            // The collider is placed before Reset clears its velocity, and the idle clip is
            // restarted so that no earlier clip carries over.
            collider.Position = position;
            Reset();
            animationPlayer.ResetToClip("idle",true);
        }

        /// <summary>
        /// Handle input state.
        /// </summary>
        /// <param name="input">Input state.</param>
        public void HandleInput(InputState input)
        {
            ControlMethod.Reset();
            ControlMethod.TakeControllerInput(input);
            // The ready flag latches: once set here it stays true until Reset or KillPlayer clears
            // it.
            if (this.ControlMethod.IsReady)
            {
                isReadyForNextRound = true;
            }
        }

        public abstract void DoBlock();

        /// <summary>
        /// Update character.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            // Position and its screen projection are refreshed first; TakeHit places its UI
            // particle effect at projectedPosition.
            position = new Vector3(collider.Position.X, collider.Position.Y, 0);
            characterManager.levelManager.cameraManager.Project(collider.Position, out projectedPosition);
            ControlMethod.Update(gameTime);

            // Scale the shield up or down depending on the amount of health it has
            if (shieldRealScale != shieldTargetScale)
            {
                // Eases the drawn scale toward the target at shieldScaleSpeed per second and snaps
                // when a step overshoots. At 60 fps each step is about 0.0133, so going from 1.0
                // toward 0.6, the frame that lands below 0.6 flips the sign and is snapped to
                // exactly 0.6.
                int signBefore = Math.Sign(shieldTargetScale - shieldRealScale);
                shieldRealScale += shieldScaleSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds * signBefore;
                // If the difference between target scale and the real scale has changed, then it has reached the target
                if (signBefore != Math.Sign(shieldTargetScale - shieldRealScale))
                {
                    shieldRealScale = shieldTargetScale;
                }
            }

            // Stun drains even while the character is dead or the round is over.
            if (Stunned) stunCooldown -= gameTime.ElapsedGameTime;
            // While alive and in a round, this handles movement, animation, combat, shield and
            // augment; otherwise only the respawn countdown advances.
            if (!isDead && !isRoundOver)
            {
                if (!Stunned)
                {
                    bool isMoving = false;
                    // The jump timer restarts only when the collider accepts the jump and JumpUp
                    // is not already playing; it drives the switch from the rising clip to the
                    // falling clip below.
                    if (ControlMethod.DoJump && collider.DoJump() && animationPlayer.CurrentAnimation != "JumpUp")
                    {
                        jumpTimer.Reset();
                        jumpTimer.Start();
                    }
                    if (ControlMethod.DoMoveDown)
                    {
                        collider.DoDrop();
                    }
                    isMoving = (ControlMethod.moveVector.X != 0);
                    collider.DoHorizontalMove(ControlMethod.moveVector.X);
                    // Mage rotation, based on which direction they're moving
                    yaw += Math.Sign(ControlMethod.moveVector.X) * movementRotationSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    yaw = Math.Max(yaw, -MathHelper.PiOver2); yaw = Math.Min(yaw, MathHelper.PiOver2);
                    // Jump animation
                    if (collider.IsStanding)
                    {                      
                        // There is virtually never a time where the above TotalSeconds < 0.07, but for weird glitches
                        // I'll leave it in for now.
                        if (landTimer.Elapsed.TotalSeconds < .07 && landTimer.IsRunning) // Player just landed, play little animation for that
                        {
                            // Nothing! Stop whatever transitions are happening until the hard landing anim is done.
                        }
                        else if (animationPlayer.CurrentAnimation == "JumpFall") // Player was falling through to the floor, play the landing.
                        {
                            // Landing from a fall starts the 0.07 s window checked above, during
                            // which no other clip may replace JumpLand.
                            landTimer.Reset();
                            landTimer.Start();
                            animationPlayer.StartClip("JumpLand", false);
                        }
                        else if (isMoving) // Player is running
                        {
                            if (animationPlayer.CurrentAnimation != "walk")
                            {
                                animationPlayer.StartClip("walk");
                            }

                            // The watch starts on the first walking frame, and a footstep plays
                            // after every FOOTSTEPS_TIME ms of it; the flag then makes the next
                            // walking frame start a new interval.
                            if (startStopwatch)
                            {
                                footstepStopwatch.Start();
                                startStopwatch = false;
                            }
                            if (footstepStopwatch.ElapsedMilliseconds >= FOOTSTEPS_TIME)
                            {
                                Talmevik.MusicManager.PlaySound("Footstep");
                                footstepStopwatch.Stop();
                                footstepStopwatch.Reset();
                                startStopwatch = true;
                            }
                        }
                        else if (animationPlayer.CurrentAnimation != "idle") // Otherwise, stand still
                        {
                            animationPlayer.StartClip("idle");
                        }
                    }
                    else
                    {
                        // For the first 0.1 s after a jump the rising clip plays; after that the
                        // fall clip starts once vertical velocity is zero or downward. If no jump
                        // has ever started the timer, its elapsed time is zero and the rising clip
                        // plays while airborne.
                        if (jumpTimer.Elapsed.TotalSeconds > .1) // Player is jumping, falling charaterstics
                        {
                            if (collider.Velocity.Y <= 0 && animationPlayer.CurrentAnimation != "JumpFall")
                            {
                                animationPlayer.StartClip("JumpFall");
                            }
                        }
                        else if (animationPlayer.CurrentAnimation != "JumpUp") // Player is moving upward due to a jump, as timer is not up yet
                        {
                            animationPlayer.StartClip("JumpUp", false);
                        }
                    }
                    // Aim changes only when the stick is pushed past length 0.75, so light or
                    // released input keeps the last direction.
                    if (ControlMethod.attackVector != Vector2.Zero && ControlMethod.attackVector.Length() > 0.75)
                    {
                        lastProjectileVector = ControlMethod.attackVector;
                    }
                    // Attack is called every frame and checks its own conditions.
                    Attack();
                    // The shield can be raised only while it has points and is not broken; the
                    // raise sound plays once per raise, not every frame.
                    if (ControlMethod.DoBlock && shieldPoints > 0 && !shieldBroken)
                    {
                        if (!isBlocking)
                        {
                            isBlocking = true;
                            Talmevik.MusicManager.PlaySound("Shield_Raise_2");
                        }
                    }
                    else
                    {
                        isBlocking = false;
                    }
                }
                // The check includes zero, so a timer sitting at exactly zero is still ticked once
                // more into the negative. The blink timer wraps every BLINK_TIME ms while this
                // runs.
                if (invincibilityTimer.CompareTo(TimeSpan.Zero) >= 0)
                {
                    invincibilityTimer -= gameTime.ElapsedGameTime;
                    blinkTimer -= gameTime.ElapsedGameTime;
                    if (blinkTimer.CompareTo(TimeSpan.Zero) <= 0)
                    {
                        blinkTimer = TimeSpan.FromMilliseconds(BLINK_TIME);
                    }
                }
                // While blocking, regeneration is held at its full delay, and each
                // shieldDurationRate seconds of blocking costs one point. Losing the last point
                // breaks the shield and switches regeneration to the broken delay.
                if (isBlocking && !Stunned)
                {
                    shieldRegeneration = TimeSpan.FromSeconds(shieldRegenRate);
                    shieldDuration -= gameTime.ElapsedGameTime;
                    if (shieldDuration < TimeSpan.Zero)
                    {
                        shieldDuration = TimeSpan.FromSeconds(shieldDurationRate);
                        shieldPoints--;
                        if (shieldPoints <= 0)
                        {
                            shieldBroken = true;
                            shieldRegeneration = TimeSpan.FromSeconds(shieldRegenRateBroken);
                        }
                    }

                    DoBlock();
                }
                else
                {
                    // When not blocking, one point returns per regeneration period, using the
                    // broken delay while broken. The shield becomes usable again only once it is
                    // full, so with 5 maximum points a broken shield needs five broken periods.
                    shieldRegeneration -= gameTime.ElapsedGameTime;
                    if (shieldRegeneration < TimeSpan.Zero)
                    {
                        if (shieldBroken) shieldRegeneration = TimeSpan.FromSeconds(shieldRegenRateBroken);
                        else shieldRegeneration = TimeSpan.FromSeconds(shieldRegenRate);

                        shieldPoints++;
                        if (shieldPoints >= maxShieldPoints)
                        {
                            shieldBroken = false;
                        }
                    }
                }
                if (ControlMethod.DoAugment && CanAugment())
                {
                    // Each tracked projectile is swapped for whatever its Augment returns, and a
                    // null result adds nothing. Walking from the end leaves lower indices valid
                    // should LastProjectileDestroyed remove an entry during the loop.
                    List<AbstractProjectile> augmentList = new List<AbstractProjectile>();
                    for (int i = lastProjectiles.Count - 1; i >= 0; i--)
                    {
                        List<AbstractProjectile> newAugment = lastProjectiles[i].Augment();
                        if (newAugment != null)
                        {
                            augmentList.AddRange(newAugment);
                        }
                    }
                    lastProjectiles = augmentList;
                    // The new projectiles become the tracked set, and the augment cooldown
                    // restarts.
                    foreach (AbstractProjectile ap in lastProjectiles) ap.OnDestroyed += LastProjectileDestroyed;
                    augmentCooldown = TimeSpan.FromSeconds(augmentCooldownRate);
                }
            }
            else
            {
                // Dead or round over: only the respawn countdown advances, until CanRespawn sees
                // it drop below zero.
                respawnTimer -= gameTime.ElapsedGameTime;
            }
            // Score for this character
            if (isScoring) timeScore += gameTime.ElapsedGameTime;

            // These timers keep falling past zero with no floor; the checks elsewhere only test
            // whether they are below zero.
            spellCooldown -= gameTime.ElapsedGameTime;
            augmentCooldown -= gameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Advances skinning with an identity root transform and resyncs position from the
        /// collider, separately from Update.
        /// </summary>
        public void UpdateAnimation(GameTime gameTime)
        {
            if (animationPlayer != null)
            {
                animationPlayer.Update(gameTime.ElapsedGameTime, Matrix.Identity);
            }

            if (collider != null)
            {
                position = new Vector3(collider.Position, 0);
            }
        }

        public virtual void TakeHit(AbstractProjectile p)
        {
            // A hit counts only when the character is not blocking and invincibility has run out.
            // It then shakes the camera for 150 ms, records the hit against the shooter and costs
            // one health.
            if (!isBlocking && invincibilityTimer.CompareTo(TimeSpan.Zero) <= 0)
            {
                characterManager.levelManager.cameraManager.Shake(0.7f, new TimeSpan(0, 0, 0, 0, 150));
                stats.addHit(p.playerIndex);
                playerHealth--;
                HealthDecreased();

                if (playerHealth < 1)
                {
                    // At zero health the shooter is credited with a kill unless the projectile was
                    // the character's own; the death is recorded before KillPlayer.
                    if (p.playerIndex != playerIndex)
                    {
                        CharacterManager.getPlayer(p.playerIndex).stats.addKill();
                    }
                    stats.addDeath();
                    KillPlayer();
                }
                else
                {
                    ParticleManager.triggerUIEffect(ParticleType.PlayerHealthDecrease, new Vector3(projectedPosition, 0));

                    // Voice lines
                    if (Game1.random.Next((int)Config.GetValue("OnHitVoiceChance")) == 0 && p.playerIndex != playerIndex)
                    {
                        // A voice line plays with one-in-OnHitVoiceChance odds (Random.Next(4) ==
                        // 0 is a 25% chance) and never for self hits; the shooter's tag selects
                        // the line.
                        MusicManager.PlayVoice("InGameCommentary_" + CharacterManager.characters[(int)p.playerIndex].tag, true);
                    }
                }

            }
        }

        /// <summary>
        /// Marks the character dead, spends a life, clears the ready flag and restarts the respawn
        /// delay that Update then counts down.
        /// </summary>
        private void KillPlayer()
        {
            // Plays the death sound
            Talmevik.MusicManager.PlaySound("Gong");
            ParticleManager.triggerEffect(ParticleType.SmokePoof, collider.Position);
            isDead = true;
            remainingLives--;
            isReadyForNextRound = false;
            respawnTimer = TimeSpan.FromSeconds(timeToRespawn);
            // Voice lines
            if (Game1.random.Next((int)Config.GetValue("OnHitVoiceChance")) == 0)
            {
                MusicManager.PlayVoice("InGameCommentary", true);
            }
        }

        public virtual void Attack()
        {
            // Fires only when attack is pressed, the spell cooldown is below zero and the shield
            // is down; in a networked game the shot is also broadcast.
            if (ControlMethod.DoAttack && spellCooldown.CompareTo(TimeSpan.Zero) < 0 && !isBlocking)
            {
                this.ShootProjectile(this.lastProjectileVector);
                if (isNetworkedGame) SendNetworkedAttack();
            }
        }
        public void SendNetworkedAttack()
        {
            LocalNetworkGamer localGamer = NetworkManager.LocalGamer;
            var localPlayer = localGamer.Tag as NetworkedPlayerInGame;
            // Only the character belonging to the local gamer sends, so shots by other characters
            // are not sent from this machine.
            if (localPlayer.playerIndex == this.playerIndex)
            {
                PacketWriter netWriter = NetworkManager.PacketWriter;
                localPlayer.ProjectilesToSend.Enqueue(new ProjectilePacket(playerIndex, collider.Position,
                    lastProjectileVector));
                Firebird.Networking.PacketProcessor.WritePacket(PacketHeader.ProjectileShot, netWriter, localPlayer);
                localGamer.SendData(netWriter, SendDataOptions.ReliableInOrder);
            }
        }

        /// <summary>
        /// Subscribed to each tracked projectile's OnDestroyed so that destroyed shots drop out of
        /// lastProjectiles.
        /// </summary>
        private void LastProjectileDestroyed(AbstractProjectile p)
        {
            lastProjectiles.Remove(p);
            
        }
		
        /// <summary>
        /// Shoot a projectile.
        /// </summary>
        public virtual void ShootProjectile(Vector2 attackVector)
        {
            // The spawn point is pushed 3.5 units along the aim and raised half a collider height:
            // at (10, 0), aiming (1, 0), it is (13.5, ColliderHeight / 2).
            AbstractProjectile p = characterManager.CharacterShootProjectile(projectileType,
                this.collider.Position + attackVector*3.5f + new Vector2(0, ColliderHeight/2),
                attackVector, playerIndex, team);

            // Any stored turbo charge goes to this shot and is then spent.
            p.turboCharge = powerOfTurboCharge;
            powerOfTurboCharge = 0;

            // Only the newest shot is tracked for augmenting.
            lastProjectiles.Clear();
            lastProjectiles.Add(p);
            p.OnDestroyed += LastProjectileDestroyed;
            collider.passing.Add(p.collider.fixture);
            // Update drains this cooldown each frame, and Attack waits until it is below zero.
            spellCooldown = TimeSpan.FromSeconds(Config.GetValue("MoveSpellCooldown"));
            stats.fireShot();
            // The cast sound is chosen by the lowercased tag; any other tag casts silently.
            switch (tag.ToLower())
            {
                case("caleo"):
                    MusicManager.PlaySound("Cast_Fire");
                    break;
                case("vitreus"):
                    MusicManager.PlaySound("Cast_Ice");
                    break;
                case("nox"):
                    MusicManager.PlaySound("Cast_Shadow");
                    break;
                case("tera"):
                    MusicManager.PlaySound("Cast_Lightning");
                    break;
            }
        }

        public void Stun(float seconds)
        {
            // Adds rather than replaces, so a 1 s stun followed by a 0.5 s stun lasts 1.5 s in
            // total.
            stunCooldown += TimeSpan.FromSeconds(seconds);
        }

        public bool CanAugment()
        {
            // An augment needs no stun, a cooldown below zero and at least one tracked projectile.
            return !Stunned && augmentCooldown.CompareTo(TimeSpan.Zero) < 0 && LastProjectileExists;
        }
        public bool CanRespawn()
        {
            return respawnTimer.CompareTo(TimeSpan.Zero) < 0;
        }
        public float AugmentCooldown()
        {
            // Fraction of the augment cooldown that has passed: with a 4 s rate and 1 s left, (4 -
            // 1) / 4 = 0.75. It is 0 just after an augment, 1 after Reset, and goes above 1 once
            // expired, because the cooldown keeps falling.
            TimeSpan augCooldown = TimeSpan.FromSeconds(augmentCooldownRate);
            return (float)((augCooldown - augmentCooldown).TotalMilliseconds / augCooldown.TotalMilliseconds);
        }
        /// <summary>
        /// Draw character.
        /// </summary>
        public virtual void Draw(bool deferred)
        {
            if (isDead) 
            {
                return;
            }
            // Invulnerability timer to handle flickering
            if (blinkTimer.Milliseconds < (BLINK_TIME / 2) && invincibilityTimer.CompareTo(TimeSpan.Zero) >= 0)
            {
                // While invincible, the character is skipped whenever less than half the blink
                // period remains, so it shows for 200 ms and hides for 200 ms.
                return;
            }
            
            // The deferred pass draws the skinned model. The other pass draws the collider box
            // and, when the collider has a shield, the shield mesh scaled by shieldRealScale.
            if (deferred)
            {
                pitch = 0;
                if (isDead) pitch = MathHelper.PiOver2;
                if (animationPlayer != null)
                {
                    Game1.graphics.DrawModel(Game1.graphics.GetModel(mesh), position, 
                        Quaternion.CreateFromYawPitchRoll(yaw, pitch, 0), 0.011f * Config.GetValue("PlayerScale"), 
                        animationPlayer != null ? animationPlayer.GetSkinTransforms() : null);
                }
            }
            else
            {
                float zModel = 0f;
                // The box spans the collider width centred on position, runs from the feet up one
                // collider height, and extends one unit each way in depth.
                Game1.graphics.DrawBoundingBox(new BoundingBox(new Vector3(position.X - ColliderWidth / 2, 
                    position.Y, -1), new Vector3(position.X + ColliderWidth / 2, position.Y + ColliderHeight, 1)), new Vector3(0, 0, zModel));
                Vector3 partPosition = position;
                // Draw shield                
                if (collider.shield != null) 
                    Game1.graphics.DrawShield(Game1.graphics.GetModel(shieldMesh), 
                        new Vector3(partPosition.X, partPosition.Y + ShieldRadius / 2 + Config.GetValue("PlayerHeight") / 2, 0), 
                        0.030f * shieldRealScale * Config.GetValue("PlayerScale"));
            }
        }

        /// <summary>
        /// Starts at full size; Update eases it toward shieldTargetScale.
        /// </summary>
        private float shieldRealScale = 1; //This keeps track of the scale when shrinking/expanding the shield.
        protected float movementRotationSpeed = 5f;
    }
}
