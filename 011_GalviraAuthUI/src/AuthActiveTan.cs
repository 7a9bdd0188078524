using System;
using System.IO;

using Galvira.Json;

namespace Galvira.AuthUI {

/// <summary>
/// The file exchanged with the activeTAN app: the app writes the Matrix Code of the credential,
/// the activeTAN app writes back its answer (status, TAN and the transaction counter ATC).
/// </summary>
public class AuthActiveTan {

	public String Status;
	public String Tan;
	public Int32 Atc;

	public static void WriteActiveTan(AuthCredential aCredential, String sFilePath) {
		JsonObject aJson = new JsonObject();
		aJson["challenge"] = Convert.ToBase64String(aCredential.ChallengeMatrixCode);
		File.WriteAllText(sFilePath, aJson.ToString());
		}

	public static AuthActiveTan ReadActiveTan(String sFilePath) {
		JsonObject aJson = JsonObject.Parse(File.ReadAllText(sFilePath));
		AuthActiveTan aActiveTan = new AuthActiveTan();
		aActiveTan.Status = aJson.GetIfNotEmpty("status");
		aActiveTan.Tan = aJson.GetIfNotEmpty("tan");
		aActiveTan.Atc = aJson.GetIfNotNaN("atc", 0);
		return aActiveTan;
		}
}

}//end namespace
