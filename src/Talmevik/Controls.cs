/*
 * Loads named input bindings from a settings file once, on first use of Controls, and lets game
 * code look them up by name. The static constructor reads key/value pairs from the file. Each key
 * is a control name and each value is one binding line, so a repeated key adds more inputs to the
 * same ControlPattern. AddPattern turns one line into a keyboard key, gamepad button, stick
 * direction or mouse button, or marks the control as holdable. Bad lines are logged with their
 * line number and skipped, and loading continues.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Firebird;

namespace Talmevik
{
    static class Controls
    {
        private const string filename = "defaultcontrols.dat";

        private static Dictionary<string, ControlPattern> controls;
        /// <summary>
        /// Pairs a stick with one of eight directions, so a binding can name, say, the left stick
        /// pushed N.
        /// </summary>
        public struct StickDirection
        {
            public Stick stick;
            public Direction direction;
            public StickDirection(Stick stick, Direction direction)
            {
                this.stick = stick;
                this.direction = direction;
            }
        }
        /// <summary>
        /// All inputs bound to one control. Each list may hold several entries, and duplicates are
        /// kept.
        /// </summary>
        public class ControlPattern
        {
            public List<Buttons> gamePadButtons;
            public List<Keys> keyboardKeys;
            public List<StickDirection> stickDirections;
            public List<MouseButton> mouseButtons;
            /// <summary>
            /// Stays false until a hold line for this control is read.
            /// </summary>
            public bool canHold;
            public ControlPattern()
            {
                gamePadButtons = new List<Buttons>();
                keyboardKeys = new List<Keys>();
                stickDirections = new List<StickDirection>();
                mouseButtons = new List<MouseButton>();
                canHold = false;
            }
            public void AddPattern(string descriptor, int line)
            {
                // Splits on single spaces, so a doubled space yields an empty word that fails to
                // parse and is logged. An empty descriptor gives one empty word and falls to the
                // syntax warning.
                string[] words = descriptor.Split(' ');
                // A hold line needs no second word, and anything after "hold" is ignored.
                if (words[0].ToLower() == "hold")
                {
                    canHold = true;
                    return;
                }
                if (words.Length >= 2)
                {
                    switch (words[0].ToLower())
                    {
                        case "key":
                            Keys parsedKey;
                            try
                            {
                                // Parsing ignores case, so "key space" and "Key Space" both give
                                // Keys.Space.
                                parsedKey = (Keys)Enum.Parse(typeof(Keys), words[1], true);
                            }
                            catch (ArgumentException)
                            {
                                Firebird.DebugLog.WriteLine("Warning: key name not valid in controls file, line " + line);
                                // This break leaves the switch, so an invalid name adds nothing to
                                // the pattern.
                                break;
                            }
                            AddKey(parsedKey);

                            break;
                        case "button":
                            Buttons parsedButton;
                            try
                            {
                                parsedButton = (Buttons)Enum.Parse(typeof(Buttons), words[1], true);
                            }
                            catch (ArgumentException)
                            {
                                Firebird.DebugLog.WriteLine("Warning: button name not valid in controls file, line " + line);
                                break;
                            }
                            AddPadButton(parsedButton);

                            break;
                        case "stickdirection":
                            // Needs both the stick and the direction; for example, "stickdirection
                            // left n" gives the left stick pushed N. Words past the third are
                            // ignored.
                            if (words.Length >= 3)
                            {
                                Stick parsedStick;
                                Direction parsedDirection;
                                try
                                {
                                    parsedStick = (Stick)Enum.Parse(typeof(Stick), words[1], true);
                                    parsedDirection = (Direction)Enum.Parse(typeof(Direction), words[2], true);
                                }
                                catch (ArgumentException)
                                {
                                    Firebird.DebugLog.WriteLine("Warning: stickdirection not valid in controls file, line " + line);
                                    break;
                                }
                                AddStickDirection(new StickDirection(parsedStick, parsedDirection));
                            }
                            else
                            {
                                Firebird.DebugLog.WriteLine("Warning: stickdirection has too few params, line " + line);
                            }
                            break;
                        case "mousebutton":
                            MouseButton parsedMouse;
                            try
                            {
                                parsedMouse = (MouseButton)Enum.Parse(typeof(MouseButton), words[1], true);
                            }
                            catch (ArgumentException)
                            {
                                Firebird.DebugLog.WriteLine("Warning: mousebutton name not valid in controls file, line " + line);
                                break;
                            }
                            AddMouseButton(parsedMouse);

                            break;
                        default:
                            Firebird.DebugLog.WriteLine("Warning: input type not recognized in controls file, line " + line);
                            break;
                    }
                }
                else
                {
                    // A single word other than hold is reported as a syntax error.
                    Firebird.DebugLog.WriteLine("Warning: syntax error in controls file, line " + line);
                }
            }
            public void AddPadButton(Buttons button)
            {
                gamePadButtons.Add(button);
            }
            public void AddKey(Keys key)
            {
                keyboardKeys.Add(key);
            }
            public void AddStickDirection(StickDirection direction)
            {
                stickDirections.Add(direction);
            }
            public void AddMouseButton(MouseButton button)
            {
                mouseButtons.Add(button);
            }
        }

        /// <summary>
        /// Runs once, on first access to Controls, so the whole file is read before any lookup.
        /// </summary>
        static Controls()
        {
            controls = new Dictionary<string, ControlPattern>();
            IniParser iniParser = new IniParser(filename);
            while (!iniParser.EndOfStream)
            {
                KeyValuePair<string, string> keyPair = iniParser.GetNext();
                try
                {
                    // A new control name makes the indexer throw KeyNotFoundException. The catch
                    // creates the control's pattern and applies the same line, so later lines with
                    // that name add to it.
                    controls[keyPair.Key].AddPattern(keyPair.Value, iniParser.CurrentLine);
                }
                catch (KeyNotFoundException)
                {
                    controls.Add(keyPair.Key, new ControlPattern());
                    controls[keyPair.Key].AddPattern(keyPair.Value, iniParser.CurrentLine);
                }
            }
            iniParser.Close();
        }
        public static bool GetPattern(string control, out ControlPattern pattern)
        {
            if (controls.ContainsKey(control))
            {
                pattern = controls[control];
                return true;
            }
            // An unknown control returns false with an empty pattern, so callers that ignore the
            // result get empty lists instead of null.
            pattern = new ControlPattern();
            return false;
        }
    }
}
