/// <summary>
/// Decrypt XORs every character with key, keeping the low 16 bits. Applying the same key again
/// restores the input.
/// </summary>
internal sealed class StringDecryptor
{  
	public static string Decrypt(string value, int key)
	{
		int index = value.Length;
		char[] charArray = value.ToCharArray();
		while (--index >= 0)
		{
			charArray[index] = (char)(charArray[index] ^ key);
		}
		return new string(charArray);
	}
}
