/*
 * Builds a directory whose file list comes from the files matching *.x?l next to its map file,
 * replacing the list the base constructor built from the index.
 */
using System;
using System.IO;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	internal class MSN2DiskDirHistory : MSN2DiskDir
	{
		public MSN2DiskDirHistory(MSNindex index,string Password, string Email)
			:base(index,Password,Email)
		{
			string dir = Path.GetDirectoryName(index.FichierMap);
			DirectoryInfo InfoDir = new DirectoryInfo(dir);
			FileInfo[] fichs=InfoDir.GetFiles("*.x?l");
			_files = new MSN2DiskFile[fichs.Length];
			for (int i=0;i<_files.Length;i++)
			{
				_files[i] = new MSN2DiskFile(fichs[i].FullName);
			}
		}
	}
}
