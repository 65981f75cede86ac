/*
 * Static helpers that convert between bytes, hex text and decimal numbers, used when building
 * command frames and parsing replies.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RS232_Display_Controller.Classes
{
    public class Calculations
    {
        /// <summary>
        /// Lower-case, two digits per byte, no separator. For example, {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArrayToHexaString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            
            return hex.ToString();
        }
        /// <summary>
        /// Emits each character's code as at least two lower-case hex digits. For example, "0A"
        /// gives "3041"; codes above 0xFF give more digits.
        /// </summary>
        public static string ConvertStringToHex(string asciiString)
        {
            string hex = "";
            for (int i = 0; i < asciiString.Length; i++)
            {
                int n = asciiString[i];

                hex += String.Format("{0:x2}", Convert.ToUInt32(n.ToString()));
            }

            return hex;
        }
        /// <summary>
        /// Upper-case with no padding. For example, 10 gives "A", so callers pad it themselves.
        /// </summary>
        public static string DecToHex(int val)
        {
            string hexValue = val.ToString("X");
            return hexValue;
        }
        /// <summary>
        /// The last chunk holds the remainder, so "30414" with size 2 gives "30", "41", "4". A null
        /// value is caught and yields an empty list.
        /// </summary>
        public static List<string> GetChunks(string value, int chunkSize)
        {
            var retVal = new List<string>();
            try
            {
                for (int i = 0; i < value.Length; i += chunkSize)
                    if (i + chunkSize > value.Length) retVal.Add(value.Substring(i));
                    else retVal.Add(value.Substring(i, chunkSize));
            }
            catch(Exception)
            {

            }
            return retVal;
        }
        /// <summary>
        /// The even-length check runs before spaces are removed, so callers strip spaces first. Any
        /// parse error is rethrown as a plain Exception with its message prefixed.
        /// </summary>
        public static byte[] HexToByte(String command)
        {
            try
            {
                if (command.Length % 2 == 0)
                {
                    command = command.Replace(" ", "");
                    byte[] data = new byte[command.Length / 2];
                    for (int i = 0; i < command.Length - 1; i += 2)
                    {
                        data[i / 2] = Convert.ToByte(command.Substring(i, 2), 16);
                    }
                    return data;
                }
                else
                {
                    throw new Exception("ERR HexToByte. Invalid Command Length!");
                }
            }
            catch (Exception e)
            {
                throw new Exception("ERR HexToByte: " + e.Message);
            }
        }
    }
}
