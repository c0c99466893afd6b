using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using Talmevik;

namespace Firebird
{
     class AIControl : ControlMethod
     {
        static AIPathfinding pathfinder = new AIPathfinding();

        public PlayerIndex controllingPlayer;
        public AbstractCharacter currentCharacter;
        private LevelManager levelManager;
        private PlayerIndex currentIndex;
        List<AbstractCharacter> characterList;
        public AbstractCharacter currentTarget;
        private Vector2 currentDestination;

        float attackRate = 4; //in seconds
        protected TimeSpan attackDuration;
        float angleVariance;
        int maxNumProjectiles = (int)Talmevik.Config.GetValue("AIMaxNumProjectiles");  // configvar
        int currentNumProjectiles;
        TimeSpan projectileDeductionTime;
        float timeToResumeFiring = Talmevik.Config.GetValue("AITimeToResumeFiring");  // configvar

        private Vector2 finalAttackVector;
        private Vector2 lastPos = Vector2.Zero;
        private float stuckTime = 0;
        private float timeSinceLastJump = 0;
        private float timeToJump = 0;
        private float timeUntilPathfindingUpdate = 0;
        private float timeBetweenJumps = 0;
        private float timeBetweenPathfinding = 0;
        private bool isTrackingMethodInstant = false;
        List<Vector2> currentPath;
        public Vector2 nextPosition;

        FarseerPhysics.Dynamics.World world;
        bool hitAny;
        float rayDistance;
        float curDistance;
        // Configurable variables for adjustment of AI
        float difficulty = Talmevik.Config.GetValue("AIDifficulty2");
        float dodgeProficiency;
        float dodgeReactionSpeed;
        float shieldFrequency;
        float shieldReactionSpeed;
        float leadingShotsFrequency;
        int leadingShotsNum;
        float bounceProbability;
        float bounceProbabilityDirect;
        int bounceMaxNum;
        float bounceFrequency;
        float bounceAccuracy;
        int minWallDistance;
        float augmentationFrequency;
        float augmentationTimeSpan;
        TimeSpan augmentationUpdateInterval;
        float activenessValue = 0.5f;
        float aggressionValue = 0.5f;
        public bool targetingAffected = false;
        Vector2 point = Vector2.Zero;
        Vector2 normal = Vector2.Zero;
        float minDistanceToShoot = 5f;

        public double random;
        float randomNumberUpdateTime = Talmevik.Config.GetValue("AIRandomUpdateTime"); //configvar
        TimeSpan randomNumberUpdate;
        // end of configurable variables

