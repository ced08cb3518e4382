/*
 * Encrypts strings to Base64 text and back with Triple DES in ECB mode and PKCS7 padding; the
 * one-argument overloads use MainHashCode as the key. Both directions cut the key text to 16
 * characters or pad it with 'R', UTF-8 encode it and resize it to 16 bytes. Any failure gives an
 * empty string instead of an exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace Resources.Security
{
	public class Cryptography
	{
		public const string MainHashCode="PLACEHOLDER_KEY1";
		public static string Encrypt(string YourData)
		{
			return Encrypt(YourData, MainHashCode);
		}
		public static string Encrypt(string YourData, string HashCode)
		{
			string s="";
            try
            {
                // Example: "abc" becomes "abcRRRRRRRRRRRRR"; a 20-character key keeps its first 16
                // characters.
                if (HashCode.Length > 16) HashCode = HashCode.Substring(0, 16);
                if (HashCode.Length != 16) HashCode = HashCode.PadRight(16, 'R');

                byte[] bKey = Encoding.UTF8.GetBytes(HashCode);
                Array.Resize(ref bKey, 16); // a key with non-ASCII letters has more bytes than letters
                byte[] bText = Encoding.UTF8.GetBytes(YourData);
                TripleDESCryptoServiceProvider oDESsp = new TripleDESCryptoServiceProvider();
                // A key whose first and last eight bytes are equal is rejected as weak here, and
                // the catch returns an empty string.
                oDESsp.Key = bKey;
                oDESsp.Mode = CipherMode.ECB;
                oDESsp.Padding = PaddingMode.PKCS7;
                ICryptoTransform objScrypt = oDESsp.CreateEncryptor();

                // PKCS7 pads to the next multiple of 8 bytes: 5 bytes of text give 8 bytes of
                // cipher, 8 give 16.
                byte[] bCipher = objScrypt.TransformFinalBlock(bText, 0, bText.Length);
                oDESsp.Clear();
                s = System.Convert.ToBase64String(bCipher, 0, bCipher.Length);
            }
            catch { s = ""; }
			return s;
		}
		public static string Decrypt(string EncriptedKey)
		{
			return Decrypt(EncriptedKey, MainHashCode);
		}
		public static string Decrypt(string EncriptedKey, string HashCode)
		{
            try
            {
                if (HashCode.Length > 16) HashCode = HashCode.Substring(0, 16);
                if (HashCode.Length != 16) HashCode = HashCode.PadRight(16, 'R');

                // Invalid Base64, a failed padding check under a wrong key, or a null argument all
                // end in the catch and return an empty string.
                byte[] bCipher = System.Convert.FromBase64String(EncriptedKey);
                byte[] bKey = Encoding.UTF8.GetBytes(HashCode);
                Array.Resize(ref bKey, 16); // a key with non-ASCII letters has more bytes than letters
                TripleDESCryptoServiceProvider oDeSsp = new TripleDESCryptoServiceProvider();
                oDeSsp.Key = bKey;
                oDeSsp.Mode = CipherMode.ECB;
                oDeSsp.Padding = PaddingMode.PKCS7;
                ICryptoTransform objScrypt = oDeSsp.CreateDecryptor();
                byte[] bText = objScrypt.TransformFinalBlock(bCipher, 0, bCipher.Length);
                oDeSsp.Clear();
                return Encoding.UTF8.GetString(bText);
            }
            catch 
            {
                return "";
            }
		}
        
	}
}
