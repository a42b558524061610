/*
 * Represents one MSN data directory as a map file, an index file and a list of data files, all
 * loaded at construction. Write saves the index first, then refreshes the map from the index's
 * data before saving the map, then saves the data files. The Password and Email setters push the
 * new value down to every file before updating the directory itself.
 */
using System;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	internal class MSN2DiskDir : MSN2DiskObject
	{
		protected MSN2DiskFileMap _map = null;
		protected MSN2DiskFile _index=null;
		protected MSN2DiskFile[] _files=null;

		public MSN2DiskDir(string Fichier,string Password, string Email)
				:base(Fichier,Password,Email)
		{
		}

		public MSN2DiskDir(MSNindex index,string Password, string Email)
			:base(index.Dossier,Password,Email)
		{
			_map = new MSN2DiskFileMap(index.FichierMap,_password,_email);
			_index = new MSN2DiskFile(index.FichierIndex,_password,_email);
			_files=new MSN2DiskFile[index.List.Count];
			for (int i=0;i<_files.Length;i++)
			{
				// List files get no password or email. They are never decrypted, their Password
				// and Email setters leave them unchanged, and Write saves their bytes as read.
				_files[i]=new MSN2DiskFile(index.List[i].Dossier +"\\" + index.List[i].NomFichier);
			}
		}
		
		public override void Write(string Dossier)
		{
			// The index must be written before the map is updated, because Write replaces the
			// index's data with its encrypted form. The map then records the length and hash of
			// the bytes actually saved.
			_index.Write(Dossier);
			_map.Update(_index.Data);
			_map.Write(Dossier);
			foreach(MSN2DiskFile fich in _files)
				fich.Write(Dossier);
		}

		public override string Password
		{
			set
			{
				_map.Password = value;
				_index.Password = value;
				foreach(MSN2DiskFile fich in _files)
					fich.Password=value;
				base.Password=value;
			}
		}
		public override string Email
		{
			set
			{
				_map.Email =value;
				_index.Email= value;
				foreach(MSN2DiskFile fich in _files)
					fich.Email=value;
				base.Email=value;
			}
		}

		public override uint NbFichiers()
		{
			uint res = 0;
			foreach(MSN2DiskFile fich in _files)
				res+=fich.NbFichiers();
			// Adds two for the map and index files, while TailleTotal below counts only the list
			// files.
			return 2+res;
		}
		public override uint NbDossiers()
		{
			return 1;
		}
		public override uint TailleTotal()
		{
			uint res = 0;
			foreach(MSN2DiskFile fich in _files)
				res+=fich.TailleTotal();
			return res;
		}
	}
}
