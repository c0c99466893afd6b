namespace Talmevik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using Firebird;

    /// <summary>
    /// Contains (usually) floating point values obtained from a file
    /// on startup.  For use in JUST ABOUT ANYTHING.  Scripted enemies
    /// use this to exist.  The file must look like:
    /// 
    /// key = value
    /// key = value
    /// 
    /// And on up.  Keys must be unique.
    /// </summary>
    static class Config
    {
        // the large map of keys to values
        static Dictionary<string, float> values;

        /// <summary>
        /// Gets the collection of keys.
        /// </summary>
        public static Dictionary<string, float>.KeyCollection LoadedKeys
        {
            get { return values.Keys; }
        }

        /// <summary>
        /// Loads a configuration file into memory.
        /// </summary>
        public static void LoadConfig(string filename)
        {            
            // ensure file is in a recognized format
            IniParser parser = new IniParser(filename);
            values = new Dictionary<string, float>();

            try
            {
                // start going through the file
                while (!parser.EndOfStream)
                {
                    // get the next key/value pair
                    KeyValuePair<string, string> curr = parser.GetNext();
                    
                    // test that values are floats
                    try
                    {
                        values.Add(curr.Key, float.Parse(curr.Value, CultureInfo.InvariantCulture));
                    }
                    catch (FormatException e)
                    {
                        // not a float, skip this one and move on
                        DebugLog.WriteLine("Warning: value is not a float in file '" + parser.File + "'");
                    }                
                }
            }
            finally
            {
                // close file
                parser.Close();
            }
        }

        /// <summary>
        /// Saves the stored values into the given file name, in a .ini
        /// format that could be read by this again.
        /// </summary>
        public static void SaveConfig(string filename)
        {
            // open file for writing
            IniWriter writer = new IniWriter(filename);

            foreach (KeyValuePair<string, float> pair in values)
            {
                writer.WriteLine(pair.Key, pair.Value.ToString(CultureInfo.InvariantCulture));
            }

            // close file
            writer.Close();
        }


        /// <summary>
        /// Test if the configuration has a value for the given key.  If it's
        /// not there, then returns zero.
        /// </summary>
        public static float GetValue(string key)
        {
            if (values.ContainsKey(key))
                return values[key];

            // not found
            DebugLog.WriteLine("Warning: key '" + key + "' not found");
            return 0;   // something neutral           
        }

        /// <summary>
        /// Set a key to be a certain value. If the key isn't found, then create one.
        /// </summary>
        public static void SetValue(string key, float value)
        {
            if (values.ContainsKey(key))
                values[key] = value;
            else
                values.Add(key, value);
        }

        #region Category string parsers

        /// <summary>
        /// Turns the loaded keys into an array of strings for manipulation elsewhere.
        /// </summary>
        /// <returns>List of strings</returns>
        public static string[] GetCategories()
        {
            List<string> items = new List<string>();

            foreach (string s in values.Keys)
            {
                //add the key to the strings if the key doesn't already exist in the array
                if (!items.Contains(GetFirstWord(s)))
                    items.Add(GetFirstWord(s));
            }

            string[] array = new string[items.Count];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = items[i];
            }

            return array;
        }

        /// <summary>
        /// The categories are obtained from this algorithm. Given the 
        /// string 'value,' the full first word is obtained, which allows for the
        /// determination if our string belongs to a category. The first word is 
        /// defined as the first set of characters until the first capitalized letter.
        /// </summary>
        public static string GetFirstWord(string value)
        {
            string firstWord = "" + value[0];
            //skip the first character
            for (int i = 1; i < value.Length; i++)
            {
                //checking for the uppercase alphabet
                if (value[i] >= 'A' && value[i] <= 'Z')
                {
                    //stop when the uppercase letter is found
                    break;
                }
                firstWord += value[i];
            }
            return firstWord;
        }
        #endregion
    }
}
