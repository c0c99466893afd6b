/*
 * Reads key = value lines one pair ahead: the constructor primes the first pair, and each GetNext
 * returns the buffered pair while reading the following one. EndOfStream turns true once no
 * further pair is found, and the pair returned by that same call is still valid. CurrentLine holds
 * the file line number of the pair just returned. Blank lines and lines starting with # are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace Talmevik
{
    class IniParser
    {
        private StreamReader reader;
        private KeyValuePair<string,string> next;
        private int nextLine, linesRead;
        public bool EndOfStream { get; private set; }
        public string File { get; private set; }
        public int CurrentLine { get; private set; }
        public IniParser(string file)
        {
            reader = new StreamReader(TitleContainer.OpenStream(file));
            File = file;
            CurrentLine = 0;
            GetNext();
        }

        public KeyValuePair<string, string> GetNext()
        {
            CurrentLine = nextLine;
            KeyValuePair<string, string> ret = next;
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                linesRead++;
                // Skip empty lines and commented lines.
                if (line.Length > 0 && line[0] != '#')
                {
                    // No [Section]s, no quotes.
                    // # is only a comment at the start of the line.
                    // Just two fields per line.
                    string[] split = line.Split('=');
                    // Only the first two fields around '=' are kept, so "a = b = c" gives key a
                    // and value b. Lines without '=' are logged and skipped.
                    if (split.Length >= 2)
                    {
                        next = new KeyValuePair<string, string>(TrimWhitespace(split[0]), TrimWhitespace(split[1]));
                        nextLine = linesRead;
                        return ret;
                    }
                    else
                    {
                        Firebird.DebugLog.WriteLine("Warning: syntax error in file '" + File + "'");
                    }
                }
            }
            EndOfStream = true;
            return ret;
        }

        private static string TrimWhitespace(string str)
        {
            // Trims spaces, tabs, CR and LF from both ends; an all-whitespace string yields an
            // empty string.
            int leftIndex = 0, rightIndex = str.Length - 1;
            while (leftIndex <= rightIndex && CharIsWhitespace(str[leftIndex])) leftIndex++;
            while (rightIndex >= leftIndex && CharIsWhitespace(str[rightIndex])) rightIndex--;
            return str.Substring(leftIndex, rightIndex - leftIndex + 1);
        }
        private static bool CharIsWhitespace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n';
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
