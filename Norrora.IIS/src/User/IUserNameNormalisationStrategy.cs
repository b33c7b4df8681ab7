using System;

namespace Norrora.IIS.User
{
	/// <summary>  class implements logic how to create a normalized user name out of Windows user name</summary>
	public interface IUserNameNormalisationStrategy
	{
		/// <summary>
		/// Turns a Windows user name into the normalised form the add-on uses.
		/// </summary>
		String normalise(String name);
	}
}
