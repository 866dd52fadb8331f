public static class NetUtil
{
	private const int KeyMultiplier = 16807;

	private const int KeyIncrement = 13;

	// block check character: the XOR of the bytes
	public static byte BCC(byte[] data, int offset, int count)
	{
		byte result = 0;
		for (int i = offset; i < offset + count; i++)
		{
			result ^= data[i];
		}
		return result;
	}

	// the four bytes as they lie in memory; callers turn them to network order
	public static int BytesToInt(byte[] buffer, int offset)
	{
		return System.BitConverter.ToInt32(buffer, offset);
	}

	public static void IntToBytes(int value, byte[] buffer)
	{
		System.BitConverter.GetBytes(value).CopyTo(buffer, 0);
	}

	// the protocol's stream cipher: the key generator steps once for each byte, which is XORed with it
	public static void EncryptBytes(int key, byte[] buffer, int offset, int count)
	{
		for (int i = offset; i < offset + count; i++)
		{
			key = key * KeyMultiplier + KeyIncrement;
			buffer[i] ^= (byte)(key >> 16);
		}
	}

	public static void DecryptBytes(int key, byte[] buffer, int offset, int count)
	{
		NetUtil.EncryptBytes(key, buffer, offset, count);
	}
}
