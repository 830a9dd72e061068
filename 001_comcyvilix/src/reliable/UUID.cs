/*
 * Produces random non-negative integers from one static RandomNumberGenerator, as decimal text or
 * cast to ulong, uint or ushort. _random is set when type initialization runs CalledOnce.
 */
using System;
using System.Security.Cryptography;
namespace com.cyvilix.reliable
{
	
	class UUID
	{
		
		private static bool CalledOnce()
		{
			new UUID();
			return true;
		}
		
		private static RandomNumberGenerator _random;
		
		public UUID()
		{
			_random = RandomNumberGenerator.Create();
		}
		
		private static int nextRandom()
		{
			byte[] bytes = new byte[4];
			_random.GetBytes(bytes);
			// Masking the sign bit gives 0 to 2147483647; nextAsShort keeps only the low 16 bits.
			return BitConverter.ToInt32(bytes, 0) & 0x7FFFFFFF;
		}
		
		public static string next()
		{
			return "" + nextRandom();
		}
		
		public static ulong nextAsLong()
		{
			return (ulong)nextRandom();
		}
		
		public static uint nextAsInt()
		{
			return (uint)nextRandom();
		}
		
		public static ushort nextAsShort()
		{
			return (ushort)nextRandom();
		}
		
		private static bool _initialize = CalledOnce();
	} //UUID
	
} //com.cyvilix.reliable
