/*
 * A map file that, on Update, records the length and hash of new index data and rebuilds its own
 * content from that single entry.
 */
using System;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	[System.Serializable]
	internal class MSN2DiskFileMap : MSN2DiskFile
	{
		public MSN2DiskFileMap(string Fichier,string Password, string Email)
			:base(Fichier,Password,Email)
		{
		}
		public MSN2DiskFileMap(string Fichier,string Email)
			:base(Fichier,Email)
		{
		}
		
		public void Update(DataString NewIndexData)
		{
			// Parses the current map bytes as one element and overwrites its size with the new
			// index length. It sets its hash to the Base64 form of ToSHA1 over the index data,
			// then regenerates _data through MSNindex.getFileXML.
			TFileStruct TFMap=TFileStruct.StructVide;
			_data.ToASCIIBin();
			MSNelt elt = new MSNelt(null,_data,TFMap);
			MSNeltCollection mapcolfich = new MSNeltCollection();
			mapcolfich.Add(elt);
			elt.Taille = NewIndexData.Length;
			DataString SHA1 = new DataString(NewIndexData);
			SHA1.ToSHA1();
			SHA1.ToBase64();
			elt.SHA1Fichier =  SHA1.StringASCIIBin;
			_data=MSNindex.getFileXML(mapcolfich,TFMap);
		}
	}
}
