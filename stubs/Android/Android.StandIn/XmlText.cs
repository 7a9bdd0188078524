// Stand-in for the Android platform: texts in resource XML ("@string/name" or plain text).
namespace Android.StandIn
{
	internal static class XmlText
	{
		internal static string Of(string s)
		{
			if (s == null || !s.StartsWith("@"))
				return s?.Replace("\\n", "\n");
			int nId = ResourceTable.IdOfReference(s);
			return (nId != 0 ? ResourceTable.Value("string", nId) : null) ?? s;
		}
	}
}