     public AIControl()
     {
         dodgeProficiency = Talmevik.Config.GetValue("AIDodgingProficiency");
         dodgeReactionSpeed = Talmevik.Config.GetValue("AIDodgingReactionSpeed");
         shieldFrequency = Talmevik.Config.GetValue("AIShieldFrequency");
         shieldReactionSpeed = Talmevik.Config.GetValue("AIShieldReactionSpeed");
         leadingShotsFrequency = Talmevik.Config.GetValue("AILeadingShotsFrequency");
         leadingShotsNum = (int)Talmevik.Config.GetValue("AILeadingShotsNum");
         bounceProbability = Talmevik.Config.GetValue("AIBounceProbability");
         bounceProbabilityDirect = Talmevik.Config.GetValue("AIBounceProbabilityDirect");
         bounceMaxNum = (int)Talmevik.Config.GetValue("AIBounceMaxNum");
         bounceFrequency = Talmevik.Config.GetValue("AIBounceFrequency");
         bounceAccuracy = Talmevik.Config.GetValue("AIBounceAccuracy");
         minWallDistance = (int)Talmevik.Config.GetValue("AIMinWallDistance");
         augmentationFrequency = Talmevik.Config.GetValue("AIAugmentFrequency");
         augmentationTimeSpan = Talmevik.Config.GetValue("AIAugmentTimeSpan");
         augmentationTimeSpan = Talmevik.Config.GetValue("AIAugmentTimeSpan");        
     } 
     public void setDifficulty(int diff)
     {
         difficulty = Talmevik.Config.GetValue("AIDifficulty" + diff);
         dodgeProficiency *= difficulty;
         dodgeReactionSpeed *= difficulty;
         shieldFrequency *= difficulty;
         shieldReactionSpeed *= difficulty;
         leadingShotsFrequency *= difficulty;
         leadingShotsNum =  (int)(leadingShotsNum * difficulty);
         bounceProbability *= difficulty;
         bounceProbabilityDirect *= difficulty;
         bounceMaxNum = (int)(bounceMaxNum * difficulty);
         bounceFrequency *= difficulty;
         bounceAccuracy *= difficulty;
         maxNumProjectiles =  (int)(maxNumProjectiles * difficulty);
         augmentationFrequency *= difficulty;
         augmentationTimeSpan *= difficulty;
         minDistanceToShoot *= difficulty;
     }
     public void InitializeAIControl(AbstractCharacter currentCharacter, PlayerIndex currentIndex)
     {
        DebugLog.WriteLine("Difficulty: " + difficulty);
        this.currentCharacter = currentCharacter;
        this.currentIndex = currentIndex;
                
        activenessValue *= (float)Game1.random.NextDouble();
        aggressionValue *= (float)Game1.random.NextDouble();

        attackRate = 1.5f / difficulty;
        timeBetweenPathfinding = 1.5f;
        timeBetweenJumps = 1.5f;

        attackDuration = TimeSpan.FromSeconds(attackRate);
        this.world = PhysicsManager.world;

        this.augmentationTimeSpan -= this.augmentationTimeSpan * augmentationFrequency;
        this.augmentationUpdateInterval = TimeSpan.FromSeconds(this.augmentationTimeSpan);

        randomNumberUpdate = TimeSpan.FromMilliseconds(randomNumberUpdateTime);
        random = Game1.random.NextDouble();
     }

     public override void Update(GameTime gameTime)
     {
         var gamepadState = GamePad.GetState(PlayerIndex.One);
         if (gamepadState.Buttons.LeftShoulder == ButtonState.Pressed)
             return;

        if (!currentCharacter.isDead)
         {
             base.Update(gameTime);

             attackDuration -= gameTime.ElapsedGameTime;
             projectileDeductionTime -= gameTime.ElapsedGameTime;
             timeSinceLastJump += (float)gameTime.ElapsedGameTime.TotalSeconds;
             timeUntilPathfindingUpdate -= (float)gameTime.ElapsedGameTime.TotalSeconds;
             timeToJump -= (float)gameTime.ElapsedGameTime.TotalSeconds;
             augmentationUpdateInterval -= gameTime.ElapsedGameTime;
             randomNumberUpdate -= gameTime.ElapsedGameTime;

             UpdateCurrentTarget();

             UpdateMovement(gameTime);
             UpdateAttack(gameTime);
             AttackTarget();
             UpdateAugment();


             UpdateDodgeOrShield(gameTime);

             if (randomNumberUpdate <= TimeSpan.Zero)
             {
                 randomNumberUpdate = TimeSpan.FromMilliseconds(randomNumberUpdateTime);
                 random = Game1.random.NextDouble();
             }

             if (projectileDeductionTime <= TimeSpan.Zero)
                currentNumProjectiles = 0;
         }
     }

    private void UpdateCurrentTarget()
    {
        if (currentTarget == null || currentTarget.isDead)
        {
            int targetIndex = Game1.random.Next(characterList.Count);

            //Make sure we don't try to attack ourselves, or a character that is on top of us in an attempt to prevent DIV0.
            while (targetIndex == (int)currentIndex || (characterList[targetIndex].collider.Position - currentCharacter.collider.Position).LengthSquared() <= 0)
            {
                targetIndex = Game1.random.Next(characterList.Count);
            }

            currentTarget = characterList[targetIndex];
        }
    }

