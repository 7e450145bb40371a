/*
 * Parses a framed stream: a length-prefixed header XORed with a repeating four-byte key, then read
 * past, and a payload that ju.dty or a plain copy writes into a rewound MemoryStream.
 */
using System.IO;

internal class StreamDecoder
{
	public static MemoryStream ReadDecodedStream(Stream input)
	{
		BinaryReader reader = new BinaryReader(input);
		reader.ReadBoolean();
		// Only the second flag byte is used; it picks the payload path.
		bool transformed = reader.ReadBoolean();
		int headerLength = reader.ReadUInt16();
		byte[] header = new byte[headerLength];
		reader.Read(header, 0, headerLength);
		byte[] key = new byte[4];
		reader.Read(key, 0, 4);
		for (int i = 0; i < headerLength; i++)
		{
			// The key byte cycles, so header byte 5 uses key[1].
			header[i] = (byte)(header[i] ^ key[i % 4]);
		}
		new BinaryReader(new MemoryStream(header, false)).ReadString();
		MemoryStream result = new MemoryStream();
		if (transformed)
		{
			ju.dty(reader.BaseStream, result);
		}
		else
		{
			CopyStream(reader.BaseStream, result);
		}
		result.Position = 0L;
		return result;
	}

	private static void CopyStream(Stream source, Stream target)
	{
		byte[] buffer = new byte[4096];
		while (true)
		{
			int read = source.Read(buffer, 0, buffer.Length);
			// A zero count means the input has ended.
			if (read <= 0)
			{
				return;
			}
			target.Write(buffer, 0, read);
		}
	}
}
