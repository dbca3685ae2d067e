/*
 * Adds helper types to ConfigurationRoot: unsigned big-integer arithmetic, machine identifiers, a
 * key store and a table-driven checksum. BigIntegerMath works on BigUInt values stored as
 * little-endian arrays of 32-bit digits; its GCD and modular-inverse routines are built on the %
 * operator and on DivideWithRemainder. NetworkAdapterInfo and MachineInfo call Win32 APIs through
 * P/Invoke, and any failure produces a fixed fallback string rather than an exception. ItemStore
 * holds a 32-byte key together with RSA key XML and can read that pair from several text and file
 * layouts. HashProvider keeps a static lookup table that one of its Initialize overloads must
 * build before ComputeHash is called.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace App.Configuration;

internal sealed partial class ConfigurationRoot
{
	private sealed partial class BigIntegerMath
	{
		/// <summary>
		/// Shifts toward higher digits in two stages: whole 32-bit digits (bits &gt;&gt; 5), then
		/// the remaining 0–31 bits. For one digit 0x80000001 shifted by 1, digit 0 becomes 2 and
		/// the carried top bit makes digit 1 equal to 1.
		/// </summary>
		public static BigUInt ShiftLeft(BigUInt value, int bits)
		{
			if (bits == 0)
			{
				return new BigUInt(value, value.Length + 1u);
			}
			int digitShift = bits >> 5;
			bits &= 31;
			// Reserves one extra digit to catch bits shifted out of the top digit, on top of the
			// digitShift zero digits added below.
			BigUInt result = new BigUInt(Sign.Positive, value.Length + 1u + (uint)digitShift);
			uint index = 0u;
			uint length = value.Length;
			if (bits == 0)
			{
				while (index < length)
				{
					result.Digits[(long)index + digitShift] = value.Digits[index];
					index++;
				}
			}
			else
			{
				uint carry = 0u;
				while (index < length)
				{
					uint digit = value.Digits[index];
					result.Digits[(long)index + digitShift] = (digit << bits) | carry;
					// Keeps the high bits pushed out of this digit so they become the low bits of
					// the next result digit.
					carry = digit >> 32 - bits;
					index++;
				}
				result.Digits[(long)index + digitShift] = carry;
			}
			result.Normalize();
			return result;
		}

		/// <summary>
		/// Removes digitShift whole digits, then shifts the remaining bits, walking from the top
		/// digit down. Each lower result digit receives the low bits of the digit above it. C#
		/// masks a uint shift count to five bits, so shifting by bits has the same effect as
		/// shifting by bitShift.
		/// </summary>
		public static BigUInt ShiftRight(BigUInt value, int bits)
		{
			if (bits == 0)
			{
				return new BigUInt(value);
			}
			int digitShift = bits >> 5;
			int bitShift = bits & 0x1F;
			BigUInt result = new BigUInt(Sign.Positive, value.Length - (uint)digitShift + 1u);
			// The loop post-decrements, so it writes indices Length-2 down to 0 and leaves the top
			// result digit zero.
			uint index = (uint)(result.Digits.Length - 1);
			if (bitShift == 0)
			{
				while (index-- > 0)
				{
					result.Digits[index] = value.Digits[index + digitShift];
				}
			}
			else
			{
				uint carry = 0u;
				while (index-- > 0)
				{
					uint digit = value.Digits[index + digitShift];
					result.Digits[index] = (digit >> bits) | carry;
					carry = digit << 32 - bits;
				}
			}
			result.Normalize();
			return result;
		}

		/// <summary>
		/// Single-digit multiply with a 64-bit carry. For a digit 0xFFFFFFFF times 2 the product is
		/// 0x1FFFFFFFE: the result gets digit 0xFFFFFFFE and a carry digit of 1. The do-while reads
		/// digit 0 even when Length is zero.
		/// </summary>
		public static BigUInt MultiplyByDigit(BigUInt value, uint factor)
		{
			BigUInt result = new BigUInt(Sign.Positive, value.Length + 1u);
			uint index = 0u;
			ulong carry = 0uL;
			uint next;
			do
			{
				carry += (ulong)value.Digits[index] * (ulong)factor;
				result.Digits[index] = (uint)carry;
				carry >>= 32;
				next = index + 1u;
				index = next;
			}
			while (next < value.Length);
			result.Digits[index] = (uint)carry;
			result.Normalize();
			return result;
		}

		/// <summary>
		/// Schoolbook multiplication that adds left × right into result starting at resultOffset.
		/// Each nonzero left digit adds a row of partial products, and the start of each row moves
		/// up one digit. The caller must provide at least leftLength + rightLength digits from
		/// resultOffset.
		/// </summary>
		public unsafe static void MultiplyAccumulate(uint[] left, uint leftOffset, uint leftLength, uint[] right, uint rightOffset, uint rightLength, uint[] result, uint resultOffset)
		{
			fixed (uint* leftBase = left, rightBase = right, resultBase = result)
			{
				uint* leftDigit = leftBase + leftOffset;
				uint* leftEnd = leftDigit + leftLength;
				uint* rightStart = rightBase + rightOffset;
				uint* rightEnd = rightStart + rightLength;
				uint* resultStart = resultBase + resultOffset;
				while (leftDigit < leftEnd)
				{
					// Skipping a zero left digit is only a shortcut, since such a row would add
					// nothing.
					if (*leftDigit != 0)
					{
						ulong carry = 0uL;
						uint* resultDigit = resultStart;
						uint* rightDigit = rightStart;
						while (rightDigit < rightEnd)
						{
							carry += (ulong)(*leftDigit) * (ulong)(*rightDigit) + *resultDigit;
							*resultDigit = (uint)carry;
							carry >>= 32;
							rightDigit++;
							resultDigit++;
						}
						// The row's final carry is stored, not added, in the digit just past that
						// row's span.
						if (carry != 0)
						{
							*resultDigit = (uint)carry;
						}
					}
					leftDigit++;
					resultStart++;
				}
			}
		}

		/// <summary>
		/// Same row-by-row product as MultiplyAccumulate, but writes stop at resultLength digits.
		/// Partial products and carries that would fall past resultEnd are dropped, so only the
		/// lowest resultLength digits of the sum are kept.
		/// </summary>
		public unsafe static void MultiplyAccumulateRange(uint[] left, int leftOffset, int leftLength, uint[] right, int rightOffset, int rightLength, uint[] result, int resultOffset, int resultLength)
		{
			fixed (uint* leftBase = left, rightBase = right, resultBase = result)
			{
				uint* leftDigit = leftBase + leftOffset;
				uint* leftEnd = leftDigit + leftLength;
				uint* rightStart = rightBase + rightOffset;
				uint* rightEnd = rightStart + rightLength;
				uint* resultStart = resultBase + resultOffset;
				uint* resultEnd = resultStart + resultLength;
				while (leftDigit < leftEnd)
				{
					if (*leftDigit != 0)
					{
						ulong carry = 0uL;
						uint* resultDigit = resultStart;
						for (uint* rightDigit = rightStart; rightDigit < rightEnd && resultDigit < resultEnd; rightDigit++, resultDigit++)
						{
							carry += (ulong)(*leftDigit) * (ulong)(*rightDigit) + *resultDigit;
							*resultDigit = (uint)carry;
							carry >>= 32;
						}
						if (carry != 0 && resultDigit < resultEnd)
						{
							*resultDigit = (uint)carry;
						}
					}
					leftDigit++;
					resultStart++;
				}
			}
		}

		/// <summary>
		/// Runs Euclid's algorithm on full big values until the smaller operand fits in one digit,
		/// then finishes with binary GCD on 32-bit words. Example gcd(12, 18): u=12, v=18%12=6; one
		/// common factor of two gives 6 and 3 with shift 1; u reduces to 3, v-u gives 0, and the
		/// result is 3&lt;&lt;1 = 6.
		/// </summary>
		public static BigUInt GreatestCommonDivisor(BigUInt a, BigUInt b)
		{
			BigUInt x = a;
			BigUInt y = b;
			BigUInt result = y;
			while (x.Length > 1)
			{
				result = x;
				x = y % x;
				y = result;
			}
			// A zero here means the previous divisor, kept in result, divided evenly and is the
			// GCD. When the loop never ran, that is b.
			if (x == 0u)
			{
				return result;
			}
			uint u = x.Digits[0];
			uint v = y % u;
			int shift = 0;
			// Common factors of two are counted once in shift and put back by the final left
			// shift.
			while (((v | u) & 1) == 0)
			{
				v >>= 1;
				u >>= 1;
				shift++;
			}
			while (v != 0)
			{
				while ((v & 1) == 0)
				{
					v >>= 1;
				}
				while ((u & 1) == 0)
				{
					u >>= 1;
				}
				if (v >= u)
				{
					// The difference of two odd numbers is even, so halving it at once keeps the
					// same GCD.
					v = (v - u) >> 1;
				}
				else
				{
					u = (u - v) >> 1;
				}
			}
			return (BigUInt)(u << shift);
		}

		/// <summary>
		/// Extended Euclid with unsigned coefficients that take turns, so the sign is settled by
		/// which remainder reaches 1 first. Example, inverse of 3 mod 7: x becomes 2 and a becomes
		/// 1, so 7-2 = 5 is returned, and 3·5 = 15 ≡ 1. Returns 0 when value and modulus share a
		/// factor.
		/// </summary>
		public static uint ModularInverseDigit(BigUInt value, uint modulus)
		{
			uint a = modulus;
			uint b = value % modulus;
			uint x = 0u;
			uint y = 1u;
			while (b != 0)
			{
				if (b == 1)
				{
					return y;
				}
				x += a / b * y;
				a %= b;
				if (a == 0)
				{
					break;
				}
				if (a == 1)
				{
					return modulus - x;
				}
				y += b / a * x;
				b %= a;
			}
			return 0u;
		}

		/// <summary>
		/// Extended Euclid for multi-digit moduli. It keeps only the last two quotients and
		/// remainders, and the coefficient update lags two steps behind the division. Each update
		/// goes through the Subtract of a ModularMultiplier built for modulus.
		/// </summary>
		public static BigUInt ModularInverse(BigUInt value, BigUInt modulus)
		{
			if (modulus.Length == 1)
			{
				return (BigUInt)ModularInverseDigit(value, modulus.Digits[0]);
			}
			BigUInt[] coefficients = new BigUInt[2] { (BigUInt)0u, (BigUInt)1u };
			BigUInt[] quotients = new BigUInt[2];
			BigUInt[] remainders = new BigUInt[2] { (BigUInt)0u, (BigUInt)0u };
			int step = 0;
			BigUInt dividend = modulus;
			BigUInt divisor = value;
			ModularMultiplier reducer = new ModularMultiplier(modulus);
			while (divisor != 0u)
			{
				if (step > 1)
				{
					BigUInt next = reducer.Subtract(coefficients[0], coefficients[1] * quotients[0]);
					coefficients[0] = coefficients[1];
					coefficients[1] = next;
				}
				BigUInt[] division = DivideWithRemainder(dividend, divisor);
				quotients[0] = quotients[1];
				quotients[1] = division[0];
				remainders[0] = remainders[1];
				remainders[1] = division[1];
				dividend = divisor;
				divisor = division[1];
				step++;
			}
			// remainders[0] holds the last nonzero remainder, the GCD. Any value other than 1
			// means no inverse exists.
			if (remainders[0] != 1u)
			{
				throw new ArithmeticException(StringLookup.GetString(0x4A6C));
			}
			return reducer.Subtract(coefficients[0], coefficients[1] * quotients[0]);
		}
	}

	internal class NetworkAdapterInfo
	{
		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
		public static extern int GetAdaptersInfo(nint adapterInfo, ref long bufferLength);

		/// <summary>
		/// The buffer starts at one AdapterInfo in size. When the call returns 111, the size it
		/// wrote back is used to reallocate and retry. Only the first adapter record is formatted,
		/// one byte at a time. Any exception leaves an empty string.
		/// </summary>
		internal static string GetMacAddress()
		{
			string address = string.Empty;
			try
			{
				long size = Marshal.SizeOf(typeof(AdapterInfo));
				nint buffer = Marshal.AllocHGlobal(new IntPtr(size));
				int status = GetAdaptersInfo(buffer, ref size);
				if (status == 111)
				{
					buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(size));
					status = GetAdaptersInfo(buffer, ref size);
				}
				if (status == 0)
				{
					AdapterInfo adapter = (AdapterInfo)Marshal.PtrToStructure(buffer, typeof(AdapterInfo));
					for (int i = 0; i < adapter.AddressLength; i++)
					{
						address += adapter.Address[i].ToString(StringLookup.GetString(0x449C));
					}
					Marshal.FreeHGlobal(buffer);
				}
				else
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
			catch
			{
			}
			if (address == string.Empty)
			{
				address = "";
			}
			return address;
		}
	}

	internal class MachineInfo
	{
		[DllImport("Kernel32.dll", EntryPoint = "CreateFile")]
		private static extern nint CreateFile(string fileName, uint desiredAccess, int shareMode, nint securityAttributes, int creationDisposition, int flagsAndAttributes, nint templateFile);

		[DllImport("Kernel32.dll", EntryPoint = "CloseHandle")]
		private static extern bool CloseHandle(nint handle);

		[DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
		internal static extern bool DeviceIoControl(nint device, uint ioControlCode, nint inBuffer, uint inBufferSize, [Out] nint outBuffer, uint outBufferSize, ref uint bytesReturned, nint overlapped);

		/// <summary>
		/// Tries up to 16 device paths, each formed by appending the index to a looked-up prefix.
		/// For each, it sends a standard device-property query into a 1024-byte buffer. The first
		/// non-empty serial wins; otherwise a looked-up fallback string is returned.
		/// </summary>
		internal static string GetDiskSerial()
		{
			try
			{
				for (int i = 0; i < 16; i++)
				{
					string devicePath = StringLookup.GetString(0x4A86) + i;
					// Win32NT opens the indexed path with share mode 3 and creation disposition 3.
					// Other platforms open one fixed looked-up path on every pass.
					nint handle = ((Environment.OSVersion.Platform == PlatformID.Win32NT) ? CreateFile(devicePath, 0u, 3, IntPtr.Zero, 3, 0, IntPtr.Zero) : CreateFile(StringLookup.GetString(0x4AAC), 0u, 0, IntPtr.Zero, 1, 0, IntPtr.Zero));
					if (handle != -1)
					{
						StoragePropertyQuery query = default(StoragePropertyQuery);
						query.PropertyId = StoragePropertyId.StorageDeviceProperty;
						query.QueryType = StorageQueryType.PropertyStandardQuery;
						uint querySize = (uint)Marshal.SizeOf(typeof(StoragePropertyQuery));
						nint queryBuffer = Marshal.AllocHGlobal((int)querySize);
						Marshal.StructureToPtr(query, queryBuffer, fDeleteOld: true);
						nint outputBuffer = Marshal.AllocHGlobal(1024);
						uint bytesReturned = 0u;
						if (DeviceIoControl(handle, 2954240u, queryBuffer, querySize, outputBuffer, 1024u, ref bytesReturned, IntPtr.Zero))
						{
							StorageDeviceDescriptor descriptor = (StorageDeviceDescriptor)Marshal.PtrToStructure(outputBuffer, typeof(StorageDeviceDescriptor));
							long outputAddress = outputBuffer.ToInt64();
							string serial = string.Empty;
							// The serial offset is relative to the start of the output buffer, and
							// zero means the descriptor has no serial.
							if (descriptor.SerialNumberOffset != 0)
							{
								serial = Marshal.PtrToStringAnsi((IntPtr)(outputAddress + descriptor.SerialNumberOffset));
							}
							if (serial != null && serial.Length > 0)
							{
								Marshal.FreeHGlobal(outputBuffer);
								Marshal.FreeHGlobal(queryBuffer);
								CloseHandle(handle);
								return serial;
							}
						}
						Marshal.FreeHGlobal(outputBuffer);
						Marshal.FreeHGlobal(queryBuffer);
					}
					CloseHandle(handle);
				}
			}
			catch
			{
			}
			return StringLookup.GetString(0x4AC8);
		}
	}

	/// <summary>
	/// Holds a 32-byte key, RSA key XML and a flag that records whether the key came from a legacy
	/// layout. Loaders fill these fields from raw, decimal-string or base64|XML forms, and failures
	/// are swallowed.
	/// </summary>
	internal sealed class ItemStore
	{
		private RsaProvider rsaProvider;

		private byte[] keyData;

		private string keyXml;

		private bool legacyFlag;

		public ItemStore()
		{
			keyData = new byte[0];
			keyXml = "";
			try
			{
				// A new store starts with 32 random bytes, so it has a usable key before any load.
				RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
				keyData = new byte[32];
				random.GetBytes(keyData);
				rsaProvider = new RsaProvider();
				legacyFlag = false;
			}
			catch
			{
			}
		}

		/// <summary>
		/// A file of exactly 32 bytes is taken as a raw key and sets the legacy flag. Otherwise the
		/// first line is split on '|' into a base64 key and RSA XML.
		/// </summary>
		internal void LoadFromFile(string path)
		{
			try
			{
				FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				BinaryReader binaryReader = new BinaryReader(input);
				bool loaded = false;
				if (binaryReader.BaseStream.Length == 32L)
				{
					SetKeyData(new byte[binaryReader.BaseStream.Length]);
					SetKeyData(binaryReader.ReadBytes((int)binaryReader.BaseStream.Length));
					loaded = true;
					legacyFlag = true;
				}
				binaryReader.Close();
				input.Close();
				if (!loaded)
				{
					legacyFlag = false;
					using StreamReader streamReader = new StreamReader(path);
					string[] parts = streamReader.ReadLine().Split('|');
					keyData = Convert.FromBase64String(parts[0]);
					keyXml = parts[1];
					rsaProvider = new RsaProvider();
					GetRsaProvider().FromXmlString(keyXml);
					// Comparing lengths with the public-only export detects stored XML that is not
					// exactly the public form. Such XML is replaced by the full private export.
					if (keyXml.Length != GetRsaProvider().ToXmlString(includePrivateParameters: false).Length)
					{
						keyXml = GetRsaProvider().ToXmlString(includePrivateParameters: true);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Input length picks the layout: empty gives fresh random bytes; 32 characters each become
		/// one byte; 96 characters are 32 three-digit decimal groups; anything else is base64|XML.
		/// </summary>
		internal void LoadFromString(string text)
		{
			try
			{
				text = text.Trim();
				try
				{
					if (text == string.Empty || text.Length == 0)
					{
						RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
						keyData = new byte[32];
						random.GetBytes(keyData);
						rsaProvider = new RsaProvider();
						legacyFlag = false;
						return;
					}
					if (text.Length == 32)
					{
						keyData = new byte[32];
						for (int i = 0; i < 32; i++)
						{
							// The cast keeps only the low 8 bits of each UTF-16 char. The legacy
							// flag is left as it was.
							keyData[i] = (byte)text.ToCharArray()[i];
						}
						return;
					}
					if (text.Length == 96)
					{
						keyData = new byte[32];
						for (int j = 0; j < 32; j++)
						{
							// Each group of three digits, e.g. "065", becomes byte 65. A group
							// above 255 throws and falls through to the catch below.
							keyData[j] = Convert.ToByte(text.Substring(j * 3, 3));
						}
						legacyFlag = true;
						return;
					}
					legacyFlag = false;
					string[] parts = text.Split('|');
					keyData = Convert.FromBase64String(parts[0]);
					keyXml = parts[1];
					rsaProvider = new RsaProvider();
					GetRsaProvider().FromXmlString(keyXml);
					if (keyXml.Length != GetRsaProvider().ToXmlString(includePrivateParameters: false).Length)
					{
						keyXml = GetRsaProvider().ToXmlString(includePrivateParameters: true);
					}
				}
				catch
				{
					// On any parse failure the store gets a new random key and reloads the RSA
					// provider from whatever keyXml holds at that point.
					RNGCryptoServiceProvider fallbackRandom = new RNGCryptoServiceProvider();
					keyData = new byte[32];
					fallbackRandom.GetBytes(keyData);
					rsaProvider = new RsaProvider();
					GetRsaProvider().FromXmlString(keyXml);
					legacyFlag = false;
				}
			}
			catch
			{
			}
		}

		internal void SaveToFile(string path)
		{
			try
			{
				using StreamWriter streamWriter = new StreamWriter(path);
				// Writes the key first, then the XML, the same order the loaders read.
				streamWriter.Write(Convert.ToBase64String(keyData) + StringLookup.GetString(0x4ADA) + keyXml);
			}
			catch
			{
			}
		}

		public override string ToString()
		{
			return Convert.ToBase64String(keyData) + StringLookup.GetString(0x4ADA) + keyXml;
		}

		/// <summary>
		/// Exports only public RSA parameters. If that fails, only the base64 key is returned.
		/// </summary>
		public string ExportKey()
		{
			try
			{
				return Convert.ToBase64String(keyData) + StringLookup.GetString(0x4ADA) + GetRsaProvider().ToXmlString(includePrivateParameters: false);
			}
			catch
			{
				return Convert.ToBase64String(keyData);
			}
		}

		public byte[] GetKeyData()
		{
			return keyData;
		}

		public void SetKeyData(byte[] data)
		{
			keyData = data;
		}

		public bool GetLegacyFlag()
		{
			return legacyFlag;
		}

		public void SetLegacyFlag(bool value)
		{
			legacyFlag = value;
		}

		/// <summary>
		/// Any failure returns an empty array, never null.
		/// </summary>
		private static byte[] ReadAllBytes(string path)
		{
			try
			{
				byte[] data = null;
				FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				try
				{
					data = new byte[fileStream.Length];
					fileStream.Read(data, 0, data.Length);
				}
				finally
				{
					fileStream.Close();
				}
				return data;
			}
			catch
			{
				return new byte[0];
			}
		}

		public ItemStore(RsaProvider provider)
		{
			keyData = new byte[0];
			keyXml = "";
			try
			{
				// The null check throws inside the try, so the exception is swallowed and
				// rsaProvider stays null until GetRsaProvider creates one.
				if (provider == null)
				{
					throw new ArgumentNullException(StringLookup.GetString(0x4AE0));
				}
				SetRsaProvider(provider);
				legacyFlag = false;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Creates a provider on first use, so callers get a non-null provider unless construction
		/// throws.
		/// </summary>
		public RsaProvider GetRsaProvider()
		{
			try
			{
				if (rsaProvider == null)
				{
					rsaProvider = new RsaProvider();
				}
			}
			catch
			{
			}
			return rsaProvider;
		}

		public void SetRsaProvider(RsaProvider provider)
		{
			rsaProvider = provider;
		}

		/// <summary>
		/// Any exception from verification counts as a failed check.
		/// </summary>
		internal static bool Verify(RsaProvider provider, byte[] data, byte[] signature)
		{
			try
			{
				return provider.VerifyData(data, signature);
			}
			catch
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Table-driven reflected CRC: the register starts at all ones, each byte is folded in through
	/// a 256-entry table, and the register is inverted at the end. The table is static and shared
	/// across all callers.
	/// </summary>
	internal sealed class HashProvider
	{
		private static uint[] table;

		private static uint polynomial;

		private static bool isInitialized;

		private HashProvider()
		{
		}

		static HashProvider()
		{
			table = new uint[256];
			polynomial = 3988292384u;
		}

		public static bool IsTableReady()
		{
			return isInitialized;
		}

		public static uint GetPolynomial()
		{
			return polynomial;
		}

		/// <summary>
		/// Builds the table only once. Later calls return early and leave the first polynomial in
		/// place, whatever value they pass.
		/// </summary>
		public static void Initialize(uint value)
		{
			if (isInitialized)
			{
				return;
			}
			polynomial = value;
			for (uint index = 0u; index < 256; index++)
			{
				uint entry = index;
				for (uint bit = 8u; bit > 0; bit--)
				{
					// Processes the index bit by bit, least significant first, applying the
					// polynomial whenever a one bit is shifted out.
					entry = (((entry & 1) == 0) ? (entry >> 1) : ((entry >> 1) ^ polynomial));
				}
				table[index] = entry;
			}
			isInitialized = true;
		}

		public static void Initialize(int value)
		{
			// Reinterprets the int's bits as unsigned, so -1 becomes 0xFFFFFFFF.
			Initialize(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0));
		}

		public static void Initialize(long value)
		{
			// Keeps only the low 32 bits of the long.
			Initialize((uint)(value & 0xFFFFFFFFu));
		}

		public static void InitializeDefault()
		{
			Initialize(3988292384u);
		}

		/// <summary>
		/// Returns the 4 bytes of the final CRC in BitConverter's byte order, which follows the
		/// platform's endianness.
		/// </summary>
		public static byte[] ComputeHash(byte[] data)
		{
			if (!isInitialized)
			{
				throw new InvalidOperationException(StringLookup.GetString(0x4AEA));
			}
			uint length = (uint)data.Length;
			uint index = 0u;
			uint crc = uint.MaxValue;
			for (index = 0u; index < length; index++)
			{
				crc = (crc >> 8) ^ table[data[index] ^ ((int)crc & 0xFF)];
			}
			return BitConverter.GetBytes(crc ^ uint.MaxValue);
		}

		public static byte[] ComputeHashAscii(string text)
		{
			return ComputeHashOfText(text, Encoding.ASCII);
		}

		public static string ComputeHashAsciiHex(string text)
		{
			string result = "";
			byte[] hash = ComputeHashOfText(text, Encoding.ASCII);
			for (int i = 0; i < hash.Length; i++)
			{
				// Formats each hash byte with a looked-up format string, in the byte order
				// ComputeHash produced.
				result += hash[i].ToString(StringLookup.GetString(0x449C));
			}
			return result;
		}

		public static byte[] ComputeHashOfText(string text, Encoding encoding)
		{
			return ComputeHash(encoding.GetBytes(text));
		}
	}

	internal sealed partial class PropertyBag
	{
		/// <summary>
		/// A non-generic Hashtable stores keys and values as object, so reads need casts.
		/// </summary>
		private Hashtable entries;
	}
}
