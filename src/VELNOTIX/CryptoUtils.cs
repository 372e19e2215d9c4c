using System;
using System.Runtime.InteropServices;

using UnityEngine;

namespace VELNOTIX
{
public class CryptoUtils 
{
	#if UNITY_EDITOR && UNITY_64
	[System.Runtime.InteropServices.DllImport("decryption_x64", EntryPoint = "decrypt")]
	#else
	[System.Runtime.InteropServices.DllImport("decryption", EntryPoint = "decrypt")]
	#endif
	public static extern bool decrypt([In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] data, uint length);

	#if UNITY_EDITOR && UNITY_64
	[System.Runtime.InteropServices.DllImport("decryption_x64", EntryPoint = "encrypt")]
	#else
	[System.Runtime.InteropServices.DllImport("decryption", EntryPoint = "encrypt")]
	#endif
	public static extern bool encrypt([In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] data, uint length);

	#if UNITY_EDITOR && UNITY_64
	[System.Runtime.InteropServices.DllImport("decryption_x64", EntryPoint = "block_size")]
	#else
	[System.Runtime.InteropServices.DllImport("decryption", EntryPoint = "block_size")]
	#endif
	public static extern System.UIntPtr block_size();

	public static byte[] ResizeArray(byte[] input, long newLength)
	{
		byte[] newArray = new byte[newLength];
		Array.Copy(input, 0, newArray, 0, Math.Min(input.Length, newLength));
		return newArray;
	}

	static void resizeIfNeccessary(ref byte[] data)
	{
		long bs, r, newLength;
		System.UIntPtr rawBs = block_size();

		bs = Convert.ToInt64(rawBs.ToUInt64());
		Debug.LogFormat("block size: {0}, {1}", bs, block_size().ToUInt64());
		r = data.Length % bs;

		if (r != 0)
		{
			newLength = data.Length + (bs - r);
			data = ResizeArray(data, newLength);
		}
	}

	public static bool EncryptData(ref byte[] data)
	{
		resizeIfNeccessary (ref data);
		return encrypt(data, Convert.ToUInt32(data.Length));
	}

	public static bool DecryptData(ref byte[] data)
	{
		resizeIfNeccessary (ref data);
		return decrypt(data, Convert.ToUInt32(data.Length));
	}
}
}
