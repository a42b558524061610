/*
 * Abstract base shared by files, directories and registry entries. It keeps the bare name,
 * password, email and an encrypted flag, and declares Write and the three counters that each
 * subclass fills in.
 */
using System;
using System.IO;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	abstract internal class MSN2DiskObject
	{
		protected string _nom;
		protected string _password;
		protected string _email;
		protected bool _iscrypted = false;

		public MSN2DiskObject(string Fichier,string Password, string Email)
		{
			_nom = Path.GetFileName(Fichier);
			_password = Password;
			_email = Email;
		}
	
		public abstract void Write(string Dossier);

		public virtual void Crypt()
		{
			_iscrypted = true;
		}
		public virtual void Decrypt()
		{
			_iscrypted = false;
		}

		public virtual string Password
		{
			get{return _password;}
			// A password or email that starts null stays null, which keeps objects built without
			// one out of any later re-keying.
			set{if (_password!=null)_password=value;}
		}
		public virtual string Email
		{
			get{return _email;}
			set{if (_email!=null)_email=value;}
		}

		public abstract uint NbFichiers();
		public abstract uint NbDossiers();
		public abstract uint TailleTotal();
	}
}
