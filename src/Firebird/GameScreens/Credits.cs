using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Talmevik;
using IndependentResolutionRendering;

namespace Firebird.GameScreens
{
    class CreditStub                                    //Holds one credit entry together with its department
    {
        public string sName;

        public string sTitle;

        public Credits.Department eDepartment;

        public CreditStub(string sName, Credits.Department eDepartment)
        {
            this.sName = sName;
            this.eDepartment = eDepartment;
        }

        public CreditStub(string sName, string sTitle, Credits.Department eDepartment)      //setup a constructor that takes in a name and a title
        {
            this.sName = sName;
            this.sTitle = sTitle;
            this.eDepartment = eDepartment;
        }

        public string getCredit                         //cover for if the title doesn't exist or else the output will be filled with null pointer
        {
            get { return ((sTitle != null) ? sTitle + " - " : "") + sName; }
        }
    }

    /// <summary>
    /// A credits page for "Mage Cage".
    /// </summary>
    class Credits : GameScreen
    {
        /// <summary>
        /// Designation for the department that a credit falls into
        /// </summary>
        public enum Department
        {
            //The Alphabet Doesn't order properly, so just use integers instead of Characters
            PRODUCER = 0,
            DESIGNER = 1,
            PROGRAMMER = 2,
            ARTIST = 3,
            SOUND = 4,
            VOICE = 5,
            MISC = 6
        };

        /// <summary>
        /// The credits text, built from the list of credits.
        /// Individual credits are indented by a tab and separated by a newline.
        /// </summary>
        string credits;

        /// <summary>
        /// Used to scroll the credits
        /// </summary>
        private Vector2 m_creditStartPos;

        private float m_controllerStickY;
        public Credits()
        {
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            TransitionOnTime = TimeSpan.FromSeconds(0.5);

            List<CreditStub> creditEntries = new List<CreditStub>();            //Initalize a list for all the credits you want
            creditEntries.Add(new CreditStub("Morgan Hale", Department.PRODUCER));

            creditEntries.Add(new CreditStub("Riley Stone", "CREATIVE DIRECTOR", Department.DESIGNER));
            creditEntries.Add(new CreditStub("Drew Carver", Department.DESIGNER));
            creditEntries.Add(new CreditStub("Casey Bloom", Department.DESIGNER));

            creditEntries.Add(new CreditStub("Jordan Pike", "LEAD PROGRAMMER", Department.PROGRAMMER));
            creditEntries.Add(new CreditStub("Quinn Harlow", Department.PROGRAMMER));
            creditEntries.Add(new CreditStub("Taylor Wren", Department.PROGRAMMER));
            creditEntries.Add(new CreditStub("Avery Lynn Cole", Department.PROGRAMMER));
            creditEntries.Add(new CreditStub("Parker Dunn", Department.PROGRAMMER));
            creditEntries.Add(new CreditStub("Rowan Eads", Department.PROGRAMMER));
            creditEntries.Add(new CreditStub("Sidney Marsh", Department.PROGRAMMER));

            creditEntries.Add(new CreditStub("Blake Orton", "ENVIRONMENT and PROPS ARTIST", Department.ARTIST));
            creditEntries.Add(new CreditStub("Emery Fox", "2D ARTIST", Department.ARTIST));
            creditEntries.Add(new CreditStub("Reese Calder", "3D ENVIRONMENT ARTIST, WRITER", Department.ARTIST));
            creditEntries.Add(new CreditStub("Sage Holloway", "CHARACTER ARTIST", Department.ARTIST));
            creditEntries.Add(new CreditStub("Elliot Brandt", "CONCEPT ARTIST", Department.ARTIST));

            creditEntries.Add(new CreditStub("Jamie Rusk", "SOUND DESIGNER", Department.SOUND));
            creditEntries.Add(new CreditStub("Logan Pryce", "COMPOSER", Department.SOUND));

            creditEntries.Add(new CreditStub("Robin Vale", Department.VOICE));
            creditEntries.Add(new CreditStub("Finley Shaw", Department.VOICE));

            credits = GetRandomizedCreditString(creditEntries);


            LoadContent();

            /*
             * m_creditStartPos holds the initial position offset that centers the credits
             */
            Vector2 creditsSize = Game1.inGameFont.MeasureString(credits);

            m_creditStartPos = new Vector2(Game1.ScreenWidth / 2, Game1.ScreenHeight + 50) - new Vector2(creditsSize.X / 2, 0);
        }

