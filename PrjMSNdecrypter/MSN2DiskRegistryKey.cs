/*
 * Loads a key under HKEY_CURRENT_USER recursively at construction, building one child object per
 * subkey and one per value. Each child is given its full path below the current user root. The
 * counters walk that tree, and Write saves nothing for the key itself.
 */
using System;
using Lantelix.DataManager;
using Microsoft.Win32;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	internal class MSN2DiskRegistryKey : MSN2DiskObject
	{
		protected string _key;
		protected MSN2DiskRegistryKey[] _keys=new MSN2DiskRegistryKey[0];
		protected MSN2DiskRegistryValue[] _values=new MSN2DiskRegistryValue[0];

		public MSN2DiskRegistryKey(string Key,string Password,string Email)
			:base(Key,Password,Email)
		{
			_key=Key;
			LoadKey();
		}

		private void LoadKey()
		{
			RegistryKey key = Registry.CurrentUser;
			key = key.OpenSubKey(_key);
			// A missing key leaves both arrays empty, so every counter returns zero for it.
			if (key==null)return;

			string[] keys = key.GetSubKeyNames();
			this._keys=new MSN2DiskRegistryKey[keys.Length];
			for (int i=0;i<keys.Length;i++)
			{
				this._keys[i] = new MSN2DiskRegistryKey(_key+"\\"+keys[i],_password,_email);
			}
			string[] vals = key.GetValueNames();
			this._values=new MSN2DiskRegistryValue[vals.Length];
			for (int i=0;i<vals.Length; i++)
			{
				this._values[i] = new MSN2DiskRegistryValue(_key+"\\"+vals[i],_password,_email);
			}
			key.Close();
		}

		public override void Write(string Dossier)
		{
		}

		public override uint NbFichiers()
		{
			// Values count as files and subkeys as folders, with the key itself not included. For
			// example, a key with 2 values and one subkey holding 3 values gives 5 files and 1
			// folder.
			uint res=(uint)_values.Length;
			foreach(MSN2DiskRegistryKey key in _keys)
				res+=key.NbFichiers();
			return res;
		}
		public override uint NbDossiers()
		{
			uint res=(uint)_keys.Length;
			foreach(MSN2DiskRegistryKey key in _keys)
				res+=key.NbDossiers();
			return res;
		}
		public override uint TailleTotal()
		{
			uint res=0;
			foreach(MSN2DiskRegistryValue val in _values)
				res+=val.TailleTotal();
			foreach(MSN2DiskRegistryKey key in _keys)
				res+=key.TailleTotal();
			return res;
		}
	}
}
