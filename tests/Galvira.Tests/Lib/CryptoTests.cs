using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Galvira.Crypto;
using Galvira.Util;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class CryptoTests
	{
		[Fact]
		public void SimpleCryptRoundTripsAndRefusesAWrongPassword()
		{
			var aCrypt = new CrySimpleCrypt();
			aCrypt.SetPassword("geheim");
			string sCrypt = aCrypt.Encrypt("PIN 12345 äöü");
			Assert.NotEqual(sCrypt, aCrypt.Encrypt("PIN 12345 äöü"));

			var aOther = new CrySimpleCrypt();
			aOther.SetPassword("geheim");
			Assert.Equal("PIN 12345 äöü", aOther.Decrypt(sCrypt));

			aOther.SetPassword("falsch");
			Assert.ThrowsAny<CryptographicException>(() => aOther.Decrypt(sCrypt));
		}

		[Fact]
		public void DigestsMatchKnownVectors()
		{
			byte[] vbAbc = Encoding.ASCII.GetBytes("abc");
			var aRipeMD = new CryRipeMD160();
			aRipeMD.HashCore(vbAbc, 0, 1);
			aRipeMD.HashCore(vbAbc, 1, 2);
			Assert.Equal("8EB208F7E05D987A9B044A8E98C6B087F15A0BFC", CryUtil.HexFromByteArray(aRipeMD.HashFinal()));
			Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", CryUtil.HexFromByteArray(new CrySHA1().Hash(vbAbc)));

			var aMDC2 = new CryMDC2(CryHashPadType.MNextRightShiftedLeftIterated);
			aMDC2.HashCore(Encoding.ASCII.GetBytes("Now is the time for all "));
			Assert.Equal("42E50CD224BACEBA760BDD2BD409281A", CryUtil.HexFromByteArray(aMDC2.HashFinal()));
		}

		[Fact]
		public void CbcChainsBlocksAndDecryptsInPlace()
		{
			var aCipher = new CryCBC(new CryAES(32));
			byte[] vbKey = aCipher.GenerateKey();
			byte[] vbPlain = new byte[32];
			byte[] vbData = (byte[])vbPlain.Clone();

			aCipher.Initialize(vbKey, true);
			for (int i = 0; i < vbData.Length; i += aCipher.BlockSize)
				aCipher.CryptBlock(vbData, i, vbData, i);
			// Two equal plain blocks give different cipher blocks.
			Assert.NotEqual(vbData[..16], vbData[16..]);

			aCipher.Initialize(vbKey, false);
			for (int i = 0; i < vbData.Length; i += aCipher.BlockSize)
				aCipher.CryptBlock(vbData, i, vbData, i);
			Assert.Equal(vbPlain, vbData);
		}

		[Fact]
		public void KeyFileSavesAndLoadsUsersAndBankKeys()
		{
			RSAParameters aParams = RSA.Create(1024).ExportParameters(true);
			var aRSA = new CryRSA(new CryNN(new System.Numerics.BigInteger(aParams.Exponent, true, true)),
				new CryNN(new System.Numerics.BigInteger(aParams.D, true, true)),
				CryNN.Decode(aParams.Modulus, 0, aParams.Modulus.Length), null, null);
			byte[] vbSignature = aRSA.PrivateCrypt(new byte[] { 1, 2, 3 });
			Assert.Equal(128, vbSignature.Length);

			string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key");
			try
			{
				var aKeyFile = new CryKeyFile();
				aKeyFile.Create(CryKeyFileFormat.RDH10, "pass1");
				var aUser = new CryKeyFileUserData { CountryCode = "280", BankCode = "12345678", UserID = "user", KeyStatus = 4 };
				aUser.UserKeys.Add(new CryKeyFileKeyInfo { KeyType = 1, KeyNumber = 2, KeyVersion = 3, KeyRSA = aRSA });
				aKeyFile.UserDatas.Add(aUser);
				aKeyFile.BankKeys.Add(new CryKeyFileKeyInfo { KeyType = 0, KeyName = "user" });
				aKeyFile.ChangePassword("pass2");
				aKeyFile.Save(sFile);

				var aLoaded = new CryKeyFile();
				Assert.Equal(CryKeyFileResult.Success, aLoaded.Load(sFile));
				Assert.Equal(CryKeyFileFormat.RDH10, aLoaded.Format);
				Assert.Equal(CryKeyFileResult.WrongPassword, aLoaded.Authenticate("pass1"));
				Assert.Equal(CryKeyFileResult.Success, aLoaded.Authenticate("pass2"));
				CryKeyFileUserData aUserLoaded = Assert.Single(aLoaded.UserDatas);
				Assert.Equal("12345678", aUserLoaded.BankCode);
				Assert.Null(aUserLoaded.BankName);
				CryKeyFileKeyInfo aKey = Assert.Single(aUserLoaded.UserKeys);
				Assert.Equal(new byte[] { 1, 2, 3 }, aKey.KeyRSA.PublicCrypt(vbSignature)[^3..]);
				Assert.Equal("user", Assert.Single(aLoaded.BankKeys).KeyName);

				File.WriteAllText(sFile, "no key file");
				Assert.Equal(CryKeyFileResult.CorruptFile, new CryKeyFile().Load(sFile));
			}
			finally
			{
				File.Delete(sFile);
			}
			Assert.Equal(CryKeyFileResult.FileNotFound, new CryKeyFile().Load(sFile));
		}

		[Fact]
		public void PasswordRatingGrowsWithLengthAndCharacterClasses()
		{
			Assert.Equal(PasswordRating.None, PasswordGenerator.GetRating(PasswordGenerator.GetStrength(null, default(CipherAlgorithm))));
			Assert.Equal(PasswordRating.Weak, PasswordGenerator.GetRating(PasswordGenerator.GetStrength("1234", default(CipherAlgorithm))));
			Assert.Equal(PasswordRating.Medium, PasswordGenerator.GetRating(PasswordGenerator.GetStrength("Sommer2024", default(CipherAlgorithm))));
			Assert.Equal(PasswordRating.VeryStrong, PasswordGenerator.GetRating(PasswordGenerator.GetStrength("Tr0ub4dor&3-Pferd!Batterie", default(CipherAlgorithm))));
		}
	}
}
