/*
 * Reads one value under HKEY_CURRENT_USER at construction and writes it back with Write. Write
 * ignores its folder argument and creates the key if needed.
 */
using System;
using System.IO;
using Lantelix.DataManager;
using Microsoft.Win32;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	internal class MSN2DiskRegistryValue : MSN2DiskObject
	{
		protected string _key;
		protected object _value = null;

		public MSN2DiskRegistryValue(string Key,string Password,string Email)
			:base(Key,Password,Email)
		{
			// The path splits into key and value name: Software\A\B gives the key Software\A, and
			// the base constructor has already set _nom to B.
			_key=Path.GetDirectoryName(Key);
			LoadValue();
		}

		private void LoadValue()
		{
			RegistryKey key = Registry.CurrentUser;
			key = key.OpenSubKey(_key);
			// A missing key leaves _value null.
			if (key==null)return;

			_value = key.GetValue(_nom);
			key.Close();
		}

		public override void Write(string Dossier)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(_key);

			key.SetValue(_nom,this._value);
			key.Close();
		}

		public override uint NbFichiers()
		{
			return 1;
		}
		public override uint NbDossiers()
		{
			return 0;
		}
		public override uint TailleTotal()
		{
			// Strings count characters and byte arrays count bytes. Anything else, including a
			// null value, counts as 4.
			if (_value is string) return (uint)((string)_value).Length;
			else if (_value is byte[]) return (uint)((byte[])_value).Length;
			return 4;
		}
	}
}
