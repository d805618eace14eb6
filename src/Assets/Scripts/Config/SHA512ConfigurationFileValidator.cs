/*
 * Checks a configuration file's RSA PKCS#1 signature over its SHA-512 hash. Validate creates a
 * fresh hash and lets the reader feed it the signed ranges through AddData. It then verifies the
 * SignatureLength bytes at signatureStart against the built-in public key.
 */
using System;
using System.Security.Cryptography;

namespace Rebar.Config
{
	class SHA512ConfigurationFileValidator : IConfigurationFileValidator
	{
        private SHA512 Hash;

		public bool Validate(IConfigurationFileReader reader, byte[] data, int signatureStart)
		{
			// Hash is only set during Validate. The reader's last AddData call must pass final as
			// true, or Hash.Hash is not available.
			Hash = SHA512.Create();
			reader.AddDataToHash(data, this);
			byte[] hash = Hash.Hash;
            Hash = null;

            var rsa = new RSACryptoServiceProvider();
			RSAParameters publicKey = new RSAParameters();
			publicKey.Modulus = new byte[] { 0x00 /* CONFIG_SIGNING_KEY_MODULUS_PLACEHOLDER */ };
			publicKey.Exponent = new byte[] { 1, 0, 1 };
			rsa.ImportParameters(publicKey);

			var rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
			rsaDeformatter.SetHashAlgorithm("SHA512");

			var expectedSignature = new byte[SignatureLength];
			Array.Copy(data, signatureStart, expectedSignature, 0, SignatureLength);

			bool valid = rsaDeformatter.VerifySignature(hash, expectedSignature);
			return valid;
		}

		public void AddData(byte[] data, int start, int length, bool final)
		{
			if (final)
			{
				Hash.TransformFinalBlock(data, start, length);
			}
			else
			{
				Hash.TransformBlock(data, start, length, data, 0);
			}
		}

		public int SignatureLength
		{
			get { return 0x100; }
		}
	}
}
