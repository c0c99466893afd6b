/*
 * Keeps every fighter of a match in one static list and drives their input, update, animation and
 * drawing, and decides when a round or survival match ends. Update first exchanges network state
 * when a session exists. It then updates fighters whose round is still on and counts the living.
 * Finally it either ends the game through the level manager in survival, or flags every fighter
 * round-over and raises RoundIsOver in deathmatch. The list and AiCount are static, so
 * constructing a manager replaces what the static helpers getPlayer and RemoveCharacter see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Firebird
{
    class CharacterManager
    {
        public LevelManager levelManager;
        /// <summary>
        /// Static and shared by every manager instance; the constructor replaces it, so only the
        /// latest match's fighters are reachable through it.
        /// </summary>
        public static List<AbstractCharacter> characters;
        public static int AiCount;//keeps track of how many characters there are that are being controlled by an AI
        public static string[] characterNames = new string[] { "Nox", "Vitreus", "Caleo", "Tera" };

        public delegate void GameOverEvent(int playerIndex);
        /// <summary>
        /// Handlers added through RoundIsOver are combined into roundIsOver, which Update invokes
        /// directly with the round result.
        /// </summary>
        private event GameOverEvent roundIsOver;//get or set our Round is Over event holder
        public event GameOverEvent RoundIsOver { add { roundIsOver = (GameOverEvent) Delegate.Combine(roundIsOver, value); } remove { roundIsOver = (GameOverEvent)Delegate.Remove(roundIsOver, value); } }

        public GameType gametype;

        public bool friendlyFire;
        /// <summary>
        /// Takes a zero-based player number: 0 is red and 3 is yellow, and anything outside 0–3
        /// gets white.
        /// </summary>
        public static Color PlayerColor(int playerIndex)
        {
            switch (playerIndex)
            {
                case 0:
                    return Color.Red;
                case 1:
                    return Color.Blue;
                case 2:
                    return Color.Green;
                case 3:
                    return Color.Yellow;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Unlike PlayerColor this is one-based: team 1 is red and team 4 yellow, and team 0 or any
        /// other number gets white.
        /// </summary>
        public static Color TeamColor(int teamNum)
        {
            switch (teamNum)
            {
                case 1:
                    return Color.Red;
                case 2:
                    return Color.Blue;
                case 3:
                    return Color.Green;
                case 4:
                    return Color.Yellow;
                default:
                    return Color.White;
            }
        }

        public int CharacterCount
        {
            get
            {
                return characters.Count;
            }
        }

        public bool IsAllReady
        {
            get
            {
                // Starts true, so an empty list or a list of only AI fighters counts as all ready;
                // AI fighters never hold the round back.
                bool isAllReady = true;

                foreach (AbstractCharacter character in characters)
                {
                    //if at least one palyer is not ready and it is not the ai
                    if (character.isReadyForNextRound == false && !(character.ControlMethod is AIControl))
                    {
                        isAllReady = false;
                        break;
                    }
                }

                return isAllReady;
            }
        }

        public CharacterManager(LevelManager levelManagerReference, Firebird.GameScreens.MatchOptions options, GameType game)
        {
            levelManager = levelManagerReference;
            friendlyFire = options.FriendlyFireOn;
            // Assigning a fresh static list drops any fighters left from an earlier manager.
            characters = new List<AbstractCharacter>();
            gametype = game;
            AiCount = 0;
        }

        public void Reset()
        {
            // The fighters stay in the list, so the counter counts their AI fighters again.
            AiCount = 0;
            foreach (AbstractCharacter character in characters)
            {
                character.Reset();
                if (character.ControlMethod is AIControl) AiCount = AiCount + 1;
            }
        }

        public void AddCharacter(AbstractCharacter character, Vector2 spawnPoint)
        {
            // The fighter is spawned before it joins the list, so it is already placed when the
            // next Update reaches it.
            character.Spawn(spawnPoint);
            characters.Add(character);//add the character from the list of characters
            if (character.ControlMethod is AIControl) AiCount = AiCount + 1;
        }

        //Used by camera manager to get position of specified character (int player)
        public Vector3 GetCharacterPosition(int player)
        {

            // The argument is a position in the list, not a PlayerIndex; any negative value yields
            // the origin, and a position past the end throws from the list indexer.
            if (player > -1)
            {
                return characters[player].position;
            }
            else
            {
                return Vector3.Zero;
            }
        }
        //Used by Cinematicmode to get Tag (name) of specified character
        public string GetCharacterTag(int player)
        {

            // Same convention as GetCharacterPosition: a negative position returns an empty tag
            // instead of indexing the list.
            if (player > -1)
            {
                return characters[player].tag;
            }
            else
            {
                return "";
            }
        }

        public void SpawnCharacter(AbstractCharacter character, Vector2 spawnPoint)
        {
            // Respawn runs before Spawn so the fighter's state is restored before it is placed at
            // the new point.
            character.Respawn();
            character.Spawn(spawnPoint);
        }

        //Determine which character is able to respawn
        public AbstractCharacter characterToRespawn()
        {

            // The scan runs in list order and returns the first dead fighter whose CanRespawn
            // agrees. In survival, fighters with no lives left are skipped, so null means nobody
            // qualifies.
            foreach (AbstractCharacter character in characters)
            {
                if (character.isDead && character.CanRespawn())
                {
                    if (gametype.Equals(GameType.Survival))
                    {
                        if (character.remainingLives <= 0)
                        {
                            continue;
                        }
                    }
                    return character;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the first fighter with that PlayerIndex is removed, and the loop returns at once so
        /// indices are never shifted mid-scan.
        /// </summary>
        public static void RemoveCharacter(PlayerIndex playerIndex)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                if(characters[i].playerIndex == playerIndex)
                {
                    characters.RemoveAt(i);
                    return;
                }
            }
        }

        public string[] getResults()
        {
            // The result array always has four slots; positions beyond the fighter count stay
            // null.
            string[] results = new string[4];
            for (int i = 0; i < characters.Count; i++)
            {
                AbstractCharacter character = characters[i];
                // Hits are rebuilt from scratch on every call. Each enemy's record of being hit by
                // this fighter is summed, so a fighter hit twice by player One gives One two hits.
                character.stats.hits = 0;
                foreach (AbstractCharacter enemy in characters)
                {
                    if (!character.Equals(enemy))
                    {
                        character.stats.hits += enemy.stats.getHitsBy(character.playerIndex);
                    }

                }
                // The line starts with the one-based player number, so PlayerIndex.Two gives "2"
                // followed by the stats text for the game type.
                results[i] = ((int)character.playerIndex + 1) + character.stats.getResults(gametype);
            }
            return results;
        }

        public void HandleInput(Talmevik.InputState input)
        {
            foreach (AbstractCharacter character in characters)
            {
                character.HandleInput(input);
            }
        }


        #region Update and Draw
        public void Update(GameTime gameTime)
        {
            // The profiling handle must reach EndProfile at the end of the method, so no early
            // return may be added between them.
            int handle = Talmevik.FpsCounter.StartProfile(new Color(1.0f, 0.6f, 1.0f), "Update Characters", Talmevik.ProfileType.UPDATE);

            // handle packets recieving and sending
            if (isNetworkedGame)
                UpdateNetworkedCharacterState();

            int numAlive = 0;
            // Holds a list position, not a PlayerIndex; it stays -1 when nobody is alive.
            int last = -1;//number of the player who is alive
            for (int i = 0; i < characters.Count; i++)
            {
                AbstractCharacter character = characters[i];
                // if round is still on
                if (!character.isRoundOver) character.Update(gameTime);
                if (!character.isDead)
                {
                    numAlive++;
                    last = i;
                }
            }

            //end the game if survival mode and only one alive
            if (gametype.Equals(GameType.Survival) && numAlive <= 1)
            {
            
                int survivors = 0;//These two lines are added to keep track of the players who are still alive
                int LastPlayer = -1;
                foreach (AbstractCharacter character in characters)
                {
                    //Check if they are alive
                    if (character.remainingLives > 0)
                    {
                        survivors++;

                        //and must put up their playerIndex into LastPlayer int
                        LastPlayer = (int)character.playerIndex;
                    }
                }
                // If every fighter is out of lives, LastPlayer stays -1 and that is what setWinner
                // receives.
                if (survivors <= 1)
                {
                    //Send the player number that wins to setWinner
                    levelManager.setWinner(LastPlayer);
                    levelManager.EndGame();
                }

            }

            //end the round if deathmatch and less than 1 character alive
            if (gametype.Equals(GameType.Deathmatch))
            {
                // A deathmatch round ends once at most one of two or more fighters is alive.
                if (numAlive <= 1 && characters.Count > 1)
                {
                    // All fighters are flagged round-over together, so checking the first one
                    // stops the win from being credited, and the event raised, again on every
                    // following frame of the same round. A last of -1 (everyone dead) credits nobody.
                    bool roundWasOver = characters[0].isRoundOver;
                    if (last != -1 && !roundWasOver)
                        characters[last].stats.winRound();

                    foreach (AbstractCharacter character in characters)
                    {
                        character.isReadyForNextRound = false;
                        // Clearing ready makes IsAllReady false until players confirm again, and
                        // isRoundOver halts their updates at the top of the loop.
                        character.isRoundOver = true;
                    }
                    // The event receives the list position of the survivor, or -1 when nobody
                    // survived.
                    if (gametype.Equals(GameType.Deathmatch) && !roundWasOver) { roundIsOver(last); }

                }
                else if (numAlive == 0 && characters.Count == 1 && !characters[0].isRoundOver)
                {
                    // With only one fighter in the match, its death reports its own PlayerIndex as
                    // a number, once.
                    characters[0].isRoundOver = true;
                    roundIsOver((int)characters[0].playerIndex);
                }
            }

            Talmevik.FpsCounter.EndProfile(handle);
        }

        public void UpdateAnimation(GameTime time)
        {
            foreach (AbstractCharacter character in characters)
            {
                character.UpdateAnimation(time);
            }
        }
        #endregion

        #region Network
        /// <summary>
        /// Any live session in NetworkManager makes this a networked match.
        /// </summary>
        private bool isNetworkedGame { get { return NetworkManager.NetworkSession != null; } }

        /// <summary>
        /// Handle incoming and outgoing network packets.
        /// </summary>
        public void UpdateNetworkedCharacterState()
        {
            NetworkSession session = NetworkManager.NetworkSession;

            // Read inputs for the local gamers.
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                // Local gamers send their state and remote gamers are read, so each machine
                // publishes only its own fighter.
                UpdateCharacterState(gamer);
            }
            foreach (NetworkGamer gamer in session.RemoteGamers)
            {
                UpdateIncomingCharacterState(gamer);
                UpdateNetworkedProjectileState(gamer);
            }
        }

        private void UpdateCharacterState(LocalNetworkGamer gamer)
        {
            PacketWriter writer = NetworkManager.PacketWriter;
            // The first GamePadControl fighter in the list is taken as the local one. Its dead,
            // ready and position values are copied into the gamer's tag, which is what gets
            // serialised.
            NetworkedPlayerInGame player = gamer.Tag as NetworkedPlayerInGame;
            bool wasDead = player.IsDead;
            foreach (AbstractCharacter character in characters)
            {
                if (character.ControlMethod is GamePadControl)
                {
                    player.IsDead = character.isDead;
                    player.IsReadyForNextRound = character.isReadyForNextRound;
                    player.PlayerPos = character.collider.Position;
                    break;
                }
            }

            // The packet timer rate-limits sending; between sends the tag is still kept current
            // every frame. A change in the dead state goes out at once, ahead of the host's round
            // state in the same frame.
            if (player.IsDead != wasDead || NetworkManager.PacketTimer.IsTimeToSendPacket(PacketHeader.PlayerState))
            {
                Networking.PacketProcessor.WritePacket(PacketHeader.PlayerState, writer, player);
                gamer.SendData(writer, SendDataOptions.None);
            }
        }

        private void UpdateNetworkedProjectileState(NetworkGamer gamer)
        {
            NetworkedPlayerInGame player = gamer.Tag as NetworkedPlayerInGame;
            // Drains the whole queue, so every projectile received since the last frame is
            // replayed now.
            while (player.ProjectilePackets.Count > 0)
            {
                ProjectilePacket pp = player.ProjectilePackets.Dequeue();

                foreach (AbstractCharacter character in characters)
                {
                    if ((int)character.playerIndex == pp.playerNum)
                    {
                        // The collider is moved to the sender's shot position only for the
                        // ShootProjectile call, so the projectile starts where the remote fighter
                        // fired, and the collider is put back afterwards.
                        Vector2 originalPosition = character.collider.Position;
                        character.collider.Position = pp.position;
                        character.ShootProjectile(pp.velocity);
                        character.collider.Position = originalPosition;
                    }
                }
            }
        }

        private void UpdateIncomingCharacterState(NetworkGamer gamer)
        {
            NetworkedPlayerInGame player = gamer.Tag as NetworkedPlayerInGame;
            foreach (AbstractCharacter character in characters)
            {
                // Remote state is matched to a fighter by the NetControl's PlayerIndex. Its dead and
                // ready values overwrite the local copy, so its own machine decides its death; a
                // received position is put in once, with no blending, and the fighter walks from
                // there by its input.
                if (character.ControlMethod is NetControl && player.playerIndex == (character.ControlMethod as NetControl).PlayerIndex)
                {
                    character.isDead = player.IsDead;
                    character.isReadyForNextRound = player.IsReadyForNextRound;
                    if (player.IsPlayerStateNew)
                    {
                        character.collider.Position = player.PlayerPos;
                        player.IsPlayerStateNew = false;
                    }
                    break;
                }
            }
        }
        #endregion

        public void Draw(bool deferred)
        {
            int handle = Talmevik.FpsCounter.StartProfile(new Color(1.0f, 0.4f, 1.0f), "Draw Characters", Talmevik.ProfileType.DRAW);
            //The game will crash if we use index, as we may iterate characters while adding to them
            foreach (AbstractCharacter character in characters)
            {
                character.Draw(deferred);
            }

            Talmevik.FpsCounter.EndProfile(handle);
        }

        public AbstractProjectile CharacterShootProjectile(ProjectileType projectileType, Vector2 position, Vector2 attackVector, PlayerIndex playerIndex,int team)
        {
            // Only forwards to the level's projectile manager; the owner and team are passed along
            // for hit attribution.
            return levelManager.projectileManager.AddProjectile(projectileType, position, attackVector, playerIndex,team);
        }

        //returns character by playerIndex, null if not found
        public static AbstractCharacter getPlayer(PlayerIndex player)
        {
            // Returns the first fighter with that PlayerIndex.
            foreach (AbstractCharacter character in characters)
                if (character.playerIndex == player)
                    return character;
            return null;
        }
    }
}
