/*
 * Loads the app's Manifest.xml asset into public fields and checks it against the hash stored in
 * it. Every element read through AppXmlReader feeds that hash, so the fixed order of reads in
 * ReadManifestXml is also the order the hash covers. EnforceHash must come directly after the last
 * read and before the closing tag. Localized blocks that match the UI language override the about
 * and shop texts, and escaped line breaks in the about text are expanded only after the check.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Galvira.AppBase
{
	internal sealed class AppManifest
	{
		public string AppProductID;
		public string AppFullName;
		public string AppExeName;
		public string AppIcon;
		public string AppLogo;
		public string AppPublisher;
		public string AppBaseName;
		public string AppVersion;
		public string AppCopyright;
		public string AppAbout;
		public string AppBranding;
		public string AppProductLink;
		public string AppShopLink;
		public string AppShopLinkHeadingText;
		public string AppShopLinkBodyText;
		public string AppUpdateLink;
		public bool AppRoaming;
		public string AppManualLink;
		public string AppFAQLink;
		public string AppSupportEMail;
		public string AppHotlinePhoneNumber;
		public string AppSupportLink;
		public string AppImprintLink;
		public string AppEulaLink;
		public string AppPrivacyLink;
		/// <summary>
		/// Entries exactly as split from the comma list, with no trimming: "de, en" gives "de" and
		/// " en".
		/// </summary>
		public string[] AppLanguages;
		/// <summary>
		/// Filled from the AppParameter elements; names compare case-sensitively.
		/// </summary>
		public Dictionary<string, string> AppParameters;

		public AppManifest()
		{
			AppParameters = new Dictionary<string, string>();
		}

		/// <summary>
		/// The value of the AppParameter with the given name, or null.
		/// </summary>
		public string GetAppParameter(string sName)
		{
			string sValue;
			return AppParameters.TryGetValue(sName, out sValue) ? sValue : null;
		}

		internal bool LoadManifestXml(App aApp)
		{
			// Salt fed into the hash before any element, so the expected hash depends on it as
			// well as on the content.
			byte[] vabNonce = new byte[] { 0x00, 0x00, 0x00, 0x00,
												0x00, 0x00,
												0x00, 0x00,
												0x00, 0x00, 0x00, 0x00,
												0x00, 0x00, 0x00, 0x00 };

			Stream aStream = aApp.OpenAsset("Manifest.xml");
			if (aStream == null)
				return false;

			// From here on, any exception while reading or checking turns into false, and the
			// reader and stream are closed either way.
			AppXmlReader aXmlReader = new AppXmlReader(aStream, vabNonce);
			try
			{
				// Reading stops at the element after the last Localized block, which must be Hash.
				ReadManifestXml(aXmlReader);
				aXmlReader.EnforceHash();
				// Consumes the closing Manifest tag that follows the Hash element.
				aXmlReader.ReadEndElement();
			}
			catch
			{
				return false;
			}
			finally
			{
				aXmlReader.Close();
				aStream.Close();
			}

			// Escaped \r and \n sequences in the text are turned into real line breaks once the
			// hash has been checked. A Localized block without AppAbout leaves it null.
			if (AppAbout != null)
			{
				AppAbout = AppAbout.Replace(@"\r", "\r");
				AppAbout = AppAbout.Replace(@"\n", "\n");
			}

			return true;
		}

		internal void ReadManifestXml(AppXmlReader aXmlReader)
		{
			aXmlReader.ReadStartElement("Manifest");

			// Elements must appear in this order, since each read only checks the current element.
			// If AppLogo came before AppIcon, AppIcon reads as null and the element is then
			// consumed as AppLogo; a mandatory element out of place throws.
			AppProductID					= aXmlReader.ReadElementString("AppProductID"					, true);
			AppFullName						= aXmlReader.ReadElementString("AppFullName"					, true);
			AppExeName						= aXmlReader.ReadElementString("AppExeName"						, true);
			AppIcon							= aXmlReader.ReadElementString("AppIcon"						, false);
			AppLogo							= aXmlReader.ReadElementString("AppLogo"						, false);
			AppPublisher					= aXmlReader.ReadElementString("AppPublisher"					, true);
			AppBaseName						= aXmlReader.ReadElementString("AppBaseName"					, true);
			AppVersion						= aXmlReader.ReadElementString("AppVersion"						, true);
			AppCopyright					= aXmlReader.ReadElementString("AppCopyright"					, true);

			AppAbout						= aXmlReader.ReadElementString("AppAbout"						, true);
			AppBranding						= aXmlReader.ReadElementString("AppBranding"					, false);
			AppProductLink					= aXmlReader.ReadElementString("AppProductLink"					, false);
			AppShopLink						= aXmlReader.ReadElementString("AppShopLink"					, false);
			AppShopLinkHeadingText			= aXmlReader.ReadElementString("AppShopLinkHeadingText"			, false);
			AppShopLinkBodyText				= aXmlReader.ReadElementString("AppShopLinkBodyText"			, false);
			AppUpdateLink					= aXmlReader.ReadElementString("AppUpdateLink"					, false);
			// An absent element gives false.
			AppRoaming						= aXmlReader.ReadElementBool  ("AppRoaming"						, false);
			AppManualLink					= aXmlReader.ReadElementString("AppManualLink"					, false);
			AppFAQLink						= aXmlReader.ReadElementString("AppFAQLink"						, false);
			AppSupportEMail					= aXmlReader.ReadElementString("AppSupportEMail"				, false);
			AppHotlinePhoneNumber			= aXmlReader.ReadElementString("AppHotlinePhoneNumber"			, false);
			AppSupportLink					= aXmlReader.ReadElementString("AppSupportLink"					, false);
			AppImprintLink					= aXmlReader.ReadElementString("AppImprintLink"					, false);
			AppEulaLink						= aXmlReader.ReadElementString("AppEulaLink"					, false);
			AppPrivacyLink					= aXmlReader.ReadElementString("AppPrivacyLink"					, false);

			// The languages the app offers, comma-separated ("de,de-CH,en"); none given: null.
			string sAppLanguages			= aXmlReader.ReadElementString("AppLanguages"					, false);
			AppLanguages = (sAppLanguages != null) ? sAppLanguages.Split(',') : null;

			// Each AppParameter holds Name, then Value; a repeated name makes Add throw, which
			// fails the whole load.
			while (aXmlReader.IsStartElement("AppParameter"))
			{
				aXmlReader.ReadStartElement();
				string sName = aXmlReader.ReadElementString("Name", true);
				string sValue = aXmlReader.ReadElementString("Value", true);
				aXmlReader.ReadEndElement();

				AppParameters.Add(sName, sValue);
			}

			// Two-letter code of the UI culture, such as "de" for de-CH, so only two-letter Lang
			// attributes can ever match.
			string sLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

			while (aXmlReader.IsStartElement("Localized"))
			{
				// The attribute is not part of the hash, but every block's elements are read and
				// hashed whatever their language.
				string sLang = aXmlReader.GetAttribute("Lang");
				aXmlReader.ReadStartElement();

				string sAppAbout = aXmlReader.ReadElementString("AppAbout" , false);
				string sAppShopLinkHeadingText = aXmlReader.ReadElementString("AppShopLinkHeadingText" , false);
				string sAppShopLinkBodyText = aXmlReader.ReadElementString("AppShopLinkBodyText", false);

				aXmlReader.ReadEndElement();

				// All three texts are replaced together, so one missing from the matching block
				// becomes null; when several blocks match, the last one wins.
				if (sLang == sLanguage)
				{
					AppAbout = sAppAbout;
					AppShopLinkHeadingText = sAppShopLinkHeadingText;
					AppShopLinkBodyText = sAppShopLinkBodyText;
				}
			}
		}
	}
}
