/*
 * Wraps .NET cryptography for MD5 hashing, 3DES and RSA. EncryptData and DecryptData each pass the
 * whole buffer through a CBC CryptoStream. Both use PKCS7 padding and the shared fixed IV.
 * EncryptFile and DecryptFile read a file into memory, call those two methods, and write the
 * result, using DEFAULT_3DES_KEY when no key is passed. The RSA pair encrypts 100 plaintext bytes
 * per chunk, decrypts one modulus-length block per chunk, and joins the results. Algorithms are
 * chosen by CryptoAPI ALG_ID values, and failures come back as null or false instead of
 * exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace FenviVo.Generic
{
	public class CryptoUtil
	{
		#region CryptAPI constants

		const uint ALG_CLASS_HASH		= (4U << 13);
		const uint ALG_TYPE_ANY			= (0);
		const uint ALG_SID_MD5			= 3;
		/// <summary>
		/// Composes the ALG_ID bit fields: (4 &lt;&lt; 13) | 0 | 3 = 32768 + 3 = 32771 (0x8003),
		/// the value ComputeHash switches on.
		/// </summary>
		public const uint CALG_MD5		= (ALG_CLASS_HASH | ALG_TYPE_ANY | ALG_SID_MD5);
		const uint  ALG_CLASS_DATA_ENCRYPT	= (3 << 13);
		const uint  ALG_TYPE_BLOCK			= (3 << 9);
		const uint  ALG_SID_3DES			= 3;
		/// <summary>
		/// Same composition for 3DES: (3 &lt;&lt; 13) | (3 &lt;&lt; 9) | 3 = 24576 + 1536 + 3 =
		/// 26115 (0x6603), the only algorithm the encryption and file methods accept.
		/// </summary>
		public const uint  CALG_3DES		= (ALG_CLASS_DATA_ENCRYPT | ALG_TYPE_BLOCK | ALG_SID_3DES);

		#endregion

		#region	CryptAPI functions

		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptAcquireContext(uint* hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptCreateHash(uint hProv, uint Algid, uint hKey, uint dwFlags, uint* hHash);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptHashData(uint hHash, byte* pbData, uint dwDataLen, uint dwFlags);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptDeriveKey(uint hProv, uint Algid, uint hBaseData, uint dwFlags, uint* phKey);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptEncrypt(uint hKey, uint hHash, uint Final, uint dwFlags, byte* pbData, uint* pdwDataLen, uint dwBufLen);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptSetKeyParam(uint hKey, uint dwParam, byte* pbData, uint dwFlags);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptDecrypt(uint hKey, uint hHash, uint Final, uint dwFlags, byte* pbData, uint* pdwDataLen);
		[DllImport("Advapi32.dll")]
		static extern int CryptReleaseContext(uint hProv, uint dwFlags);
		[DllImport("Advapi32.dll")]
		static extern int CryptDestroyHash(uint hHash);
		[DllImport("Advapi32.dll")]
		static extern int CryptDestroyKey(uint hKey);
		[DllImport("Advapi32.dll")]
		static unsafe extern int CryptGetKeyParam(uint hKey, uint dwParam, byte* pbData, uint* pdwDataLen, uint dwFlags);
		[DllImport("Kernel32.dll")]
		static extern uint GetLastError();

		#endregion
		
		#region Constatnt datas

		private static byte[] _DEFAULT_IV = null;
		private static byte[] _DEFAULT_3DES_KEY = null;
		/// <summary>
		/// 8-byte IV matching the 3DES block size, shared by every 3DES encrypt and decrypt call so
		/// that DecryptData can undo EncryptData; built once on first read.
		/// </summary>
		private static byte[] DEFAULT_IV
		{
			get
			{
				if (_DEFAULT_IV == null)
				{
					_DEFAULT_IV = new byte[8];
					for (int idx=0; idx<_DEFAULT_IV.Length; idx++)
					{
						// Each byte is its index plus one, so the IV holds 1 through 8.
						_DEFAULT_IV[idx] = (byte)(1 + idx);
					}
				}
				return _DEFAULT_IV;
			}
		}
		/// <summary>
		/// 24-byte key used by the file methods when the caller passes null; built once the same
		/// way as the IV, giving bytes 1 through 24.
		/// </summary>
		public static byte[] DEFAULT_3DES_KEY
		{
			get
			{
				if (_DEFAULT_3DES_KEY == null)
				{
					_DEFAULT_3DES_KEY = new byte[24];
					for (int idx=0; idx<_DEFAULT_3DES_KEY.Length; idx++)
					{
						_DEFAULT_3DES_KEY[idx] = (byte)(1 + idx);
					}
				}
				return _DEFAULT_3DES_KEY;
			}
		}

		#endregion

		public CryptoUtil()
		{
		}

	
		#region RSA static methods

		/// <summary>
		/// Opens an RSA provider bound to the named CSP key container, located or created as the
		/// flags direct; the result is what EncryptData_RSA and DecryptData_RSA take.
		/// </summary>
		public static RSACryptoServiceProvider GetRSACryptoServiceProvider(string container, CspProviderFlags flag)
		{
			CspParameters cspParams = new CspParameters();
			cspParams.KeyContainerName = container;
			cspParams.Flags = flag;

			return new RSACryptoServiceProvider(cspParams);
		}
		
		#endregion

		#region Hash static methods
		public static byte[] ComputeHash(uint alg, byte[] input)
		{
			// Only CALG_MD5 is handled and yields a 16-byte digest; any other ALG_ID falls through
			// to null, so callers must check the result.
			switch(alg)
			{
				case CALG_MD5:
				{
					var md = new MD5CryptoServiceProvider();
					return md.ComputeHash(input);
				}
			}
			return null;
		}

		#endregion

		#region	Encryption static methods

		/// <summary>
		/// Returns the 3DES-CBC ciphertext of inData, or null for an unknown algorithm or any
		/// failure such as null input or a key length TripleDES rejects. PKCS7 always adds 1 to 8
		/// bytes: 10 input bytes give 16, 16 give 24, and empty input gives one 8-byte block.
		/// </summary>
		public static byte[] EncryptData(uint alg, byte[] inData, byte[] key)
		{
			byte[] outData = null;
			switch(alg)
			{
				case CALG_3DES:
				{
					try
					{
						var inStream = new MemoryStream(inData);
						var outStream = new MemoryStream();
						// The read buffer is as long as the whole input, so the loop normally
						// makes a single pass.
						var data = new byte[inData.Length];
						long pos = 0;
						long len = inStream.Length;

						var des = new TripleDESCryptoServiceProvider();
						des.Padding = PaddingMode.PKCS7;
						des.Mode = CipherMode.CBC;
						var transform = des.CreateEncryptor(key, DEFAULT_IV);
						var encryptStream = new CryptoStream(outStream, transform, CryptoStreamMode.Write);
						while(pos < len)
						{
							var readBytes = inStream.Read(data, 0, data.Length);
							encryptStream.Write(data, 0, readBytes);
							pos += readBytes;
						}
						// Closing the CryptoStream flushes the final padded block into outStream;
						// reading the array before this would lose it. MemoryStream.ToArray still
						// works after the stream is closed.
						encryptStream.Close();
						outData = outStream.ToArray();
					}
					catch (Exception)
					{
						outData = null;
					}
					break;
				}
			}
			return outData;
		}

		/// <summary>
		/// Encrypts inData in 100-byte chunks and concatenates the ciphertexts. The chunk must fit
		/// the PKCS#1 v1.5 limit of modulus length minus 11, e.g. 117 for a 1024-bit key; a smaller
		/// key makes Encrypt throw and the method return null. Empty input also returns null.
		/// </summary>
		public static byte[] EncryptData_RSA(byte[] inData, RSACryptoServiceProvider rsa)
		{
			byte[] outData = null;
			try
			{
				int maxDataSize = 100;
				// Count of full chunks: 250 bytes give (250 - 50) / 100 = 2. The extra pass at idx
				// == partCount takes the 50-byte tail from offset 200; at an exact multiple the
				// tail is 0 and the loop stops.
				int partCount = (inData.Length - (inData.Length%maxDataSize)) / maxDataSize;
				for(int idx=0; idx <= partCount; idx++)
				{
					byte[] subInData = null;
					if (idx < partCount)
					{
						subInData = new byte[maxDataSize];
						Util.CopyArray(inData, idx * maxDataSize, subInData, 0, subInData.Length);
					}
					else
					{
						int remainSize = inData.Length % (maxDataSize);
						if (remainSize <= 0) break;
						subInData = new byte[remainSize];
						Util.CopyArray(inData, inData.Length - subInData.Length, subInData, 0, subInData.Length);
					}

					// false selects PKCS#1 v1.5 rather than OAEP, which DecryptData_RSA must
					// match; each result is one modulus-length block regardless of chunk size.
					byte[] subOutData = rsa.Encrypt(subInData, false);
					if (subOutData != null)
					{
						if (outData == null) 
						{
							outData = new byte[subOutData.Length];
							Util.CopyArray(subOutData, 0, outData, 0, subOutData.Length);
						}
						else
						{
							// The output array is rebuilt on every chunk after the first, as the
							// earlier output followed by the new block.
							byte[] oldOutData = new byte[outData.Length];
							Util.CopyArray(outData, 0, oldOutData, 0, outData.Length);
							outData = new byte[oldOutData.Length + subOutData.Length];
							Util.CopyArray(oldOutData, 0, outData, 0, oldOutData.Length);
							Util.CopyArray(subOutData, 0, outData, oldOutData.Length, subOutData.Length);
						}
					}
				}
			}
			catch (Exception)
			{
				outData = null;
			}
			return outData;
		}
		#endregion

		#region Decryption static methods

		/// <summary>
		/// Reverses EncryptData_RSA by cutting inData into modulus-length blocks, the size each
		/// encrypted chunk occupies, and concatenating the plaintexts. A length that is not a
		/// multiple of the modulus leaves a short trailing block that fails to decrypt; any failure
		/// returns null.
		/// </summary>
		public static byte[] DecryptData_RSA(byte[] inData, RSACryptoServiceProvider rsa)
		{
			byte[] outData = null;
			try
			{
				// Read from the public parameters only; a 1024-bit key gives 128, so 384 input
				// bytes make 3 blocks.
				int maxDataSize = rsa.ExportParameters(false).Modulus.Length;
				int partCount = (inData.Length - (inData.Length % maxDataSize)) / maxDataSize;
				for(int idx=0; idx <= partCount; idx++)
				{
					byte[] subInData = null;
					if (idx < partCount)
					{
						subInData = new byte[maxDataSize];
						Util.CopyArray(inData, idx * maxDataSize, subInData, 0, subInData.Length);
					}
					else
					{
						int remainSize = inData.Length % maxDataSize;
						if (remainSize <= 0) break;
						subInData = new byte[remainSize];
						Util.CopyArray(inData, inData.Length - subInData.Length, subInData, 0, subInData.Length);
					}

					byte[] subOutData = rsa.Decrypt(subInData, false);
					if (subOutData != null)
					{
						if (outData == null) 
						{
							outData = new byte[subOutData.Length];
							Util.CopyArray(subOutData, 0, outData, 0, subOutData.Length);
						}
						else
						{
							byte[] oldOutData = new byte[outData.Length];
							Util.CopyArray(outData, 0, oldOutData, 0, outData.Length);
							outData = new byte[oldOutData.Length + subOutData.Length];
							Util.CopyArray(oldOutData, 0, outData, 0, oldOutData.Length);
							Util.CopyArray(subOutData, 0, outData, oldOutData.Length, subOutData.Length);
						}
					}
				}
			}
			catch (Exception)
			{
				outData = null;
			}
			return outData;
		}
		/// <summary>
		/// Inverse of EncryptData with the same mode, padding and IV; returns null for an unknown
		/// algorithm, a wrong key, or ciphertext whose padding does not check out.
		/// </summary>
		public static byte[] DecryptData(uint alg, byte[] inData, byte[] key)
		{
			byte[] outData = null;
			switch(alg)
			{
				case CALG_3DES:
				{
					try
					{
						var inStream = new MemoryStream(inData);
						var outStream = new MemoryStream();
						var data = new byte[inData.Length];
						long pos = 0;
						long len = inStream.Length;

						var des = new TripleDESCryptoServiceProvider();
						des.Padding = PaddingMode.PKCS7;
						des.Mode = CipherMode.CBC;
						var transform = des.CreateDecryptor(key, DEFAULT_IV);
						var decryptStream = new CryptoStream(outStream, transform, CryptoStreamMode.Write);
						while(pos < len)
						{
							var readBytes = inStream.Read(data, 0, data.Length);
							decryptStream.Write(data, 0, readBytes);
							pos += readBytes;
						}
						// Padding is verified and stripped on close, so a wrong key or truncated
						// ciphertext throws here and is caught.
						decryptStream.Close();
						outData = outStream.ToArray();
					}
					catch (Exception)
					{
						outData = null;
					}
					break;
				}
			}
			return outData;
		}


		#endregion

		#region File encryption/decryption static methods
		/// <summary>
		/// Reads the whole input file, encrypts it with EncryptData and writes the ciphertext,
		/// returning true on success. If encryption returns null, the Length access throws and the
		/// result is false, with the output file already created empty.
		/// </summary>
		public static bool EncryptFile(uint alg, string inFileName, string outFileName, byte[] key)
		{
			bool bResult = false;
			switch(alg)
			{
				case CALG_3DES:
				{
					try
					{
						var inFile = new FileStream(inFileName, FileMode.Open);
						var outFile = new FileStream(outFileName, FileMode.Create);

						var inData = new byte[inFile.Length];
						inFile.Read(inData, 0, inData.Length);
						inFile.Close();

						// DecryptFile falls back to the same key, so files written without a key
						// read back the same way.
						var outData = EncryptData(CALG_3DES, inData, key ?? DEFAULT_3DES_KEY);
						outFile.Write(outData, 0, outData.Length);
						outFile.Close();

						bResult = true;
					}
					catch (Exception)
					{
						bResult = false;
					}
					break;
				}
			}
			return bResult;
		}
		/// <summary>
		/// Mirror of EncryptFile using DecryptData; a wrong key or a file that is not valid
		/// ciphertext ends in false and an empty output file.
		/// </summary>
		public static bool DecryptFile(uint alg, string inFileName, string outFileName, byte[] key)
		{
			bool bResult = false;
			switch(alg)
			{
				case CALG_3DES:
				{
					try
					{
						var inFile = new FileStream(inFileName, FileMode.Open);
						var outFile = new FileStream(outFileName, FileMode.Create);

						var inData = new byte[inFile.Length];
						inFile.Read(inData, 0, inData.Length);
						inFile.Close();

						var outData = DecryptData(CALG_3DES, inData, key ?? DEFAULT_3DES_KEY);
						outFile.Write(outData, 0, outData.Length);
						outFile.Close();

						bResult = true;
					}
					catch (Exception)
					{
						bResult = false;
					}
					break;
				}
			}
			return bResult;
		}
		#endregion

	}
}
