/*
 * Stores killstreak counts as strings in which each decimal digit is replaced by a two-character
 * code from a fixed ten-row table. ConvertFromIntToString encodes a count, ConvertFromStringToInt
 * decodes one, AddKillstreak decodes, increments and re-encodes, and RefreshKillstreak gives the
 * encoding of zero.
 */
using System;

namespace WM
{
    public class UserScore
    {
        public UserScore() { }

        public static string loginURL = "http://scoreserver.example/wm/GetUserScore.php";
        public static string saveScoreURL = "http://scoreserver.example/wm/SaveUserScore.php";

        //Used to encrypt/decrypt the killstreak
        private static string[,] HexValues()
        {
            // Each row pairs a code (column 0) with the digit it stands for (column 1); both
            // columns hold unique values, so encoding and decoding undo each other for
            // non-negative counts.
            string[,] hexValues = new string[10, 2]
            {
                {"00", "4"},
                {"04", "2"},
                {"02", "8"},
                {"08", "5"},
                {"01", "9"},
                {"05", "3"},
                {"06", "7"},
                {"0A", "1"},
                {"0B", "6"},
                {"03", "0"}

            };
            return hexValues;
        }

        //Used to encrypt/decrypt the killstreak

        public static int ConvertFromStringToInt(string value)
        {
            int j;
            string hexValue = string.Empty;
            char[] array = value.ToCharArray();
            string[,] hexValues = HexValues();
            // Reads the input two characters at a time; a trailing odd character and any pair not
            // in the table are skipped, so "0A04" yields "1" then "2", giving 12.
            for (j = 0; j < array.Length; j = j + 2)
            {
                if (j + 1 < array.Length)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        string hex = (array[j].ToString() + array[j+1].ToString());
                        if (hex == hexValues[i, 0])
                        {
                            hexValue += hexValues[i, 1];
                        }
                    }
                }
            }

            // Input with no matching pair, such as an empty string, counts as zero; more decoded
            // digits than an int can hold make Int32.Parse throw.
            if (hexValue == string.Empty)
                hexValue = "0";

            return Int32.Parse(hexValue);
        }

        //Used to encrypt/decrypt the killstreak
        public static string ConvertFromIntToString(int value)
        {
            int j, i;
            string hexValue = string.Empty;
            char[] array = value.ToString().ToCharArray();
            string[,] hexValues = HexValues();
            // Each digit of the decimal text is replaced by its code, so 12 becomes "0A04".
            for (i = 0; i < array.Length; i++)
            {
                for (j = 0; j < 10; j++)
                {
                    if (array[i].ToString() == hexValues[j, 1])
                    {
                        hexValue += hexValues[j, 0];
                    }
                }

            }
            return hexValue;
        }

        public static string AddKillstreak (string previousKIllstreak)
        {
            // A previous value with no readable pairs decodes to 0, so the result is the encoding
            // of 1.
            int intKillstreak = ConvertFromStringToInt(previousKIllstreak);
            intKillstreak++;
            return ConvertFromIntToString(intKillstreak);
        }

        public static string RefreshKillstreak()
        {
            // The result is "03".
            return ConvertFromIntToString(0);
        }
        
    }

}
