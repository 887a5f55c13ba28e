/*
 * Turns a string into Base64 text by zlib-compressing it and then DES-encrypting it in CBC mode
 * with PKCS7 padding. Decrypt undoes the same steps in reverse order, so it expects text that
 * Encrypt produced with the same key and IV. The class also holds stateless helpers that make a
 * lowercase hex GUID, an uppercase hex MD5 digest and a multi-byte character check.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Ionic.Zlib;

//DES加密
public class DES{
	private const string defaultKey = "DES_KEY_PLACEHOLDER";
	private const string defaultIV = "DES_IV_PLACEHOLDER";

	public DES()
	{

	}


	//生成UUID，算法为由数字和字母组成的32位字符串。比如：af4b4b3d86af1dabd9a1ac8ae9c76ac4。
	//这种算法生成的UUID的缺点是，字母仅到F为止。因为Guid类库返回的是16进制数(0-9以及A-F)。
	public static string GenerateUUID()
	{
		// Removing the hyphens from the default 36-character Guid text leaves 32 hex digits.
		string uuid = Guid.NewGuid().ToString().ToLower().Replace("-", string.Empty);
		Debug.Log("generate uuid = " + uuid);
		return uuid;
	}


	/// <summary>
	/// DES加密
	/// </summary>
	/// <param name="pToEncrypt"></param>pToEncrypt加密字符串
	/// <param name="sKey"></param>sKey加密密钥
	/// <param name="sIV"></param>sIV偏移量
	/// <returns></returns>加密后字符串
	public static string Encrypt(string pToEncrypt, string sKey = defaultKey, string sIV = defaultIV)
	{
		// Round-tripping through UTF-8 replaces any unpaired surrogate with U+FFFD before
		// compression.
		pToEncrypt = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(pToEncrypt));
		using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
		{
			byte[] inputByteArray = ZlibCompress(pToEncrypt);
			// Only the first 8 characters of the key and IV are used, since DES takes an 8-byte
			// key and block. A string shorter than 8 characters throws in Substring.
			des.Key = Encoding.ASCII.GetBytes(sKey.Substring(0, 8));
			des.IV = Encoding.ASCII.GetBytes(sIV.Substring(0, 8));
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.PKCS7;
			MemoryStream ms = new MemoryStream();
			using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
			{
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				// FlushFinalBlock writes the PKCS7 padding, so the ciphertext length is always a
				// multiple of 8 bytes; for example, 13 compressed bytes become 16.
				cs.FlushFinalBlock();
				cs.Close();
			}
			string str = Convert.ToBase64String(ms.ToArray());
			ms.Close();
			return str;
		}
	}

	public static byte[] ZlibCompress(string param)
	{
		return ZlibStream.CompressString(param);
	}

	/// <summary>
	/// DES解密
	/// </summary>
	/// <param name="pToDecrypt"></param>pToDecrypt解密字符串，sKey密钥串，sIV为偏移量
	/// <param name="sKey"></param>sKey解密密钥
	/// <param name="sIV"></param>sIV偏移量
	/// <returns></returns>解密后的字符串
	public static string Decrypt(string pToDecrypt, string sKey = defaultKey, string sIV = defaultIV)
	{
		pToDecrypt = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(pToDecrypt));
		
		// Decoding mirrors Encrypt in reverse: Base64 decode, DES decrypt with the same first 8
		// characters of key and IV, then zlib-decompress.
		byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
		using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
		{
			des.Key = Encoding.ASCII.GetBytes(sKey.Substring(0, 8));
			des.IV = Encoding.ASCII.GetBytes(sIV.Substring(0, 8));
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.PKCS7;
			MemoryStream ms = new MemoryStream();
			using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
			{
				cs.Write(inputByteArray, 0, inputByteArray.Length);
				cs.FlushFinalBlock();
				cs.Close();
			}
			string str = Encoding.UTF8.GetString(ms.ToArray());
			str = ZlibDecompress(ms.ToArray());
			ms.Close();
			return str;
		}
	}
	
	public static string ZlibDecompress(byte[] buffer)
	{
		// Expects a zlib stream such as ZlibCompress produces; the inflated bytes are decoded as
		// UTF-8.
		byte[] decompress = ZlibStream.UncompressBuffer(buffer);
		return Encoding.UTF8.GetString(decompress);
	}
	
	/// <summary>
	/// 获取字符MD5码
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>MD5字符串
	public static string GetMD5(string str){

		// Each of the 16 hash bytes becomes two uppercase hex digits, giving 32 characters; a byte
		// of 10 becomes "0A".
		StringBuilder md5 = new StringBuilder();
		Byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(str));

		foreach (Byte x in hash) {
			md5.Append(x.ToString("X2")); 
		}

		return md5.ToString();
	}


	/// <summary>
	/// 判断是否含有多字节字符（如中文）
	/// </summary>
	/// <param name="strInput"></param>
	/// <returns>true:有  false 没有</returns>
	public static bool CheckExistUnicode(string strInput){
		int lenTotal = strInput.Length;
		if (lenTotal == 0)
		{
			return false;
		}
		// A character that the default encoding writes as more than one byte makes the byte count
		// exceed the character count. For example, "ab" gives 2 and 2, so the result is false.
		int num = Encoding.Default.GetBytes(strInput).Length;
		if (lenTotal != num)
		{
			return true;
		}
		return false;
	}

}
