/*
 * Holds one file's bytes in memory together with the name of its parent folder. It decrypts on
 * load when given a password and encrypts again just before Write saves the file under the target
 * folder. The _iscrypted flag kept by the base class stops Crypt or Decrypt from running twice,
 * and the Email setter rewrites the old email inside the decrypted data.
 */
using System;
using System.IO;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	internal class MSN2DiskFile : MSN2DiskObject
	{
		protected DataString _data;
		protected string _dossier;
		public MSN2DiskFile(string Fichier,string Password, string Email)
			:base(Fichier,Password,Email)
		{
			// Marks the freshly read data as encrypted so that the Decrypt call below actually
			// runs.
			_iscrypted=true;
			// Only the parent folder's own name is kept. For example, C:\a\History\log.xml gives
			// History, so Write rebuilds the path as Dossier\History\log.xml.
			_dossier=Path.GetFileName(Path.GetDirectoryName(Fichier));
			_data = new DataString();
			_data.LireFichier(Fichier);
			this.Decrypt();
		}
		public MSN2DiskFile(string Fichier,string Email)
			:base(Fichier,null,Email)
		{
			_dossier=Path.GetFileName(Path.GetDirectoryName(Fichier));
			_data = new DataString();
			_data.LireFichier(Fichier);
		}
		public MSN2DiskFile(string Fichier)
			:base(Fichier,null,null)
		{
			_dossier=Path.GetFileName(Path.GetDirectoryName(Fichier));
			_data = new DataString();
			_data.LireFichier(Fichier);
		}
		
		public override void Crypt()
		{
			// With a null password only the flag changes, and the bytes stay as they were read.
			if ( !_iscrypted && _password!=null)
			{
				Tools.Crypt(ref _data, _password);
			}
			base.Crypt();
		}
		public override void Decrypt()
		{
			if (_iscrypted && _password!=null)
			{
				Tools.Decrypt(ref _data, _password);
			}
			base.Decrypt();
		}

		public override void Write(string Dossier)
		{
			if (_dossier == null || _nom == null)
				return;
			Crypt();
			_data.EcrireFichier(Dossier + "\\" + _dossier + "\\" + _nom);
		}

		public DataString Data
		{
			get{return _data;}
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
			return (uint)_data.Length;
		}

		public override string Email
		{
			set
			{
				if (_email!=null)
				{
					// The data is decrypted before searching, and both emails are converted by
					// ToUnicodeBin before ToReplace swaps the old one for the new.
					if (_iscrypted)Decrypt();
					DataString old_email = new DataString(_email);
					DataString new_email = new DataString(value);
					old_email.ToUnicodeBin();
					new_email.ToUnicodeBin();
					_data.ToReplace(old_email,new_email);
				}
				base.Email=value;
			}
		}
	}
}
