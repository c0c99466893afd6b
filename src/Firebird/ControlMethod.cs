namespace Firebird
{
    using Microsoft.Xna.Framework;
    using System.Linq;
    using Talmevik;

    /// <summary>
    /// IControlMethod transforms user input into a very specific set of
    /// boolean values.
    /// Control is transferred from user input or custom AI input and to these values.
    /// ControlScheme provides a request interface that  specific levels will 
    /// stipulate. ControlScheme should be a layer between user input and 
    /// AI input such that Elemental determines what moves it wants based on
    /// the queried values.
    /// </summary>
    abstract class ControlMethod
    {   
        public Vector2 moveVector = new Vector2(0, 0);
        public bool DoMoveLeft { protected set; get; }
        public bool DoMoveRight { protected set; get; }
        public bool DoMoveDown { protected set; get; }
        public bool DoJump { protected set; get; }
        public bool DoAttack { protected set; get; }
        public bool DoBlock { protected set; get; }
        public bool DoPause { protected set; get; }
        public bool DoAugment { protected set; get; }
        public Vector2 attackVector = new Vector2(0, 0);
        public bool IsReady { protected set; get; }
        public int iControl;
        public static int nextControl;
        public float attackAngle = 0;

        public ControlMethod()
        {
            iControl = nextControl++;
            if (nextControl == 3)
            {
                nextControl = 0;
            }        
            Reset();
        }
        public virtual bool SetPosition(out Vector2 position)
        {
            position = Vector2.Zero;
            return false;
        }
        /// <summary>
        /// Resets all values to neutral values.
        /// </summary>
        public void Reset()
        {
            DoMoveLeft = DoMoveRight = DoJump = DoAttack = DoBlock = DoPause= DoMoveDown = DoAugment = IsReady  = false;
        }
        /// <summary>
        /// Gets values from the controller input.
        /// </summary>
        public virtual void TakeControllerInput(InputState input)
        {           
        }
        /// <summary>
        /// Gets values from networking object.
        /// </summary>
        public virtual void TakeNetworkInput()
        {
            Reset();            
        }
        /// <summary>
        /// Process attack and move vector for network.
        /// </summary>
        virtual public void Update(GameTime gameTime)
        {
        }
    }
}
