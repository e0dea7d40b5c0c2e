using System.Collections;

namespace SAV
{
	/// <summary>
	/// Keeps the same Hashtable instance it is given, not a copy.
	/// </summary>
	public class RightsControler
	{
		//Create a RightsControler by passing a rights config in parameter
		public Hashtable CurentUserConfig=new Hashtable();

		public RightsControler(Hashtable CurentUserConfig)
		{
			this.CurentUserConfig=CurentUserConfig;
		}

	}
}
