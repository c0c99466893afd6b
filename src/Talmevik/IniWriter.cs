/*
 * Writes key = value lines in the form IniParser reads back, replacing any existing file of that
 * name.
 */
using System.IO;

namespace Talmevik
{
    class IniWriter
    {
        private StreamWriter writer;

        public IniWriter(string file)
        {
            writer = new StreamWriter(new FileStream(file, FileMode.Create));
        }

        public void WriteLine(string key, string value)
        {
            writer.WriteLine(key + " = " + value);
        }

        public void Close()
        {
            writer.Close();
        }
    }
}
