/*
 * Stamps a backup with the running program's version, which is taken from Tools.Version when the
 * object is created and carried along when it is serialized.
 */
using System;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	public class MSN2DiskVersion
	{
		private string _version = Tools.Version ();
	
		public MSN2DiskVersion()
		{
		}
		public string Version
		{
			get
			{
				return _version;
			}
		}
		public bool Compatible(MSN2DiskVersion version)
		{
			string V = version.Version;
			string[] ArrayV  = V.Split('.');
			string MyV = this.Version;
			string[] ArrayMyV  = MyV.Split('.');

			if (ArrayV.Length != 4 ||ArrayMyV.Length != 4 ) return false;
			return (ArrayV[0] == ArrayMyV[0] && ArrayV[1] == ArrayMyV[1] );

		}
		public static explicit operator string(MSN2DiskVersion v)
		{
			return v.Version;
		}

		public override bool Equals(object obj)
		{
			MSN2DiskVersion msn = obj as MSN2DiskVersion;
			if (msn != null)
				return msn.Version == this.Version;
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
