/*
 * Holds a fixed block of UTF-8 text as XOR-masked bytes and hands out pieces of it as cached
 * strings. The static constructor unmasks the whole array in place once, before any getter can
 * run, so every later read sees plain UTF-8 bytes. Each GetTextN reads a fixed byte range of that
 * array, decodes it on its first call and keeps the result in the matching StringCache slot. The
 * twenty ranges follow one another with no gap or overlap, from offset 0 up to 367, the array's
 * full length.
 */
using System.Runtime.InteropServices;
using System.Text;

#pragma warning disable


namespace GarveVel.Text
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class StringTable
	{
		static StringTable()
		{
			StringTable.EncodedBytes = new byte[]
			{
				198, 194, 203, 204, 192, 220, 201, 131, 198, 194, 212, 205, 207, 196, 193, 203, 201, 222, 150, 211,
				205, 208, 210, 254, 243, 247, 232, 242, 222, 214, 218, 210, 239, 165, 196, 224, 237, 234, 226, 254,
				231, 192, 225, 226, 238, 226, 170, 243, 171, 240, 169, 212, 216, 244, 235, 216, 229, 202, 216, 218,
				249, 205, 221, 239, 128, 219, 171, 168, 191, 182, 165, 166, 141, 185, 169, 155, 140, 215, 160, 164,
				171, 152, 188, 168, 153, 190, 185, 180, 139, 176, 166, 186, 217, 199, 176, 190, 171, 252, 191, 168,
				143, 174, 165, 189, 233, 174, 130, 243, 165, 172, 252, 157, 233, 236, 190, 150, 145, 158, 138, 156,
				132, 148, 147, 130, 147, 134, 167, 156, 124, 66, 126, 75, 106, 109, 21, 21, 68, 85, 74, 86,
				16, 65, 124, 114, 88, 119, 105, 12, 85, 16, 4, 106, 103, 68, 8, 73, 112, 117, 92, 119,
				109, 62, 81, 124, 84, 61, 96, 98, 52, 44, 87, 69, 71, 58, 57, 68, 110, 59, 116, 124,
				127, 108, 104, 61, 125, 125, 117, 49, 122, 126, 119, 112, 4, 24, 13, 73, 30, 29, 3, 27,
				11, 7, 5, 19, 70, 14, 23, 69, 8, 30, 9, 12, 23, 13, 25, 25, 92, 3, 2, 30,
				0, 30, 16, 16, 56, 56, 16, 123, 29, 0, 10, 25, 21, 2, 18, 4, 26, 10, 45, 38,
				40, 52, 43, 54, 56, 43, 0, 30, 32, 42, 32, 37, 57, 48, 38, 52, 218, 195, 209, 228,
				207, 204, 196, 196, 204, 198, 231, 212, 207, 195, 200, 204, 217, 222, 214, 202, 219, 204, 200, 207,
				219, 195, 213, 242, 247, 243, 236, 246, 226, 234, 230, 238, 235, 220, 227, 235, 246, 244, 225, 243,
				227, 219, 199, 196, 222, 195, 219, 241, 255, 241, 251, 248, 206, 192, 228, 240, 226, 242, 215, 212,
				174, 179, 171, 129, 143, 129, 139, 136, 204, 183, 137, 140, 131, 170, 133, 151, 145, 213, 142, 200,
				159, 156, 136, 148, 132, 146, 132, 148, 146, 146, 149, 150, 190, 162, 190, 168, 186, 170, 227, 187,
				163, 175, 169, 165, 167, 179, 161
			};
			// Each byte is XORed with its own index and then with 170. The cast to byte keeps only
			// the low eight bits, so index 300 (0x12C) acts as 0x2C, and the effective mask is
			// (index & 255) ^ 170.
			for (int index = 0; index < StringTable.EncodedBytes.Length; index++)
			{
				// XOR undoes itself, so running this loop a second time would mask the bytes
				// again. The static constructor runs it exactly once per type load.
				StringTable.EncodedBytes[index] = (byte)(StringTable.EncodedBytes[index] ^ index ^ 170);
			}
		}

		/// <summary>
		/// Returns bytes 0 to 10 as a string. A null cache slot means the bytes are not yet
		/// decoded, so decoding happens on the first call and later calls return the stored
		/// instance.
		/// </summary>
		public static string GetText0()
		{
			string text;
			// If two threads both find the slot null, each decodes the same bytes and the later
			// write wins. The strings are equal, so callers see the same text either way.
			if ((text = StringTable.StringCache[0]) == null)
			{
				// The chained assignment stores into the cache and yields the same reference, so
				// text and the slot match when it returns.
				text = (StringTable.StringCache[0] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 0, 11));
			}
			return text;
		}

		public static string GetText1()
		{
			string text;
			if ((text = StringTable.StringCache[1]) == null)
			{
				// Counts are in bytes, not characters: a multi-byte UTF-8 sequence inside the
				// range produces fewer chars than the count.
				text = (StringTable.StringCache[1] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 11, 12));
			}
			return text;
		}

		public static string GetText2()
		{
			string text;
			if ((text = StringTable.StringCache[2]) == null)
			{
				text = (StringTable.StringCache[2] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 23, 26));
			}
			return text;
		}

		public static string GetText3()
		{
			string text;
			if ((text = StringTable.StringCache[3]) == null)
			{
				text = (StringTable.StringCache[3] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 49, 2));
			}
			return text;
		}

		public static string GetText4()
		{
			string text;
			if ((text = StringTable.StringCache[4]) == null)
			{
				// This is the longest slice, 124 bytes from offset 51, ending at 174 just before
				// GetText5 starts at 175.
				text = (StringTable.StringCache[4] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 51, 124));
			}
			return text;
		}

		public static string GetText5()
		{
			string text;
			if ((text = StringTable.StringCache[5]) == null)
			{
				text = (StringTable.StringCache[5] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 175, 42));
			}
			return text;
		}

		public static string GetText6()
		{
			string text;
			if ((text = StringTable.StringCache[6]) == null)
			{
				text = (StringTable.StringCache[6] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 217, 9));
			}
			return text;
		}

		public static string GetText7()
		{
			string text;
			if ((text = StringTable.StringCache[7]) == null)
			{
				text = (StringTable.StringCache[7] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 226, 2));
			}
			return text;
		}

		public static string GetText8()
		{
			string text;
			if ((text = StringTable.StringCache[8]) == null)
			{
				text = (StringTable.StringCache[8] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 228, 31));
			}
			return text;
		}

		public static string GetText9()
		{
			string text;
			if ((text = StringTable.StringCache[9]) == null)
			{
				text = (StringTable.StringCache[9] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 259, 11));
			}
			return text;
		}

		public static string GetText10()
		{
			string text;
			if ((text = StringTable.StringCache[10]) == null)
			{
				text = (StringTable.StringCache[10] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 270, 7));
			}
			return text;
		}

		public static string GetText11()
		{
			string text;
			if ((text = StringTable.StringCache[11]) == null)
			{
				text = (StringTable.StringCache[11] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 277, 6));
			}
			return text;
		}

		public static string GetText12()
		{
			string text;
			if ((text = StringTable.StringCache[12]) == null)
			{
				text = (StringTable.StringCache[12] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 283, 10));
			}
			return text;
		}

		public static string GetText13()
		{
			string text;
			if ((text = StringTable.StringCache[13]) == null)
			{
				text = (StringTable.StringCache[13] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 293, 20));
			}
			return text;
		}

		public static string GetText14()
		{
			string text;
			if ((text = StringTable.StringCache[14]) == null)
			{
				text = (StringTable.StringCache[14] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 313, 5));
			}
			return text;
		}

		public static string GetText15()
		{
			string text;
			if ((text = StringTable.StringCache[15]) == null)
			{
				text = (StringTable.StringCache[15] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 318, 22));
			}
			return text;
		}

		public static string GetText16()
		{
			string text;
			if ((text = StringTable.StringCache[16]) == null)
			{
				text = (StringTable.StringCache[16] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 340, 8));
			}
			return text;
		}

		public static string GetText17()
		{
			string text;
			if ((text = StringTable.StringCache[17]) == null)
			{
				text = (StringTable.StringCache[17] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 348, 10));
			}
			return text;
		}

		public static string GetText18()
		{
			string text;
			if ((text = StringTable.StringCache[18]) == null)
			{
				// A single byte always decodes to exactly one char, which is the replacement
				// character if that byte is not a valid one-byte UTF-8 sequence.
				text = (StringTable.StringCache[18] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 358, 1));
			}
			return text;
		}

		public static string GetText19()
		{
			string text;
			if ((text = StringTable.StringCache[19]) == null)
			{
				// This is the last slice: 359 + 8 = 367 equals EncodedBytes.Length, so no trailing
				// bytes go unread.
				text = (StringTable.StringCache[19] = Encoding.UTF8.GetString(StringTable.EncodedBytes, 359, 8));
			}
			return text;
		}

		/// <summary>
		/// The static constructor fills and unmasks this array. Every getter's offset and count is
		/// fixed against its 367-byte layout, so changing any byte run means re-deriving each later
		/// offset.
		/// </summary>
		internal static byte[] EncodedBytes;

		/// <summary>
		/// There is one slot per getter, indexed 0 to 19, and each starts as null until its getter
		/// first runs. A getter added past index 19 would need this array enlarged, or it would
		/// throw IndexOutOfRangeException.
		/// </summary>
		internal static string[] StringCache = new string[20];
	}
}