    /// <summary>
    /// Handles the logic for updating controls based on the targetting method picked
    /// </summary>
    /// <param name="gameTime"></param>
    private void UpdateMovement(GameTime gameTime)
    {
        Reset();
        GetNewMovementPath(false);
        
        //Handle situations where AI character is stuck
        if (stuckTime > 200f / activenessValue)
        {
            //Start trying to get out
            DoMaxJump();

            if (Game1.random.NextDouble() < 0.5)
            {
                DoMoveLeft = true;
            }
            else
            {
                DoMoveRight = true;
            }

            GetNewMovementPath(false);
        }

        //Track if we are making progress
        Vector2 currentPos = currentCharacter.collider.Position;

        if (lastPos.X == currentPos.X)
        {
            //We didn't move
            stuckTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

        }
        else
        {
            //Reset
            stuckTime = 0;
        }

        lastPos = currentPos;

        float threshold = 2f;

        //If the next point is similar to our current position, get a new one
        //This is important for the AI to continue as normal otherwise the AI will jitter on a tile OR stop at tiles
        while (Vector2.Distance(currentPos, nextPosition) < threshold)
        {
            if (!GetNextPosition())
                break;
        }

        float xDif = Math.Abs(currentPos.X - nextPosition.X);
        float yDif = Math.Abs(currentPos.Y - nextPosition.Y);

        if (xDif > 1)
        {
            if (currentPos.X < nextPosition.X)
            {
                DoMoveRight = true;
                moveVector.X = 1;
            }
            else
            {
                DoMoveLeft = true;
                moveVector.X = -1;
            }
        }
        if (yDif > 0.5f)
        {
            if (currentPos.Y < nextPosition.Y)
            {
                DoMaxJump();
            }

            //Drop doen
            else if (currentPos.Y - 2f > nextPosition.Y
                && timeSinceLastJump > timeBetweenJumps)
            {
                DoMoveDown = true;
            }
        }

        //Apply the jump
        if (timeToJump > 0)
        {
            DoJump = true;
        }
    }

    public void DoMaxJump()
    {
        if (timeToJump < 0 && timeSinceLastJump > timeBetweenJumps)
        {
            timeToJump = 1.0f;
            timeSinceLastJump = 0;
        }
    }
    
    /// <summary>
    /// Updates whether or not the Vector2 attackVector is updated or not
    /// If updated to match the character's attackVector - ideally shoot into closed chambers
    /// If updated to shoot with a tracking method - this will allow the AI to track targets continuously
    /// </summary>
    /// <param name="gameTime"></param>
    private void UpdateAttack(GameTime gameTime)
    {
        /// This if statement is to give certain characters more skill in leading thier shots compared to others.
        /// It operates by stopping the attackVector from updating every frame, effectively preventing the user from tracking
        /// at 100%.
        /// 
        /// If targetingAffected = false, they will update every frame with a random offset (angleVariance) to simulate a bad targeter.
        if (!targetingAffected)
        {
            //Find the angle between the character and the target
            attackAngle = (float)Math.Atan2(currentTarget.collider.Position.X - currentCharacter.collider.Position.X, currentTarget.collider.Position.Y - currentCharacter.collider.Position.Y);
            
            //Find an angle variance based on difficulty
            angleVariance = ((float)(Game1.random.NextDouble() * ((5.0f - (difficulty * 5.0f) % 5.0f) / 100f)) * ((float)Math.Pow(-1, Game1.random.Next())));
            
            //Find the final attack vector, for tracking methods gradually move the attack vector towards this one.
            finalAttackVector = new Vector2((float)Math.Sin(attackAngle + angleVariance), (float)Math.Cos(attackAngle + angleVariance));
            
            //Roll for a tracking method when the seconds of the game clock read 30.
            if (gameTime.TotalGameTime.Seconds == 30)
            {
                isTrackingMethodInstant = Game1.random.Next(100) > 75;
            }
            
            //Instant tracking - make it update the attack vector immediately to the final one.
            if (isTrackingMethodInstant)
            {
                attackVector = new Vector2((float)Math.Sin(attackAngle + angleVariance), (float)Math.Cos(attackAngle + angleVariance));
                isTrackingMethodInstant = false;
                return;
            }
            
            //Gradual Updating
            float tempIncrementation = (float)gameTime.ElapsedGameTime.TotalSeconds / difficulty;

            if (attackVector.X < finalAttackVector.X)
            {
                //The look direction is to the left so increment it up the the hypothetical look point.
                attackVector.X += tempIncrementation;
            }
            else
            {
                //else move it to the right.
                attackVector.X -= tempIncrementation;
            }

            if (attackVector.Y < finalAttackVector.Y)
            {
                //If its below, move it up
                attackVector.Y += tempIncrementation;
            }
            else
            {
                //if its above, move it down.
                attackVector.Y -= tempIncrementation;
            }
        }
    }

