/*
 * Wraps Windows DPAPI at LocalMachine scope, so data protected here can be unprotected by any
 * process on the same machine but not on another. The string overloads convert UTF-8 text to
 * protected bytes and then to Base64, and back. Failures throw.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GartaRix.IM
{
	internal class ProtectedStore
	{

		byte[] _salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		public byte[] Encrypt(byte[] input)
		{
			return ProtectedData.Protect(
				input,
				_salt,
				DataProtectionScope.LocalMachine);
		}


		public string Encrypt(string input)
		{
			return Convert.ToBase64String(
				ProtectedData.Protect(
					Encoding.UTF8.GetBytes(input),
					_salt,
					DataProtectionScope.LocalMachine));
		}

		public byte[] Decrypt(byte[] input)
		{
			return ProtectedData.Unprotect(
				input,
				_salt,
				DataProtectionScope.LocalMachine);
		}

		public string Decrypt(string input)
		{
			byte[] bytes = ProtectedData.Unprotect(
				Convert.FromBase64String(input),
				_salt,
				DataProtectionScope.LocalMachine);

			return Encoding.UTF8.GetString(bytes);
		}

	} // class ProtectedStore
}
