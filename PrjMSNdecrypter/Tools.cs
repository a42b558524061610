using System;
using System.Drawing;
using System.IO;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	public static class Tools
	{
		//cryptage d'un index ou d'une map : l'email du compte sert de mot de passe
		public static void Crypt(ref DataString data, DataString password)
		{
			data.ToCrypt(password);
		}
		public static void Crypt(ref DataString data, string password)
		{
			Crypt(ref data, new DataString(password));
		}
		public static void Decrypt(ref DataString data, DataString password)
		{
			data.FromCrypt(password);
		}
		public static void Decrypt(ref DataString data, string password)
		{
			Decrypt(ref data, new DataString(password));
		}

		//version du programme, en quatre parties
		public static string Version()
		{
			return typeof(Tools).Assembly.GetName().Version.ToString();
		}

		//identifiant du compte : x = x * 101 + caractère en minuscule, sur 32 bits non signés
		public static string GetStrIDfromEmail(string email)
		{
			uint id = 0;
			foreach (char c in email)
				id = unchecked(id * 101 + char.ToLowerInvariant(c));
			return id.ToString();
		}

		//lecture d'une image par un flux, sans garder le fichier ouvert ; un fichier absent ou qui
		//n'est pas une image donne une image vide si Defaut est vrai, null sinon
		public static Image LoadImage(string fichier, bool Defaut)
		{
			try
			{
				using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(fichier)))
				using (Image img = Image.FromStream(ms))
					return new Bitmap(img);
			}
			catch (Exception)
			{
				return Defaut ? new Bitmap(16, 16) : null;
			}
		}
	}
}
