using System;
using System.Text;

namespace MelleDor.logic
{
    /// <summary>
    /// Contains helper methods for encrypting and decrypting data.
    /// </summary>
    public static class Crypter
    {
        /// <summary>
        /// Encrypts a source string using a XOR cipher and a key derived from system information.
        /// </summary>
        /// <param name="source">The data to be encrypted.</param>
        /// <returns>The hexadecimal string representation of the encrypted data, or an empty string on error.</returns>
        public static string Encrypt(string source)
        {
            // Null and empty input both yield an empty string, the same result as a failed key
            // lookup.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // ASCII only: characters outside it are encoded as '?', so they do not survive a round
            // trip.
            byte[] sourceBytes = Encoding.ASCII.GetBytes(source);
            int keyIndex = 0;
            string key = CalculateKey();

            if (key == string.Empty)
            {
                return string.Empty;
            }

            // Two hex digits per byte plus the two-character prefix, e.g. "abc" becomes "1-" and
            // six hex digits.
            StringBuilder result = new StringBuilder(source.Length * 2 + 2);
            result.Append("1-"); // Prefix to indicate encrypted format

            for (int i = 0; i < sourceBytes.Length; i++)
            {
                // Each key character is cut to its low byte, and the key repeats cyclically over
                // the input.
                result.AppendFormat("{0:X2}", (byte)(sourceBytes[i] ^ (byte)key[keyIndex++]));

                if (keyIndex >= key.Length)
                {
                    keyIndex = 0;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Decrypts a previously encrypted hexadecimal string.
        /// </summary>
        /// <param name="source">The encrypted hexadecimal string.</param>
        /// <returns>The original, decrypted string, or an empty string on error.</returns>
        public static string Decrypt(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            byte[]? result = null;

            // Check if the prefix indicates a new encryption format
            if (source.Length > 2 && source[0] == '1' && (source[1] == '-' || source[1] == '+'))
            {
                // One byte per hex pair after the prefix; a lone trailing digit makes Substring
                // throw and is skipped by the catch.
                result = new byte[(source.Length - 2) / 2];
                string key = CalculateKey();

                if (key == string.Empty)
                {
                    return string.Empty;
                }

                int keyIndex = 0;

                // Start after the prefix "1-" or "1+"
                for (int sourceIndex = 2; sourceIndex < source.Length; sourceIndex += 2)
                {
                    try
                    {
                        // Convert the two-character HEX string back to a byte
                        byte hexByte = Convert.ToByte(source.Substring(sourceIndex, 2), 16);
                        result[(sourceIndex - 2) / 2] = (byte)(hexByte ^ (byte)key[keyIndex++]);

                        if (keyIndex >= key.Length)
                        {
                            keyIndex = 0;
                        }
                    }
                    catch
                    {
                        // Skip invalid characters in the input string
                        continue;
                    }
                }
            }
            else
            {
                // Support for the old HEX format (for backward compatibility)
                byte oldKey = (byte)(source.Length / 2);
                // The old key starts at the byte count and rises by one per byte: six hex digits
                // give three bytes XORed with 3, 4 and 5. The byte cast keeps only the low eight
                // bits.
                result = new byte[oldKey];

                for (int i = 0; i < source.Length; i += 2)
                {
                    byte hexByte;
                    try
                    {
                        hexByte = Convert.ToByte(source.Substring(i, 2), 16);
                    }
                    catch
                    {
                        // Skip invalid characters in the input string
                        continue;
                    }
                    result[i / 2] = (byte)(hexByte ^ oldKey++);
                }
            }

            // Positions whose pair was skipped stay zero and come back as NUL characters.
            return Encoding.ASCII.GetString(result);
        }

        /// <summary>
        /// Calculates a key based on a system-specific value.
        /// </summary>
        /// <returns>The machine name, usually used as the encryption key.</returns>
        private static string CalculateKey()
        {
            // Values encrypted here decrypt correctly only on a machine with the same name.
            return Environment.MachineName;
        }
    }
}
