/*
 * Logs into a bank's REST API and exposes its accounts, balances and CSV statements through the
 * ScraperSession overrides. OnLogin runs a registration handshake only when the contact lacks a
 * client key, server key or installation token. The handshake creates an RSA key pair, posts the
 * public key to "installation", keeps the returned token and server key, then registers the API
 * key at "device-server". Every login then opens a "session-server" session and caches the
 * monetary accounts in m_vAccts keyed by IBAN, which the download methods read, so they need a
 * prior successful OnLogin. All calls pass through _SendRequest, which unwraps "Response" or turns
 * "Error" into a failed result, and _SendRequestRaw, which builds and signs headers and traces
 * masked bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Cryptography;
using Galvira.Json;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Interweb;
using Galvira.Crypto;

namespace Galvira.Scraper
{
	public class ScraperSessionBunq : ScraperSession
	{
		private const int RSA_KEY_SIZE = 2048;
		private const string PUBLIC_KEY_START = "-----BEGIN PUBLIC KEY-----\n";
		private const string PUBLIC_KEY_END = "\n-----END PUBLIC KEY-----\n";
		private const string FIELD_CLIENT_PUBLIC_KEY = "client_public_key";

		/// <summary>
		/// Holds one account from the monetary-account listing; Id is used to build statement URLs,
		/// and Balance is the booked balance captured at login time.
		/// </summary>
		private class BunqAcct { public int Id { get; set; } public SepaIBAN IBAN { get; set; } public string Currency { get; set; } public string Name { get; set; } public string Description { get; set; } public SepaBalance Balance { get; set; } }

		/// <summary>
		/// Filled only by OnLogin and emptied by _Clean; the download methods return NotSupported
		/// for any IBAN missing from it.
		/// </summary>
		private Dictionary<string, BunqAcct> m_vAccts = new Dictionary<string, BunqAcct>();
		private string m_sUserId;
		/// <summary>
		/// When set, this takes precedence over the contact's installation token in the
		/// X-Bunq-Client-Authentication header.
		/// </summary>
		private string m_sSessionToken;

		public override void OnLoad(JsonObject js)
		{
			m_sUserId = js.GetIfNotEmpty("m_sUserId");
			m_sSessionToken = js.GetIfNotEmpty("m_sSessionToken");
		}

		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty("m_sUserId", m_sUserId);
			js.SetIfNotEmpty("m_sSessionToken", m_sSessionToken);
		}

		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			// Throws if Contact is not a ScraperContactBunq, since every step below reads keys and
			// tokens from it.
			if (_GetContact() == null)
				throw new InvalidOperationException();

			vAccts = null;

			// API key is in 'Client secret' field in the app
			var sKey = jsCredential.GetIfNotEmpty("APIKey");
			if (String.IsNullOrEmpty(sKey) == true)
				return ScraperResult.Failure;

			// illegal to renew registration within 1 second
			var tSpan = DateTime.Now - _GetContact().LastLogin;
			// Example: if the last login was 400 ms ago, this sleeps 1100 - 400 = 700 ms.
			if (tSpan.TotalSeconds < 1.1)
				Thread.Sleep((int) (1100 - tSpan.TotalMilliseconds));

			// Cleared so that calls made during this login authenticate with the installation
			// token, not an old session.
			m_sSessionToken = null;

			if (_GetContact().ClientKey == null || _GetContact().ServerKey == null || _GetContact().InstallationToken == null)
			{
				_GetContact().ClientKey = new RSACryptoServiceProvider(RSA_KEY_SIZE);
				_GetContact().ClientKey.KeySize = RSA_KEY_SIZE;
				// Wraps the SubjectPublicKeyInfo bytes as base64 between PEM markers, the form
				// sent in client_public_key.
				var vClientKey = _GetContact().ClientKey.ExportSubjectPublicKeyInfo();
				var sClientKey = PUBLIC_KEY_START+Convert.ToBase64String(vClientKey)+PUBLIC_KEY_END;

				var jsInstall = new JsonObject();
				jsInstall[FIELD_CLIENT_PUBLIC_KEY] = sClientKey;

				JsonArray jsRes;
				ScraperResult res;
				// InstallationToken is still null here, so _SendRequestRaw sends neither an
				// authentication header nor a signature.
				if((res = _SendRequest(out jsRes,"POST",jsInstall,"installation",ScraperResultCode.LoginFailure)).IsSuccess == false){
					_Clean();
					return res;
				}
				// Relies on the Response array order: element 1 carries the token and element 2
				// the server public key.
				_GetContact().InstallationToken = (string)jsRes[1]["Token.token"];
				var sServerKey = (string)jsRes[2]["ServerPublicKey.server_public_key"];
				// Strips the PEM markers so only base64 remains for ImportSubjectPublicKeyInfo.
				sServerKey = sServerKey.Replace(PUBLIC_KEY_START,string.Empty).Replace(PUBLIC_KEY_END,string.Empty).Trim();
				RSA aServerKey = RSA.Create();
				aServerKey.ImportSubjectPublicKeyInfo(Convert.FromBase64String(sServerKey), out _);
				_GetContact().ServerKey = aServerKey;


				// This call is signed with the new client key and authenticated by the
				// installation token just stored.
				var jsDevice = new JsonObject();
				jsDevice["description"] = "Galvira.Scraper.Bunq";
				jsDevice["secret"] = sKey;

				if((res=_SendRequest(out jsRes, "POST", jsDevice, "device-server",ScraperResultCode.LoginFailure)).IsSuccess == false){
					// Clearing the token makes the next login redo the whole handshake.
					_GetContact().InstallationToken = null;
					_Clean();
					return res;
				}
			}
			// Recorded before the session call so the one-second wait on the next login counts
			// from here.
			_GetContact().LastLogin = DateTime.Now;

			var jsSession = new JsonObject();
			jsSession["secret"] = sKey;

			JsonArray jsSess;
			ScraperResult resSess;
			// A failure here also drops the installation token, forcing re-registration on the
			// next login.
			if((resSess=_SendRequest(out jsSess, "POST", jsSession, "session-server",ScraperResultCode.LoginFailure)).IsSuccess == false){
				_GetContact().InstallationToken = null;
				_Clean();
				return resSess;
			}
			// From now on every request authenticates with this session token.
			m_sSessionToken = (string) jsSess[1]["Token.token"];
			m_sUserId = (string) jsSess[2]["UserPerson.id"];

			ScraperResult res1;
			if ((res1 = _SendRequest(out jsSess, "GET", null, "user/"+m_sUserId+"/monetary-account",ScraperResultCode.LoginFailure)).IsSuccess == false){
				_Clean();
				return res1;
			}

			var vRes = new List<SepaAccount>();

			// Each element wraps one account under a key naming its type; bank, savings and joint
			// are tried in that order, and other types are skipped.
			foreach (JsonObject js in jsSess) {
				var jsMonetaryAccount = js["MonetaryAccountBank"] as JsonObject;

				if (jsMonetaryAccount == null) {
					jsMonetaryAccount = js["MonetaryAccountSavings"] as JsonObject;

					if (jsMonetaryAccount == null)
						jsMonetaryAccount = js["MonetaryAccountJoint"] as JsonObject;
				}

				if (jsMonetaryAccount != null) {
					var acct = _CreateBunqAcct(jsMonetaryAccount);
					if (acct != null) {
						// A later account with the same IBAN replaces the earlier entry.
						m_vAccts[acct.IBAN.IBAN] = acct;

						var aa = new SepaAccount();
						aa.TypeCode = "CACC";
						aa.IBAN = acct.IBAN;
						aa.Servicer.BIC = new SepaBIC("BUNQNL2A");
						aa.Currency = acct.Currency;
						// The account description becomes the account name, while the IBAN alias's
						// name becomes the owner name.
						aa.Name = acct.Description;
						aa.Owner.Name = acct.Name;

						vRes.Add(aa);
					}
				}
			}
			vAccts = vRes.ToArray();

			return ScraperResult.Success;
		}


		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			var Iban = aAcct.IBAN;
			// A missing IBAN is a Failure, whereas an IBAN not found at login is NotSupported.
			if (Iban.IsNull == true) {
				vaBalances = null;
				return ScraperResult.Failure;
			}

			BunqAcct acct = null;
			if (m_vAccts.TryGetValue(Iban.IBAN, out acct) == false) {
				vaBalances = null;
				return ScraperResult.NotSupported;
			}

			if (acct.Balance == null)
			{
				vaBalances = null;
				return ScraperResult.NotSupported;
			}

			// Returns the balance captured at login; no request is made.
			vaBalances = new [] {acct.Balance};

			return ScraperResult.Success;
		}


		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			var Iban = aAcct.IBAN;
			if (Iban.IsNull == true) {
				aStmt = null;
				return ScraperResult.Failure;
			}

			BunqAcct acct = null;
			if (m_vAccts.TryGetValue(Iban.IBAN, out acct) == false) {
				aStmt = null;
				return ScraperResult.NotSupported;
			}

			// With no start date, the statement covers the last 360 days.
			if (tFromDate == DateTime.MinValue) // none specified (0:00 on 1/1/0000)
				tFromDate = DateTime.Today.AddDays(-360);

			var jsArgs = new JsonObject();
			jsArgs["statement_format"] = "CSV";
			jsArgs["date_start"] = JsonDate.ToDateString(tFromDate);
			jsArgs["date_end"] = JsonDate.ToDateString(DateTime.Now);
			jsArgs["regional_format"] = "EUROPEAN";

			var sUrl = "user/"+m_sUserId+"/monetary-account/"+acct.Id+"/customer-statement";

			JsonArray jsRes;
			ScraperResult res;
			// The POST creates a statement export on the server, and element 0 of the response
			// carries its id.
			if((res = _SendRequest(out jsRes, "POST", jsArgs, sUrl,ScraperResultCode.ScraperFailure)).IsSuccess == false){
				aStmt = null;
				return res;
			}
			var sStatementId = (string) jsRes[0]["Id.id"];

			byte[] bFile;
			// The content is raw CSV, so _SendRequestRaw is used to skip JSON parsing.
			if((res = _SendRequestRaw(out bFile, "GET", null, sUrl+"/"+sStatementId+"/content")).IsSuccess == false){
				aStmt = null;
				return res;
			}

			// Removes the export; the result is not checked, so parsing goes ahead whatever this
			// call returns.
			_SendRequest(out jsRes, "DELETE", null, sUrl+"/"+sStatementId,ScraperResultCode.ScraperFailure);

			var csv = new ScraperCsvBunq();
			res = csv.Convert(out aStmt, bFile, 0, bFile.Length);

			if (res.IsSuccess == true) {
				aStmt.Account = aAcct;
				// Attaches the login-time balance to the parsed statement.
				aStmt.Balances.Add(acct.Balance);
			}
			return res;
		}


		public override void OnLogout()
		{
			_Clean();
		}


		#region Private methods

		/// <summary>
		/// Leaves the contact's keys, installation token and LastLogin untouched.
		/// </summary>
		private void _Clean() {
			m_sSessionToken = null;
			m_sUserId = null;
			m_vAccts.Clear();
		}

		private ScraperContactBunq _GetContact()
		{
			return this.Contact as ScraperContactBunq;
		}

		private static string _MaskSecrets(string sText)
		{
			// Example: {"secret": "abc"} is traced as {"secret":"***"}; only keys named exactly
			// secret or token are masked.
			return Regex.Replace(sText, "\"(secret|token)\"\\s*:\\s*\"[^\"]*\"", "\"$1\":\"***\"");
		}

		private ScraperResult _SendRequest(out JsonArray jsResponse, string sHttpMethod, JsonObject jsRequest, string sEndPoint,ScraperResultCode nResultCode)
		{
			// A null request object means no body, which also leaves the signed text with nothing
			// after the blank line.
			var vb = jsRequest == null ? null : jsRequest.ToByteArray();
			jsResponse = null;
			byte[] bRes;
			ScraperResult res;
			if((res=_SendRequestRaw(out bRes, sHttpMethod, vb, sEndPoint)).IsSuccess){
				var sRes = Encoding.UTF8.GetString(bRes);
				var jsRes = JsonObject.Parse(sRes);
				// An Error object yields a result with the caller's code and the translated
				// description, and jsResponse stays null.
				if(jsRes.HasOwnProperty("Error")){
					var err=(JsonArray)jsRes["Error"];
					var js = err[0];

					return new ScraperResult(nResultCode,
						(string)js["error_description_translated"],sRes);
				}
				jsResponse = (JsonArray)jsRes["Response"];
			}
			return res;
		}

		private ScraperResult _SendRequestRaw(out byte[] vbResponseBody, string sHttpMethod, byte[] vbRequestBody, string sEndPoint)
		{
			var vRequestHeaders = new List<KeyValuePair<string, string>>();
			// The body length also sizes the combined buffer that gets signed.
			var uTotalRequestBytes = (uint)(vbRequestBody == null ? 0 : vbRequestBody.Length);

			if (uTotalRequestBytes > 0)
				TraceLine(_MaskSecrets(Encoding.UTF8.GetString(vbRequestBody)));

			HttpRequest request = new HttpRequest("https://api.bunq.com/v1/"+sEndPoint, sHttpMethod, null);
			if (uTotalRequestBytes > 0)
				request.SetPostData(vbRequestBody, "application/json", null);

			// custom headers
			vRequestHeaders.Add(new KeyValuePair<string,string>("Cache-Control", "no-cache"));
			// standard headers
			vRequestHeaders.Add(new KeyValuePair<string,string>("User-Agent", UserAgent));

			// bunq headers
			// calls before registration have no token
			if(_GetContact().InstallationToken != null)
				vRequestHeaders.Add(new KeyValuePair<string, string>("X-Bunq-Client-Authentication",m_sSessionToken ?? _GetContact().InstallationToken));
			// A fresh GUID per request.
			vRequestHeaders.Add(new KeyValuePair<string,string>("X-Bunq-Client-Request-Id",Guid.NewGuid().ToString()));
			vRequestHeaders.Add(new KeyValuePair<string,string>("X-Bunq-Geolocation","0 0 0 0 DE"));
			vRequestHeaders.Add(new KeyValuePair<string,string>("X-Bunq-Language","en_US"));
			vRequestHeaders.Add(new KeyValuePair<string,string>("X-Bunq-Region","de_DE"));

			// signature over everything
			if(_GetContact().ClientKey != null && _GetContact().InstallationToken != null){
				// First part: (Request method & URI + headers + Double newline)
				var sbHeaders = new StringBuilder();
				// The signed text is the method and path, each listed header as "Key: Value" in
				// list order, a blank line, then the body, e.g. "GET
				// /v1/user/42/monetary-account\n…\n\n".
				sbHeaders.Append(sHttpMethod+" /v1/"+sEndPoint+"\n");
				foreach(var kvp in vRequestHeaders){
					sbHeaders.Append(kvp.Key+": "+kvp.Value+"\n");
				}
				sbHeaders.Append("\n");
				var vbHeaders = Encoding.UTF8.GetBytes(sbHeaders.ToString());

				// Second part: (Request body)
				// Combine both parts into one combined byte-array
				var vCombined = new byte[vbHeaders.Length + uTotalRequestBytes];
				Buffer.BlockCopy(vbHeaders, 0, vCombined, 0, vbHeaders.Length);
				if(vbRequestBody != null)
					Buffer.BlockCopy(vbRequestBody, 0, vCombined, vbHeaders.Length, vbRequestBody.Length);

				// SHA-256 with PKCS#1 v1.5 padding; the signature header is not part of the signed
				// list.
				var signature = _GetContact().ClientKey.SignData(vCombined, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				request.SetRequestHeader("X-Bunq-Client-Signature",Convert.ToBase64String(signature));
			}

			// add everything in the custom-set order
			foreach(var kvp in vRequestHeaders){
				// User-Agent is part of the signed text but is not set on the request here.
				if(kvp.Key == "User-Agent")
					continue;
				request.SetRequestHeader(kvp.Key,kvp.Value);
			}

			HttpSendRequest(request, false);
			vbResponseBody = request.ResponseData;

			TraceLine(_MaskSecrets(Encoding.UTF8.GetString(vbResponseBody)));

			// Returns Success once the request has been sent; API errors are recognised only by
			// _SendRequest from the parsed body.
			return ScraperResult.Success;
		}

		private static BunqAcct _CreateBunqAcct(JsonObject jsMonetaryAccountBank)
		{
			string sIban = null;
			string sName = null;

			// Cancelled accounts are left out of the cache and the returned list.
			if (jsMonetaryAccountBank.GetIfNotEmpty("status") == "CANCELLED")
				return null;

			var jsAlias = jsMonetaryAccountBank["alias"] as JsonArray;
			if (jsAlias == null)
				return null;

			// The first IBAN alias wins; an account without one is dropped.
			foreach (JsonObject jsAlt in jsAlias) {
				if (jsAlt.GetIfNotEmpty("type") == "IBAN") {
					sIban = jsAlt.GetIfNotEmpty("value");
					sName = jsAlt.GetIfNotEmpty("name");
					break;
				}
			}
			if (sIban == null)
				return null;

			var sDateStamp = jsMonetaryAccountBank.GetIfNotEmpty("updated"); // "2017-07-28 21:42:28.360060"
			if (sDateStamp == null)
				return null;

			var sCurrency = jsMonetaryAccountBank.GetIfNotEmpty("currency");
			if (sCurrency == null)
				return null;

			var jsBalance = jsMonetaryAccountBank["balance"] as JsonObject;
			if (jsBalance == null)
				return null;

			// Id falls back to 0 when missing or not a number.
			var acct = new BunqAcct {
				Id = jsMonetaryAccountBank.GetIfNotNaN<int>("id", 0),
				IBAN = new SepaIBAN(sIban),
				Currency = sCurrency,
				Name = sName,
				Description = jsMonetaryAccountBank.GetIfNotEmpty("description")
			};

			// sometimes it can have "-"
			var dAmt = ScraperUtil.ParseValue(jsBalance.GetIfNotEmpty("value"),true);
			// The timestamp must have exactly six fractional digits, as in the sample above; any
			// other shape makes ParseExact throw.
			var tStamp = DateTime.ParseExact(sDateStamp, "yyyy-MM-dd HH:mm:ss.ffffff",null);
			var aBalance = new SepaBalance(dAmt, sCurrency, tStamp, SepaBalanceType.Booked);

			var jsOverdraft = jsMonetaryAccountBank["overdraft_limit"] as JsonObject;
			if (jsOverdraft != null) {
				var sAmt = jsOverdraft.GetIfNotEmpty("value");
				if (sAmt != null) {
					var dOverdraft = ScraperUtil.ParseValue(sAmt,true);
					// The overdraft limit is carried as the balance's credit line in the account
					// currency.
					aBalance.CreditLineAmount.Amount = dOverdraft;
					aBalance.CreditLineAmount.Currency = sCurrency;
				}
			}

			acct.Balance = aBalance;
			return acct;
		}

		#endregion
	}
}
