namespace Galvira.FinTS
{
	/// <summary>
	/// The RDH key file media under its older class name, which contacts saved before may
	/// still name: it reads and writes key files like <see cref="FinSecurityMediaRDH2"/>, and
	/// creates RDH-2 files.
	/// </summary>
	public class FinSecurityMediaRDH : FinSecurityMediaRDH2
	{
		public FinSecurityMediaRDH()
			: base(FinSecurityMediaKeyFileFormat.RDH2)
		{
		}
	}
}
