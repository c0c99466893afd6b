/*
 * Wraps a Farseer world for the game. It builds bodies for characters, projectiles and platforms
 * and tags each fixture's UserData with a collider object that the callbacks use to tell them
 * apart. Per-contact callbacks only decide whether two fixtures physically touch; projectile hits
 * are queued and handed to the LevelManager later by SerialResponses. Update runs character
 * control and shields, resets projectile speeds, steps the world, then rebuilds each character's
 * standing and pass-through lists from the fresh contacts. PreSolveHandler disables contacts so
 * characters can pass through platforms and projectiles, and DestroyCollider nulls UserData, which
 * the callbacks treat as a destroyed fixture.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Talmevik;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;

namespace Firebird
{
	class PhysicsManager
	{
		private LevelManager levelManager;
		/// <summary>
		/// Shared through a static field; each PhysicsManager that is constructed replaces it.
		/// </summary>
		public static World world;
		private List<CharacterCollider> characters;
		private List<ProjectileCollider> projectiles;
		private Shape playerShape;
		private Shape projectileShape;
		private float iceFrictionReduction;

		/// <summary>
		/// One queued projectile contact, with the projectile's fixture always stored first
		/// regardless of which side Farseer reported it on.
		/// </summary>
		private class ResponseTuple
		{
			public Fixture projectileFixture;
			public Fixture otherFixture;
			public Contact contact;

			public ResponseTuple(Fixture projectileFixture, Fixture otherFixture, Contact contact)
			{
				this.projectileFixture = projectileFixture;
				this.otherFixture = otherFixture;
				this.contact = contact;
			}
		}
		private List<ResponseTuple> responses = new List<ResponseTuple>();

		public PhysicsManager(LevelManager lm)
		{
			levelManager = lm;
			// Gravity points along negative Y, so positive Y is up, which is why jumps set a
			// positive vertical velocity.
			world = new World(new Vector2(0, -Config.GetValue("Gravity")));
			world.ContactManager.PreSolve = PreSolveHandler;
			characters = new List<CharacterCollider>();
			projectiles = new List<ProjectileCollider>();
			
			// The character is a capsule with its origin at the feet: this rectangle spans y from
			// ColliderWidth to ColliderHeight - ColliderWidth, and GenerateCharacterCollider adds
			// circles of radius ColliderWidth/2 at both ends. With height 4 and width 1 the box
			// covers 1 to 3 and the circles cover 0 to 1 and 3 to 4.
			Vertices playerVertices = PolygonTools.CreateRectangle(AbstractCharacter.ColliderWidth / 2, AbstractCharacter.ColliderHeight / 2 - AbstractCharacter.ColliderWidth, new Vector2(0, AbstractCharacter.ColliderHeight / 2), 0);
			playerShape = new PolygonShape(playerVertices, 5);

			projectileShape = new CircleShape(0.68f, 1);

			iceFrictionReduction = Config.GetValue("IceBlockFrictionReduction");
		}

		#region responses

		private bool CharacterCollisionResponse(Fixture f1, Fixture f2, Contact contact)
		{
			// f1 is this character's own fixture. Dead characters are ignored from either side,
			// and fixtures sharing one collider never collide with each other, including the
			// shield, whose UserData is the same collider.
			if (f2.UserData is CharacterCollider && (f2.UserData as CharacterCollider).character.isDead)
				return false;
			if (f2.UserData == f1.UserData)  //No collisions with self
				return false;

			//else collide!
			return !(f1.UserData as CharacterCollider).character.isDead;
		}

		//Platform stuff
		public bool PlatformCollisionResponse(Fixture f1, Fixture f2, Contact contact)
		{
			// A disabled platform lets everything through; one-sided and pass-through rules are
			// applied separately in PreSolveHandler.
			return (f1.UserData as PlatformCollider).platform.Enabled;
		}

		private void PlatformSeparationResponse(Fixture blockFixture, Fixture otherFixture)
		{
			if (otherFixture.UserData is CharacterCollider)
			{
				PlatformCollider platformCollider = blockFixture.UserData as PlatformCollider;
				//Check if the person is still standing on it!
				CharacterCollider ccollider = otherFixture.UserData as CharacterCollider;
				// Mercy only triggers when the departing character was standing on this platform
				// during the last platforming pass.
				if (!ccollider.standing.Contains(blockFixture))
					return;

				// Walks every contact on the platform body; a contact with any character fixture
				// other than the separating one means the platform is left alone.
				var ce = blockFixture.Body.ContactList;
				while (ce != null)
				{
					if (ce.Contact.FixtureA == blockFixture)
					{
						if (ce.Contact.FixtureB.UserData is CharacterCollider)
						{
							if (ce.Contact.FixtureB != otherFixture)  //the reason for the list! Check if there are other characters on this platform
								return;
						}
					}
					else if ((ce.Contact.FixtureB == blockFixture) && (ce.Contact.FixtureA.UserData is CharacterCollider))
					{
						if (ce.Contact.FixtureA != otherFixture)
							return;
					}
					ce = ce.Next;
				}
                                                              
				//If we haven't returned early because of another critter, then...
				platformCollider.platform.TriggerMercy();
			}
		}

		//All fixtures involving projectiles respond positively
		private bool ProjectileCollisionResponse(Fixture projectileFixture, Fixture otherFixture, Contact contact)
		{
			//We can get here if one of the fixtures was destroyed (continuous responses)
			if (projectileFixture.UserData == null || otherFixture.UserData == null)
				return false;

            // The contact is queued before any filtering, so hits with dead or passing characters
            // are queued too; SerialResponses repeats those checks before calling the level
            // manager.
            responses.Add(new ResponseTuple(projectileFixture, otherFixture, contact));

			ProjectileCollider projectileCollider = projectileFixture.UserData as ProjectileCollider;
            AbstractProjectile projectile = projectileCollider.projectile;

            //Determine which entities collided

           if (otherFixture.UserData is ProjectileCollider)
		   {
		   }
		   else if (otherFixture.UserData is CharacterCollider)
		   {
				CharacterCollider characterCollider = otherFixture.UserData as CharacterCollider;
				if (characterCollider.character.isDead)
					return false;

				//Don't collide with any platforms attached to this character's boots
				if (characterCollider.passing.Contains(projectileFixture))
					return false;
		   }
		   else if (otherFixture.UserData is PlatformCollider)
		   {
				PlatformCollider platformCollider = otherFixture.UserData as PlatformCollider;
				return (platformCollider.platform.Enabled && platformCollider.platform.SpellCollidable && !(projectile is ExplosionProjectile));
		   }

           // Explosions never bounce physically off anything but are still queued for
           // SerialResponses; other projectiles physically collide with projectiles, live
           // non-passing characters and non-platform fixtures.
           return !(projectile is ExplosionProjectile);
		}

		/// <summary>
		/// Drains the queue built by ProjectileCollisionResponse during the world step; a fixture
		/// destroyed after its contact was queued has null UserData and is skipped.
		/// </summary>
		public void SerialResponses()
		{
			foreach (ResponseTuple response in responses)
			{
				Fixture projectileFixture = response.projectileFixture;
				Fixture otherFixture = response.otherFixture;

				//Check that there was no fixture destruction
				if (projectileFixture.UserData != null && otherFixture.UserData != null)
				{
					AbstractProjectile proj = (projectileFixture.UserData as ProjectileCollider).projectile;

					if (otherFixture.UserData is ProjectileCollider)
					{
						ProjectileCollider other = otherFixture.UserData as ProjectileCollider;
						levelManager.HandleProjectileProjectileCollision(other.projectile, proj);
					}
					else if (otherFixture.UserData is CharacterCollider)
					{
						CharacterCollider otherChar = otherFixture.UserData as CharacterCollider;
						if (!otherChar.character.isDead && !otherChar.passing.Contains(projectileFixture))
						{
							// Any projectile contact with a character who currently has a shield
							// fixture goes to the shield handler, whether it touched the shield or
							// the body.
							if (otherChar.shield != null)
							{
								levelManager.HandleShieldProjectileCollision(otherChar.character, proj);
							}
							else
							{
								levelManager.HandleCharacterProjectileCollision(otherChar.character, proj);
							}
						}
					}
					else if (otherFixture.UserData is PlatformCollider)
					{
						PlatformCollider platformCollider = otherFixture.UserData as PlatformCollider;
						if (platformCollider.platform.Enabled && platformCollider.platform.SpellCollidable)
		                {
		                    levelManager.HandleProjectilePlatformCollision(proj, platformCollider.platform);
		                }
					}
				}
			}
			// Cleared after processing, so each queued entry is handled once.
			responses.Clear();
		}

		#endregion

		#region generation and setup

		public CharacterCollider GenerateCharacterCollider(AbstractCharacter c)
		{
			Body b = BodyFactory.CreateBody(world);
			b.BodyType = BodyType.Dynamic;
			b.FixedRotation = true;  //So guy can't roll
			b.SleepingAllowed = false;//To allow wake on handle input... NOTE: thus why you need one frame delay
			Fixture fixture;
			float radius = AbstractCharacter.ColliderWidth / 2;
			//Making a multishape
			//So the physics has a very roundabout setup
			b.CreateFixture(playerShape);
			CircleShape shape = new CircleShape(radius, 1);
			shape.Position = new Vector2(0, AbstractCharacter.ColliderHeight - radius);
			b.CreateFixture(shape);
			CircleShape shape2 = new CircleShape(radius, 1);
			shape2.Position = new Vector2(0, radius);
			fixture = b.CreateFixture(shape2);
			CharacterCollider collider = new CharacterCollider(fixture, c, c.ShieldRadius);
			characters.Add(collider);
			foreach (Fixture f in b.FixtureList)
			{
				//So he can stand on platforms
				f.OnCollision += CharacterCollisionResponse;
				f.Friction = 0f;  //Can't utilize friction besides ice, so we just set it here
				f.UserData = collider;     //Set the userdata as character collider
			}
			return collider;
		}

		public ProjectileCollider GenerateProjectileCollider(AbstractProjectile p)
		{
			Body fb = BodyFactory.CreateBody(world);
			fb.BodyType = BodyType.Dynamic;
			// Projectiles fly straight without gravity, and IsBullet enables continuous collision
			// for this fast-moving body.
			fb.IgnoreGravity = true;
			fb.FixedRotation = true;
			fb.IsBullet = true;
			// Radius comes from the projectile itself, and density is zero.
			Fixture fixture = fb.CreateFixture(new CircleShape(p.Radius, 0));
			fixture.OnCollision += ProjectileCollisionResponse;
			ProjectileCollider projectileCollider = new ProjectileCollider(fixture, p);
			fixture.UserData = projectileCollider;
			fixture.Restitution = 1f;  //Projectiles reflect at the same velocity
			fixture.Friction = 0f;
			projectiles.Add(projectileCollider);
			return projectileCollider;
		}

		public PlatformCollider GeneratePlatformCollider(Platform p, float width, float height)
		{
			Body platformBody = BodyFactory.CreateBody(world);
			platformBody.IsStatic = true;
			platformBody.BodyType = BodyType.Static;
			Fixture platformFixture;

			//Use one-sided platform or double-sided platform depending on type
			if (p.OneSided)
			{
				// A one-sided platform is only an edge along its top face, at y = height/2
				// relative to the body centre; otherwise a full box of the given size is used.
				Vector2 leftPoint = new Vector2(-width / 2, height/2);
				Vector2 rightPoint = new Vector2(width/2, height/2);
				platformFixture = platformBody.CreateFixture(new EdgeShape(leftPoint, rightPoint));
			}
			else
			{

				Vertices platformVertices = PolygonTools.CreateRectangle(width / 2, height / 2);
				platformFixture = platformBody.CreateFixture(new PolygonShape(platformVertices, 1));
			}
			platformFixture.Friction = p.Icy ? 0.25f : 0.85f;
			platformFixture.Restitution = 0;

			platformFixture.OnCollision += PlatformCollisionResponse;
			platformFixture.OnSeparation += PlatformSeparationResponse;
			PlatformCollider platformCollider = new PlatformCollider(platformFixture, p, width, height);
			// The platform body has only the one fixture, so this loop tags just platformFixture.
			foreach (Fixture f in platformFixture.Body.FixtureList)
			{
				f.UserData = platformCollider;
			}
			return platformCollider;
		}

		public void DestroyCollider(Collider collider)
		{
			Fixture fixture = collider.fixture;
			if (fixture.UserData == null)  //Already destroyed!
				return;
			fixture.UserData = null;  //Lazy removal
			world.RemoveBody(fixture.Body);

			// Removing a platform also drops it from every character's pass-through list.
			if (collider is PlatformCollider)
			{
				foreach (CharacterCollider c in characters)
				{
					c.passing.Remove(fixture);
				}
			}
			else if (collider is CharacterCollider)
			{
				characters.Remove(collider as CharacterCollider);
			}
			else if (collider is ProjectileCollider)
			{
				projectiles.Remove(collider as ProjectileCollider);
			}
		}
		#endregion

		#region updates

		public void Update(float dt)
		{
			int t = FpsCounter.StartProfile(Color.Yellow, "Physics", ProfileType.DRAW);

			//First update controls
			foreach (CharacterCollider collider in characters)
			{
				UpdateCharacter(collider, dt);
			}

            //Must maintain constant speed for projectiles, they lose velocity upon bounce
            foreach (ProjectileCollider projCollider in projectiles)
            {
                // Zero velocity is skipped because normalizing a zero vector yields NaN; otherwise
                // direction is kept and magnitude reset, e.g. (3, 4) with CurrentSpeed 10 becomes
                // (6, 8).
                if (projCollider.Velocity != Vector2.Zero)
                {
                    projCollider.Velocity = Vector2.Normalize(projCollider.Velocity) * projCollider.projectile.CurrentSpeed;
                }
            }

			//Then step the world
			world.Step(dt);

			//Now platform colliders
			foreach (CharacterCollider collider in characters)
			{
				UpdatePlatforming(collider, dt);
			}

			FpsCounter.EndProfile(t);
		}

		/// <summary>
		///  Handles shield, jumping, and platform passthrough
		/// </summary>
		private void UpdateCharacter(CharacterCollider cc, float dt)
		{
			//Update the physics shield
			if (!cc.character.isDead && !cc.character.shieldBroken && cc.character.isBlocking)
			{
				if (cc.character.isBlocking && cc.shield != null)
				{
					cc.shield.Body.Position = cc.Position + new Vector2(0, cc.shieldRadius / 2);
				}
				else if (cc.character.isBlocking && cc.shield == null)
				{
					Body shieldBody = BodyFactory.CreateBody(world);
					shieldBody.BodyType = BodyType.Static;
					cc.shield = shieldBody.CreateFixture(new CircleShape(cc.shieldRadius, 1));
					cc.shield.Body.Position = cc.Position + new Vector2(0, cc.shieldRadius / 2);
					cc.shield.UserData = cc;
				}
			}
			else if (cc.shield != null)
			{
				world.RemoveBody(cc.shield.Body);
				cc.shield = null;
			}

			//Update Jumping
			if (cc.jumpState == CharacterCollider.JumpState.Jumping)
			{
				// While jumpDuration remains, vertical velocity is overwritten each frame rather
				// than added to, and scaled by the tag's DefenseVelocityMultiplier while blocking.
				if (cc.jumpDuration > 0)
				{
					Body b = cc.fixture.Body;
					float velocity = cc.character.JumpVelocity;
					velocity *= cc.character.isBlocking ? Config.GetValue(cc.character.tag + "DefenseVelocityMultiplier") : 1;//Increase or decrease jump if defending
					b.LinearVelocity = new Vector2(b.LinearVelocity.X, velocity);
					cc.jumpDuration -= dt;
				}
				else
				{
					cc.jumpState = CharacterCollider.JumpState.Cooldown;
				}
				cc.jumpState = CharacterCollider.JumpState.JumpingInput;  //So we can charge up a jump during jump animation
			}
			else if (cc.jumpState == CharacterCollider.JumpState.JumpingInput)
			{
				cc.jumpState = CharacterCollider.JumpState.Ready;
			}
			else if (cc.jumpState == CharacterCollider.JumpState.Cooldown)
			{
				cc.jumpState = CharacterCollider.JumpState.CooldownInput;  //So we can charge up a jump during cooldown
			}
			else if (cc.jumpState == CharacterCollider.JumpState.CooldownInput)
			{
				cc.jumpState = CharacterCollider.JumpState.Ready;
			}


			//Implementation of fake gravity on characters to accomplish the following:
			//  Players can drop through platforms with controlled descent rather than free fall
			//	Players cannot platform through anything besides platforms
			if (!cc.IsStanding && cc.fixture.Body.LinearVelocity.Y > 0 &&
				cc.jumpState != CharacterCollider.JumpState.JumpingInput) //ignore if jut jumped
			{
				float vy = cc.fixture.Body.LinearVelocity.Y - Config.GetValue("Gravity") * dt;
				if (vy < 0)
				{
					vy = 0;
				}
				cc.fixture.Body.LinearVelocity = new Vector2(cc.fixture.Body.LinearVelocity.X, vy);
			}
		}

		private void UpdatePlatforming(CharacterCollider cc, float dt)
		{
			// standing is rebuilt from scratch. passing and passed swap, so fixtures that
			// PreSolveHandler marked as passed during this step become the pass-through set for
			// the next one, and anything not touched again drops out.
			cc.standing = new List<Fixture>();
			List<Fixture> temp = cc.passing;
			cc.passing = cc.passed;
			cc.passed = temp;
			cc.passed.Clear();

            ContactEdge contact = cc.fixture.Body.ContactList;
            while (contact != null)
            {
                Contact c = contact.Contact;
                Vector2 normal = c.Manifold.LocalNormal;
                Fixture other;
                if (c.FixtureA == cc.fixture)
                    other = c.FixtureB;
                else
                    other = c.FixtureA;

				//Have to check if standing AND passing because both fixtures might be sensed during a collision event
				//So we'll just add to both, but only the standing will have significance if both are triggered
				if (c.Enabled && other.UserData is PlatformCollider && !cc.passed.Contains(other))
				{
                    // An enabled platform contact whose manifold local normal has a non-negative Y
                    // counts as standing.
                    if (normal.Y >= 0)
					{
						cc.standing.Add(other);
					}
                }
                contact = contact.Next;
            }

            if (cc.IsStanding)
            {
                //Cap max ground speed
                cc.Velocity = new Vector2(Math.Min(cc.character.MaxGroundSpeed, cc.Velocity.X), cc.Velocity.Y);
                cc.Velocity = new Vector2(Math.Max(-cc.character.MaxGroundSpeed, cc.Velocity.X), cc.Velocity.Y);

                //apply friction when standing and not on a sloped platform
                if (!cc.movedSideways)
                {
                    // Friction is applied by hand: with GroundAcceleration 30 and dt 0.02, dec is
                    // 0.6, so 2 drops to 1.4 and 0.4 snaps to 0. The first standing platform
                    // decides ice, which divides dec by iceFrictionReduction.
                    int dir = Math.Sign(cc.Velocity.X);
                    float frictionScale = (cc.standing[0].UserData as PlatformCollider).platform.Icy ? 1 / iceFrictionReduction : 1;
                    float dec = cc.character.GroundAcceleration * dt * frictionScale;
                    if (cc.Velocity.X * dir > dec) //Decceleration step
                    {
                        cc.Velocity = new Vector2(cc.Velocity.X - (dec * dir), cc.Velocity.Y);
                    }
                    else  //Stop
                    {
                        cc.Velocity = new Vector2(0, cc.Velocity.Y);
                    }
                }
            }
			// Cleared every pass, so friction is skipped only on steps where movedSideways was set
			// again beforehand.
			cc.movedSideways = false;
		}

		public List<AbstractCharacter> IntersectCharactersInRadius(Vector2 position, float radius)
		{
			// Tests each living character's rectangle fixture against a circle at position with
			// identity rotation; any manifold point counts as a hit.
			List<AbstractCharacter> list = new List<AbstractCharacter>();

			Manifold manifold = new Manifold();
			CircleShape circle = new CircleShape(radius, 0);

			Mat22 m = new Mat22(1, 0, 0, 1);
			Transform t2 = new Transform(ref position, ref m);
			Transform t1;
			foreach (CharacterCollider c in characters)
			{
				if (!c.character.isDead)
				{
					Fixture fixture = c.fixture.Body.FixtureList[0];
					c.fixture.Body.GetTransform(out t1);

					FarseerPhysics.Collision.Collision.CollidePolygonAndCircle(ref manifold, fixture.Shape as PolygonShape, ref t1, circle, ref t2);
					if (manifold.PointCount > 0)
					{
						list.Add(c.character);
					}
				}
			}
			return list;
		}

		private void PreSolveHandler(Contact contact, ref Manifold oldManifold)
		{
			// Either fixture may be the character or the platform, so each side is checked and the
			// matching collider taken from whichever holds it.
			CharacterCollider characterCollider = null;
			PlatformCollider platformCollider = null;
			if (contact.FixtureA.UserData is CharacterCollider)
			{
				characterCollider = contact.FixtureA.UserData as CharacterCollider;
			}
			else if (contact.FixtureA.UserData is PlatformCollider)
			{
				platformCollider = contact.FixtureA.UserData as PlatformCollider;
			}
			if (contact.FixtureB.UserData is CharacterCollider)
			{
				characterCollider = contact.FixtureB.UserData as CharacterCollider;
			}
			else if (contact.FixtureB.UserData is PlatformCollider)
			{
				platformCollider = contact.FixtureB.UserData as PlatformCollider;
			}

			//Don't destroy projectiles that are passing through a character
			if (contact.FixtureA.UserData is ProjectileCollider || contact.FixtureB.UserData is ProjectileCollider)
			{
				// A projectile already in the character's passing list keeps passing through;
				// recording it in passed carries it over the next list swap.
				if (contact.FixtureA.UserData is ProjectileCollider && contact.FixtureB.UserData is CharacterCollider &&
					characterCollider != null && characterCollider.passing.Contains(contact.FixtureA))
				{
					contact.Enabled = false;
					characterCollider.passed.Add(contact.FixtureA);
				}
				else if (contact.FixtureB.UserData is ProjectileCollider && contact.FixtureA.UserData is CharacterCollider &&
					characterCollider != null && characterCollider.passing.Contains(contact.FixtureB))
				{
					contact.Enabled = false;
					characterCollider.passed.Add(contact.FixtureB);
				}
			}

			if (characterCollider != null && platformCollider != null)
			{
				// Disabled or non-player-collidable platforms never stop characters.
				if (platformCollider.platform.PlayerCollidable && platformCollider.platform.Enabled)
				{
					// A platform the character was already passing through stays disabled for as
					// long as the contact keeps being presolved.
					if (platformCollider.platform.PlayerCollidable && characterCollider.passing.Contains(platformCollider.fixture))
					{
						contact.Enabled = false;
						characterCollider.passed.Add(platformCollider.fixture);
						return;
					}
					
					// One-sided platforms let a character pass whose origin is below the
					// platform's top face minus 0.05. With platform Position.Y 10 and Height 1 the
					// threshold is 10.45, so a character at 10.3 passes and one at 10.5 lands.
					if (platformCollider.platform.PlayerCollidable && platformCollider.platform.OneSided &&
						characterCollider.Position.Y < platformCollider.Position.Y + platformCollider.Height/2 - 0.05f)
					{
						characterCollider.passed.Add(platformCollider.fixture);
						contact.Enabled = false;
					}
				}
				else
				{
					contact.Enabled = false;
				}

			}
		}
		#endregion
	}
}
