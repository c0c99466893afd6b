/*
 * Holds the selectable character names in a fixed order, with Random last. It moves a selection
 * index left or right through that list, stopping at either end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird.GameScreens.SelectionParts {
    class CharactersBox {
        /*CONSTRUCTOR*/
        public CharactersBox (string rectFrame) {
            characterList = new List<string>();
            characterList.Add("Nox");
            characterList.Add("Vitreus");
            characterList.Add("Caleo");
            characterList.Add("Tera");
            characterList.Add("Random");
            
            isUsed = false;
        }
        /*PUBLIC METHODS*/
        public void SetRectangleSize(int width, int height) {
            rect.Width = width;
            rect.Height = height;
        }

        /// <summary>
        /// Both moves stop at the ends instead of wrapping. With five entries, MoveLeft(0) returns
        /// 0 and MoveRight(4) returns 4.
        /// </summary>
        public int MoveLeft(int currentSelection) {
            if (currentSelection > 0) {
                return --currentSelection;
            }
            return currentSelection;
        }

        public int MoveRight(int currentSelection) {
            if (currentSelection < characterList.Count-1) {
                return ++currentSelection;
            }
            return currentSelection;
        }

        /*MEMBER VARIABLES*/
        public List<string> characterList;
        public bool isUsed;

        public Rectangle rect;
    }
}
