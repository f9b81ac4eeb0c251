/*
 * Builds a random string of the given length from ASCII letters, choosing uppercase or lowercase
 * for each character with equal odds.
 */
using System;
using System.Text;

namespace CYRARIX.BGP
{
    class StringUtil
    {
        public static string GetRandomString(int length)
        {
            Random random = new Random();
            StringBuilder builder = new StringBuilder();
            // A length of zero or less skips the loop and returns an empty string.
            for(int i = 0;i < length;i++)
            {
                int mode = random.Next(2);
                int asciiCode = 0;

                switch(mode)
                {
                    case 0:
                        // Rounding a value in [0,25) means 'A' and 'Z' get half the weight of the
                        // other letters; for example, 65 comes only from [0,0.5). The lowercase
                        // branch below does the same for 'a' and 'z'.
                        asciiCode = (int)Math.Round(random.NextDouble() * 25 + 65);
                        builder.Append((char)asciiCode);
                        break;
                    case 1:
                        asciiCode = (int)Math.Round(random.NextDouble() * 25 + 97);
                        builder.Append((char)asciiCode);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