        public override void HandleInput(InputState input)
        {
            // Store stick pos of player. Used to allow a player to still control credits with keyboard defaults.
            m_controllerStickY = input.GetStick(ControllingPlayer, Stick.LEFT).Y;

            if (m_controllerStickY == 0 || Single.IsNaN(m_controllerStickY))
            {
                // Up arrow
                PlayerIndex waste;
                m_controllerStickY += input.IsKeyPress(Microsoft.Xna.Framework.Input.Keys.Up, ControllingPlayer, out waste) ? 1f : 0f;
                // Down arrow
                m_controllerStickY -= input.IsKeyPress(Microsoft.Xna.Framework.Input.Keys.Down, ControllingPlayer, out waste) ? 1f : 0f;
            }

            if (input.IsPauseGame(ControllingPlayer) || input.IsMenuCancel(ControllingPlayer))
            {
                ExitScreen();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Scroll controller based on controller input. If no controller input is provided, scroll automatically.
            if (m_controllerStickY != 0f)
            {
                m_creditStartPos.Y -= m_controllerStickY;
            }
            else
            {
                m_creditStartPos.Y -= 1f;
            }

            // Don't let the credits go off the bottom of the screen, and leave once they have scrolled past the top.
            if (m_creditStartPos.Y > Game1.ScreenHeight)
                m_creditStartPos.Y = Game1.ScreenHeight;

            if (m_creditStartPos.Y < -1700)
                ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;    //create a useful shorthand

            // ---------------- reset viewport, so that it fills the whole screen -----------------
            batch.End();

            int realScreenWidth = Game1.graphics.Device.PresentationParameters.BackBufferWidth;
            int realScreenHeight = Game1.graphics.Device.PresentationParameters.BackBufferHeight;

            IndependentResolutionRendering.Resolution.FullViewport();
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);

            //Clear whole screen to black
            batch.Draw(Game1.white, new Rectangle(0, 0, realScreenWidth, realScreenHeight),
                new Color(0f, 0f, 0f, Math.Min(1f, TransitionAlpha * 2)));
            batch.End();

            IndependentResolutionRendering.Resolution.ResetViewport();

            // ---------------- draw screen contents -----------------
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                        null, null, null, null,
                        IndependentResolutionRendering.Resolution.getTransformationMatrix());

            Color fade = new Color(1f, 1f, 1f, Math.Max(0f, TransitionAlpha - 0.5f) * 2);

            Game1.font.DrawString(batch, "Credits",
                new Rectangle(-150, (int)m_creditStartPos.Y, Game1.ScreenWidth, (int)(Game1.ScreenHeight * .2f)),
                BitmapFont.Justification.CENTER, fade);

            Game1.font.DrawString(batch, "In no particular order", new Vector2(Game1.ScreenWidth / 2, m_creditStartPos.Y + 200),
                0.5f, BitmapFont.Justification.CENTER, fade);

            batch.DrawString(Game1.inGameFont, credits,
                             m_creditStartPos + new Vector2(0 , 400),
                             fade);

            base.Draw(gameTime);
        }
        
        /// <summary>
        /// Takes in the credits and their departments, shuffles the credits and the departments,
        /// and builds a string that lists each department followed by its credits
        /// </summary>
        /// <param name="creditslist">The credits to order, as a List of CreditStub</param>
        private string GetRandomizedCreditString(List<CreditStub> creditslist)
        {
            Shuffle(creditslist);                               //call the function to randomize the order of the credits
            string creditText = "";                             //holds the string to be returned at the end of the function
            
            List<Department> departments = new List<Department>();
            
            foreach (CreditStub currentStub in creditslist)
            {
                if (!departments.Contains(currentStub.eDepartment)) //only record each department once
                {
                    departments.Add(currentStub.eDepartment);   //if the department is new, add it to the list of departments
                }
            }

            Shuffle(departments);                               //randomize the order of the departments

            foreach (Department department in departments)      //foreach department in list addorder
            {
                creditText += (GetDepartmentString(department) + "\n");
                
                foreach (CreditStub credit in creditslist)
                {
                    if (department == credit.eDepartment)      //if the credit belongs to this department
                        creditText += ("\t" + credit.getCredit + "\n");
                }
            }
            return creditText;
        }

        /// <summary>
        /// Shuffles the list in place
        /// </summary>
        /// <param name="list">just insert a list, the function handles the rest</param>
        private void Shuffle<T>(IList<T> list)                  //Get the list of entries you want to randomize
        {
            Random rng = Game1.random;                          //use the game's shared Random
            int n = list.Count;                                 //holds the size of the of the list

            while (n > 1)                                       //while there are entries left to place, swap a random one into position n
            {
                n--;                                            //decrement n by 1
                int k = rng.Next(n + 1);                        //pick a random index from 0 to n
                T value = list[k];                              //Set value to whatever was in the list at position k
                list[k] = list[n];                              //move the entry at n to position k
                list[n] = value;                                //put the entry that was at k into position n
            }
        }



        /// <summary>
        /// Single place to change the names of the enum into actual string literal
        /// </summary>
        private string GetDepartmentString(Department department)
        {
            switch (department)
            {
                case Department.PRODUCER:
                    return "PRODUCER";
                case Department.DESIGNER:
                    return "DESIGNERS";
                case Department.PROGRAMMER:
                    return "PROGRAMMERS";
                case Department.ARTIST:
                    return "ARTISTS";
                case Department.SOUND:
                    return "SOUND";
                case Department.VOICE:
                    return "VOICE ACTORS";
                default:
                    return "Miscellaneous";
            }
        }
    }
}
