using System;
using System.IO;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class SubFileTests : IDisposable
	{
		private static readonly Guid g_tType = new Guid("6ab4f284-82a0-46fd-83f4-438632912ba7");
		private readonly string m_sDir = Directory.CreateTempSubdirectory("subfile").FullName;

		public void Dispose()
		{
			Directory.Delete(m_sDir, true);
		}

		private string _CreateWallet(string sPassword)
		{
			string sPath = Path.Combine(m_sDir, "Wallet.sub");
			using (SubFile aFile = new SubFile())
			{
				Assert.Equal(SubFileResult.SUCCESS, aFile.Create(sPath, 512, sPassword, 0, g_tType, SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
				using (Stream aStream = aFile.RootDir.GetSubDir("Accts", true).OpenWrite("1.xml", true))
					aStream.Write(new byte[] { 1, 2, 3 });
				Assert.Equal(SubFileCloseResult.SUCCESS, aFile.Close());
			}
			return (sPath);
		}

		private static byte[] _Read(SubFile aFile)
		{
			MemoryStream aCopy = new MemoryStream();
			using (Stream aStream = aFile.RootDir.GetSubDir("Accts", false).OpenRead("1.xml"))
				aStream.CopyTo(aCopy);
			return (aCopy.ToArray());
		}

		[Fact]
		public void WalletWrittenWithPasswordReopensWithItsContents()
		{
			string sPath = _CreateWallet("secret");
			Assert.DoesNotContain("secret", File.ReadAllText(sPath));

			using SubFile aFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, aFile.Select(sPath));
			Assert.Equal(g_tType, aFile.FileGuid);
			Assert.Equal(SubFileResult.SUCCESS, aFile.Open("secret"));
			Assert.False(aFile.HasEmptyPassword);
			Assert.Equal(new byte[] { 1, 2, 3 }, _Read(aFile));
			Assert.Equal("1.xml", ((SubDirEntry)aFile.RootDir.GetSubDir("Accts", false).GetEntries()[0]).Name);
			// Nothing changed, so the close reports no update.
			Assert.Equal(SubFileCloseResult.NOT_MODIFIED, aFile.Close());
		}

		[Fact]
		public void TokenOpensTheWalletUntilRevoked()
		{
			string sPath = _CreateWallet("secret");
			byte[] vbToken;
			using (SubFile aFile = new SubFile())
			{
				aFile.Select(sPath);
				aFile.Open("secret");
				vbToken = aFile.IssueToken("REPLENISH");
				Assert.Equal(vbToken, aFile.RetrieveToken("REPLENISH"));
				aFile.Close();
			}
			using SubFile aAgain = new SubFile();
			aAgain.Select(sPath);
			Assert.True(aAgain.HaveTokens());
			Assert.Equal(SubFileResult.ErrorInvalidToken, aAgain.OpenWithToken(new byte[32], "REPLENISH"));
			Assert.Equal(SubFileResult.SUCCESS, aAgain.OpenWithToken(vbToken, "REPLENISH"));
			aAgain.RevokeTokens();
			aAgain.Close();
			aAgain.Select(sPath);
			Assert.False(aAgain.HaveTokens());
			Assert.Equal(SubFileResult.ErrorInvalidToken, aAgain.OpenWithToken(vbToken, "REPLENISH"));
		}

		[Fact]
		public void DamagedWalletIsRefusedAsResultCode()
		{
			string sPath = _CreateWallet("secret");
			byte[] vbFile = File.ReadAllBytes(sPath);
			vbFile[vbFile.Length - 40] ^= 1;
			File.WriteAllBytes(sPath, vbFile);
			using SubFile aFile = new SubFile();
			aFile.Select(sPath);
			Assert.Equal(SubFileResult.ErrorIntegrityCheckFailed, aFile.Open("secret"));
			File.WriteAllBytes(sPath, new byte[] { 1, 2 });
			Assert.Equal(SubFileResult.ErrorCorruptedData, aFile.Select(sPath));
		}

		[Fact]
		public void SecurityFlagsChangeWithoutThePassword()
		{
			string sPath = _CreateWallet("1234");
			using (SubFile aFile = new SubFile())
			{
				aFile.Select(sPath);
				aFile.SecurityFlags = SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD;
				Assert.Equal(SubFileCloseResult.SUCCESS, aFile.Close());
			}
			using SubFile aAgain = new SubFile();
			aAgain.Select(sPath);
			Assert.Equal(SubFileSecurityFlags.HAS_NO_NUMERIC_PASSWORD, aAgain.SecurityFlags);
			Assert.Equal(SubFileResult.SUCCESS, aAgain.Open("1234"));
		}

		[Fact]
		public void ImageArchiveOpensReadOnlyWithEmptyPassword()
		{
			string sPath = Path.Combine(m_sDir, "BankingImages.bin");
			using (SubFile aFile = new SubFile())
			{
				aFile.Create(sPath, 512, "", 0, Guid.Empty, SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC);
				using (Stream aStream = aFile.RootDir.GetSubDir("hdpi", true).OpenWrite("bank.png", false))
					aStream.WriteByte(7);
			}
			using SubFile aArchive = new SubFile();
			Assert.Equal(default(SubFileResult), aArchive.Select(sPath, isReadOnly: true));
			Assert.Equal(SubFileResult.SUCCESS, aArchive.Open(""));
			Assert.Null(aArchive.RootDir.OpenDirectory("mdpi", create: false));
			SubDir aDir = aArchive.RootDir.OpenDirectory("hdpi", create: false);
			Assert.Equal(7, aDir.OpenRead("bank.png").ReadByte());
			Assert.Null(aDir.OpenRead("missing.png"));
		}
	}
}
