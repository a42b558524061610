/*
 * Builds an in-memory image of an MSN data folder for one email and moves it through a single
 * backup file. Load reads each subfolder except MapFile into an index and wraps them all in one
 * disk object. Backup serializes a version stamp and then that object into a file. Restore reads
 * them back in the same order, checks the version, re-keys the data to this instance's email and
 * writes it under the destination.
 */
using System;
using Lantelix.DataManager;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PrjMSNdecrypter
{
	public class MSNBackup
	{
		public enum TRestoreError{NoError,BadFileFormat,BadEmail};
		
		private string _email;
		private string _id;
		private MSNindex[] _indexes=null;
		private MSN2Disk _disk=null;
		private string _version = "";
		private int _total_nb_fichiers = 0;
		private int _total_taille_fichiers = 0;
		private int _total_nb_dossiers=0;

		public MSNBackup(string email,string MSNDossier)
		{
			_email = email;
			_id = Tools.GetStrIDfromEmail(_email);
			
			Load(MSNDossier);
		}
		//Chargement des données depuis un répertoire MSN
		private void Load(string MSNDossier)
		{
			// With no folder nothing is loaded, and _disk stays null until Restore supplies one.
			if (MSNDossier == null) return;

			DirectoryInfo InfoDoc = new DirectoryInfo(MSNDossier);
			DirectoryInfo[] DossiersMSN =InfoDoc.GetDirectories();
			_indexes=new MSNindex[DossiersMSN.Length];

			// j counts the kept folders. When MapFile was skipped the array is copied down to j
			// entries, so three folders including MapFile leave an array of two.
			int j=0;
			for (int i=0;i<DossiersMSN.Length;i++)
			{
				if (DossiersMSN[i].Name != "MapFile")
				{
					_indexes[j++]=new MSNindex(MSNDossier,DossiersMSN[i].Name, _email);
				}
			}
			if (j<DossiersMSN.Length)
			{
				MSNindex[] idxs = _indexes;
				_indexes=new MSNindex[j];
				for (j=0;j<_indexes.Length;j++)_indexes[j]=idxs[j];
			}
			if (_disk==null)_disk = new MSN2Disk(_indexes,_email);
		}
		private void UpdateMap()
		{

		}

		/// <summary>
		/// Totals are taken from the disk object as unsigned values and cast to int.
		/// </summary>
		private void LoadStats()
		{
			if (_disk != null)
			{
				_total_nb_fichiers = (int)_disk.NbFichiers();
				_total_taille_fichiers = (int)_disk.TailleTotal();
				_total_nb_dossiers = (int)_disk.NbDossiers();
			}
		}
		//nombre de fichiers de la sauvegarde
		public int Nombre_de_fichiers()
		{
			// Zero also means not yet computed, so a backup with no files recomputes on every
			// call.
			if (_total_nb_fichiers == 0)LoadStats();
			return _total_nb_fichiers;
		}
		//nombre de dossiers de la sauvegarde
		public int Nombre_de_dossiers()
		{
			if (_total_nb_dossiers == 0)LoadStats();
			return _total_nb_dossiers;
		}
		//poids des fichiers de la sauvegarde
		public int Taille_des_fichiers()
		{
			if (_total_taille_fichiers == 0)LoadStats();
			return _total_taille_fichiers;
		}
		//sauvegarde dans un fichier unique
		public void Backup(string Fichier)
		{
			BinaryFormatter bf = new BinaryFormatter();
			FileStream fs = new FileStream(Fichier,FileMode.Create,FileAccess.Write,FileShare.None);
			try
			{
				MSN2DiskVersion v = new MSN2DiskVersion();
				// The version stamp goes first so that Restore can reject a file before reading
				// the disk object.
				bf.Serialize(fs,v);
				_version = v.Version;
				bf.Serialize(fs,_disk);
			}
			finally
			{
				fs.Close();
			}
		}
		//restaure les fichiers modifiés dans le rép. passé en paramètre : DossierDestination est parent de "MessengerPC"
		public TRestoreError Restore(string FichierSource,string DossierDestination)
		{
			BinaryFormatter bf = new BinaryFormatter();
			// The binder limits which types deserialization may create.
			bf.Binder = new TypesSauvegarde();
			FileStream fs = new FileStream(FichierSource,FileMode.Open,FileAccess.Read,FileShare.Read);
			try
			{
				object line =bf.Deserialize(fs);
				MSN2DiskVersion v = line as MSN2DiskVersion;
				if (v == null)return TRestoreError.BadFileFormat;
				_version = v.Version;
				// _version already holds the file's version, even when the file is then rejected
				// as incompatible.
				if (!new MSN2DiskVersion().Compatible(v))return TRestoreError.BadFileFormat;
				_disk = bf.Deserialize(fs) as MSN2Disk;
				if (_disk == null)return TRestoreError.BadFileFormat;
			}
			catch(Exception)
			{
				// Any failure while reading, including a type the binder refuses, is reported as a
				// bad file format.
				return TRestoreError.BadFileFormat;
			}
			finally
			{
				fs.Close();
			}
			// The restored data is re-keyed to this instance's email before writing, so a backup
			// taken under one email can be restored under another.
			if (_disk.Email != _email)_disk.Email = _email;
			_disk.Write(DossierDestination);
			return TRestoreError.NoError;

		}
		public string Version
		{
			get{return this._version;}
		}
		//une sauvegarde ne contient que des types du programme et de Lantelix.DataManager : tout autre type est refusé avant d'être lu
		private class TypesSauvegarde : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Types are matched by simple assembly name, so any version of either assembly
				// resolves. A name outside the two, or a type that assembly lacks, throws and ends
				// the read.
				string nom = new AssemblyName(assemblyName).Name;
				foreach (Assembly a in new Assembly[]{typeof(MSN2Disk).Assembly, typeof(DataString).Assembly})
				{
					Type t = (nom == a.GetName().Name) ? a.GetType(typeName) : null;
					if (t != null)return t;
				}
				throw new SerializationException(typeName);
			}
		}
  
	}
}
