/*
 * Encrypts and decrypts byte arrays with Rijndael in CBC mode, deriving both the key and the IV
 * from a password through PasswordDeriveBytes. Both methods build the same derivation, so a buffer
 * decrypts only with the password that encrypted it.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

	
public class AESCrypto
{
	public static byte[] EncryptString(byte[] PlainText, string Password )
	{
	    RijndaelManaged RijndaelCipher = new RijndaelManaged();
	    RijndaelCipher.Mode = CipherMode.CBC;
	    // The salt is the ASCII text of the password's length, so an eight-character password gets
	    // the one-byte salt "8"; decryption rebuilds it the same way.
	    byte[] Salt = Encoding.ASCII.GetBytes(Password.Length.ToString());
	    PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);
	    // The first 32 derived bytes become the key and the next 16 the IV; DecryptString must
	    // request them in this same order to get the same pair.
	    ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
	    MemoryStream memoryStream = new MemoryStream();
	    CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write);
	    cryptoStream.Write(PlainText, 0, PlainText.Length);
	    // Writes the final padded block, without which the last partial block would be missing;
	    // output is a multiple of 16 bytes, e.g. 20 input bytes give 32.
	    cryptoStream.FlushFinalBlock();
	    byte[] CipherBytes = memoryStream.ToArray();
	    memoryStream.Close();
	    cryptoStream.Close();
	    return CipherBytes;
	}

	public static byte[] DecryptString(byte[] EncryptedData, string Password, ref int DecryptedCount)
	{
	    RijndaelManaged RijndaelCipher = new RijndaelManaged();
	    RijndaelCipher.Mode = CipherMode.CBC;

	    byte[] Salt = Encoding.ASCII.GetBytes(Password.Length.ToString());
	    PasswordDeriveBytes SecretKey = new PasswordDeriveBytes(Password, Salt);
	    ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(SecretKey.GetBytes(32), SecretKey.GetBytes(16));
	    MemoryStream memoryStream = new MemoryStream(EncryptedData);
	    CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);
	    // Ciphertext is never shorter than the padded plaintext, so its length is a large enough
	    // buffer; DecryptedCount tells the caller how many leading bytes hold data, and the rest
	    // stay zero.
	    byte[] PlainText = new byte[EncryptedData.Length];
	    DecryptedCount = cryptoStream.Read(PlainText, 0, PlainText.Length);
	    memoryStream.Close();
	    cryptoStream.Close();
		return PlainText;
	}
}
