/*
 * Holds one directory object per MSN index and sends every operation on to them. The constructor
 * picks each directory's type, Write restores them all under a target folder, the Email setter
 * re-keys them, and the three counters add up their totals. The backup serializes this object
 * whole, so every field must stay serializable.
 */
using System;
using System.IO;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	public class MSN2Disk
	{
		private MSN2DiskDir[] _dirs=null;
		private string _email;

		public MSN2Disk(MSNindex[] idxs,string email)
		{
			_dirs = new MSN2DiskDir[idxs.Length];
			_email = email;

			for (int i=0;i<idxs.Length;i++)
			{
				// A directory whose last path segment is exactly History gets the subclass that
				// collects its files from disk, and any other name gets the plain directory. The
				// email is passed as both password and email.
				switch(Path.GetFileName(idxs[i].Dossier))
				{
					case "History":
						_dirs[i]=new MSN2DiskDirHistory(idxs[i],email,email);
						break;
					default:
						_dirs[i]=new MSN2DiskDir(idxs[i],email,email);
						break;
				}
			}
		}

		public string Email
		{
			get{return _email;}
			set
			{
				if (value == _email)return;
				// Each directory receives the new email as its password as well as its email, the
				// same way the constructor keyed them.
				foreach(MSN2DiskDir d in _dirs)
				{
					d.Password = value;
					d.Email = value;
				}
				_email = value;
			}
		}

		public void Write(string Dossier)
		{
			foreach(MSN2DiskDir d in _dirs)
				d.Write(Dossier);
		}

		public uint NbFichiers()
		{
			uint res = 0;
			foreach(MSN2DiskDir d in _dirs)
				res += d.NbFichiers();
			return res;
		}
		public uint NbDossiers()
		{
			uint res = 0;
			foreach(MSN2DiskDir d in _dirs)
				res += d.NbDossiers();
			return res;
		}
		public uint TailleTotal()
		{
			uint res = 0;
			foreach(MSN2DiskDir d in _dirs)
				res += d.TailleTotal();
			return res;
		}
	}
}