    /// <summary>
    /// This refers to the attacking method and leading shots.
    /// </summary>
    public void AttackTarget()
    {
        // check of attack duration is over
        if (attackDuration <= TimeSpan.Zero)
        {
            // check if players are on the same team
            if (currentCharacter.team == 0 || currentCharacter.team != currentTarget.team)
            {
                //target is not block bby anything else
                if (TargetNotBlocked())
                {
                    //Perform leadingshots based on probablility
                    if (random >= leadingShotsFrequency && currentNumProjectiles < maxNumProjectiles)
                    {
                        attackDuration = TimeSpan.FromSeconds(attackRate);
                        DoAttack = true;
                        currentNumProjectiles += 1;
                        if (currentNumProjectiles >= maxNumProjectiles)
                        {
                            projectileDeductionTime = TimeSpan.FromSeconds(timeToResumeFiring);
                        }
                    }
                    else
                    {
                        LeadShot();
                    }
                }
                else if (random < bounceFrequency)
                {
                    BounceAttack();
                }
            }
        }
    }
    /// <summary>
    /// test if the target enemy is blocked by things other than characters
    /// </summary>
    /// <returns></returns>
    private bool TargetNotBlocked()
    {
        if ((currentCharacter.collider.Position - currentTarget.collider.Position).LengthSquared() > 0)
        {
            getRayCastDistance(currentTarget.collider.Position);
            if (this.rayDistance <= this.curDistance + 3 && this.rayDistance >= this.curDistance - 3 && curDistance >= minDistanceToShoot)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// test if the target enemy with leadingshot is blocked by things other than characters
    /// </summary>
    /// <param name="targetPosition"></param>
    private void getRayCastDistance(Vector2 targetPosition)
    {
        //Perform raycast to target in order to check if there is an obstacle in between. 
        hitAny = false;
        // A ray that hits nothing reaches the target.
        point = targetPosition;
        normal = Vector2.Zero;
        world.RayCast((f, p, n, fr) =>
        {
            Body body = f.Body;

            //Make sure the body is not null
            if (body.UserData != null)
            {
                int tag = (int)body.UserData;
                if (tag == 0)
                    return -1.0f;
            }

            hitAny = true;
            point = p;
            normal = n;
            return 0.0f;

        }, currentCharacter.collider.Position, targetPosition);

        //Calculate the distance between the point of contact with another object and the target position.
        rayDistance = Vector2.Distance(currentCharacter.collider.Position, point);
        curDistance = Vector2.Distance(currentCharacter.collider.Position, targetPosition);
    }
    /// <summary>
    /// test if the target enemy is blocked by things other than characters
    /// *** USED FOR GETTING CURDISTANCE***
    /// </summary>
    /// <param name="sourcePosition"></param>
    /// <param name="targetPosition"></param>
    public void getRayCastDistance(Vector2 sourcePosition, Vector2 targetPosition)
    {
        //Perform raycast to target in order to check if there is an obstacle in between. 
        hitAny = false;
        // A ray that hits nothing reaches the target.
        point = targetPosition;
        normal = Vector2.Zero;

        world.RayCast((f, p, n, fr) =>
        {
            Body body = f.Body;

            //Make sure the body is not null
            if (body.UserData != null)
            {
                int tag = (int)body.UserData;
                if (tag == 0)
                    return -1.0f;
            }

            hitAny = true;
            point = p;
            normal = n;
            return 0.0f;

        }, sourcePosition, targetPosition);

        //Calculate the distance between the point of contact with another object and the target position.
        rayDistance = Vector2.Distance(sourcePosition, point);
        curDistance = Vector2.Distance(sourcePosition, targetPosition);
        if (targetingAffected)
        {
            DebugLog.WriteLine(rayDistance + " " + curDistance);
        }
    }

    private void LeadShot()
    {
        Vector2 velocity = currentTarget.collider.Velocity;
        Vector2 leadPosition = new Vector2(currentTarget.collider.Position.X + (velocity.X * leadingShotsNum), currentTarget.collider.Position.Y + (velocity.Y * leadingShotsNum));
        attackAngle = (float)Math.Atan2(leadPosition.X - currentCharacter.collider.Position.X, leadPosition.Y - currentCharacter.collider.Position.Y);
        attackVector = new Vector2((float)Math.Sin(attackAngle), (float)Math.Cos(attackAngle));
        getRayCastDistance(leadPosition);
        if (this.rayDistance <= this.curDistance + 3 && this.rayDistance >= this.curDistance - 3)
        {
            attackDuration = TimeSpan.FromSeconds(attackRate);
            DoAttack = true;
        }
    }
    private void BounceAttack()
    {
        Vector2 wallToRayCast;
        if (currentTarget.collider.Position.X < currentCharacter.collider.Position.X)
        {
            wallToRayCast = new Vector2(currentCharacter.collider.Position.X - minWallDistance, currentCharacter.collider.Position.Y);
            getRayCastDistance(new Vector2(currentCharacter.collider.Position.X - 3, currentCharacter.collider.Position.Y), wallToRayCast);
            DebugLog.WriteLine("LEFT rayDistance: " + rayDistance + " curDistance:" + curDistance);
            if (rayDistance >= curDistance)
            {
                if (currentTarget.collider.Position.Y > currentCharacter.collider.Position.Y)
                {
                    attackVector = new Vector2(currentCharacter.collider.Position.X - minWallDistance, currentCharacter.collider.Position.Y + minWallDistance / 2);
                    PerformAttack();
                }
                else if (currentTarget.collider.Position.Y < currentCharacter.collider.Position.Y)
                {
                    attackVector = new Vector2(currentCharacter.collider.Position.X - minWallDistance, currentCharacter.collider.Position.Y - minWallDistance / 2);
                    PerformAttack();
                }
            }
        }
        else if (currentTarget.collider.Position.X > currentCharacter.collider.Position.X)
        {
            wallToRayCast = new Vector2(currentCharacter.collider.Position.X + minWallDistance, currentCharacter.collider.Position.Y);
            getRayCastDistance(new Vector2(currentCharacter.collider.Position.X + 3, currentCharacter.collider.Position.Y), wallToRayCast);
            DebugLog.WriteLine("RIGHT rayDistance: " + rayDistance + " curDistance:" + curDistance);
            if (rayDistance >= curDistance)
            {
                if (currentTarget.collider.Position.Y > currentCharacter.collider.Position.Y)
                {
                    attackVector = new Vector2(currentCharacter.collider.Position.X + minWallDistance, currentCharacter.collider.Position.Y + minWallDistance / 2);
                    PerformAttack();
                }
                else if (currentTarget.collider.Position.Y < currentCharacter.collider.Position.Y)
                {
                    attackVector = new Vector2(currentCharacter.collider.Position.X + minWallDistance, currentCharacter.collider.Position.Y - minWallDistance / 2);
                    PerformAttack();
                }
            }
        }

        
    }
    public void PerformAttack()
    {
        float tempAngle = (float)Math.Atan2(attackVector.X - currentCharacter.collider.Position.X, attackVector.Y - currentCharacter.collider.Position.Y);
        attackVector = new Vector2((float)Math.Sin(tempAngle), (float)Math.Cos(tempAngle));
        attackDuration = TimeSpan.FromSeconds(attackRate);
        DoAttack = true;
        DebugLog.WriteLine("Performing bounce attack.");
    }

    public void UpdateDodgeOrShield(GameTime gameTime)
    {
        foreach (AbstractProjectile currProj in levelManager.projectileManager.projectiles)
        {
            if (Math.Abs(Vector2.Distance(currProj.collider.Position, currentCharacter.collider.Position)) < shieldReactionSpeed * 20)
            {
                if (!currentCharacter.shieldBroken
                    && (random < shieldFrequency || currProj is ExplosionProjectile))
                {
                    if (((currProj.collider.Position.X > currentCharacter.collider.Position.X && currProj.collider.Velocity.X < 0) ||
                        (currProj.collider.Position.X < currentCharacter.collider.Position.X && currProj.collider.Velocity.X > 0)) &&
                        ((currProj.collider.Position.Y > currentCharacter.collider.Position.Y && currProj.collider.Velocity.Y < 0) ||
                        (currProj.collider.Position.Y < currentCharacter.collider.Position.Y && currProj.collider.Velocity.Y > 0)))
                    {
                        //character with shield: DoBlock
                        DoBlock = true;

                        break;
                    }
                }
                else
                {
                    //without shield: DoDodge
                    DodgeAttack(currProj);
                }
            }
            else if (Math.Abs(Vector2.Distance(currProj.collider.Position, currentCharacter.collider.Position)) < dodgeReactionSpeed * 40)
            {
                DodgeAttack(currProj);
            }
        }
    }

    public void DodgeAttack(AbstractProjectile projectile)
    {
        //DodgeAttack
        if (projectile.collider.Velocity.Y < 0 && projectile.collider.Position.Y > currentCharacter.collider.Position.Y)
        {
            if (random > 0.5)
            {
                DoMoveLeft = true;
                DoMoveRight = false;
            }
            else
            {
                DoMoveRight = true;
                DoMoveLeft = false;
            }
        }
        else if (projectile.collider.Velocity.Y > 0 && projectile.collider.Position.Y > currentCharacter.collider.Position.Y)
        {
            DoMaxJump();

            if (random > 0.5)
            {
                DoMoveLeft = true;
                DoMoveRight = false;
            }
            else
            {
                DoMoveRight = true;
                DoMoveLeft = false;
            }
        }
        else
        {
            DoMaxJump();
            
            if (random > 0.5)
            {
                DoMoveLeft = true;
                DoMoveRight = false;
            }
            else
            {
                DoMoveRight = true;
                DoMoveLeft = false;
            }
        }
    }

    public void UpdateAugment()
    {
        if (random < augmentationFrequency && augmentationUpdateInterval <= TimeSpan.Zero)
        {
            UseAugment();
            augmentationUpdateInterval = TimeSpan.FromSeconds(augmentationTimeSpan);
        }
    }

    public virtual void UseAugment()
    {
        if (currentCharacter.LastProjectileExists && currentCharacter.AugmentCooldown() >= 1)
        {
            DoAugment = true;
        }
    }

    public void SetAIGrid(List<Platform> platforms, bool isGridSet)
    {
        if (!isGridSet)
        {
            pathfinder.GenerateGrid(platforms);
        }
        if (currentTarget != null)
        {
            GetNewMovementPath(true);
        }
    }

     void GetNewMovementPath(bool force)
     {
        if (force || timeUntilPathfindingUpdate <= 0)
        {
            timeUntilPathfindingUpdate = timeBetweenPathfinding;
            currentPath = pathfinder.GetPath(currentCharacter.collider.Center, currentTarget.collider.Center, (int)currentIndex % 3);

            // The path was searched from where we stood at the last update: resume just past its nearest point
            float nearest = float.MaxValue;
            while (GetNextPosition() && Vector2.Distance(currentCharacter.collider.Center, nextPosition) < nearest)
                nearest = Vector2.Distance(currentCharacter.collider.Center, nextPosition);
        }
    }

    bool GetNextPosition()
    {
        if (currentPath != null && currentPath.Count > 0)
        {
            int index = currentPath.Count - 1;

            nextPosition = currentPath[index];
            currentPath.RemoveAt(index);

            nextPosition = new Vector2(
                pathfinder.GetWorldXPos((int)nextPosition.X), pathfinder.GetWorldYPos((int)nextPosition.Y));

            return true;
        }


        return false;
    }
        public void setCurrentCharacter( AbstractCharacter currentCharacter)
        {
            this.currentCharacter = currentCharacter;
        }
        public void setCharacterList( List<AbstractCharacter> characterList)
        {
            this.characterList = characterList;
        }
        public void setLevelManager(LevelManager levelManager)
        {
            this.levelManager = levelManager;
        }
    }
}
