/*
 * Wraps a distinguished-name string as a Principal whose equality, hash code and string form all
 * come from that one name. EbX509CRL and EbX509Certificate return it from GetIssuerDN and
 * GetSubjectDN.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	public class EbPrincipal : Principal
	{
		#region Fields
		string name;
		#endregion // Fields
		#region Constructors
		public EbPrincipal(string argName)
		{
			this.name = argName;
		}
		#endregion // Constructors
		#region Methods
		public override bool Equals(object another)
		{
			if (another == null)
			{
				return false;
			}
			if ((object)this == another)
			{
				return true;
			}

			// Only another EbPrincipal can be equal, and the two names are compared as exact
			// strings.
			return another is EbPrincipal && GetName().Equals(((EbPrincipal)another).GetName());
		}

		public override string ToString()
		{
			return GetName();
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public string GetName()
		{
			return name;
		}
		#endregion // Methods
	}
}
