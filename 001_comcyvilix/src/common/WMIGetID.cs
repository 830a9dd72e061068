using System.Management;
using System.Windows.Forms;


namespace com.cyvilix.common
{
	/// <summary>
	/// Summary description for WMIGetID.
	/// </summary>
	public interface WMIGetID
	{
		/// <summary>
		/// Credentials come back through the ref parameters, and the bool reports whether they were
		/// obtained.
		/// </summary>
		bool getID(ref string username,ref string password,string remoteHost);
	}
}
