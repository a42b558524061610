using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Lantelix.DataManager;

namespace PrjMSNdecrypter
{
	/// <summary>
	/// One entry of an index or of a map: its values (tab-separated, before the tag), the
	/// attributes of its &lt;msnobj .../&gt; tag in their order, and the text after the tag.
	/// </summary>
	public class MSNelt
	{
		private const string BALISE = "<msnobj ";

		private string _dossier;
		private string _debut = "";
		private string _fin = "";
		private OrderedDictionary _attributs = new OrderedDictionary();

		/// <summary>
		/// Lecture d'une entrée, telle que LoadElts ou le constructeur de MSNindex l'ont découpée
		/// </summary>
		public MSNelt(string dossier, DataString data, TFileStruct structure)
		{
			_dossier = dossier;
			// getFileXML ends a map with a zero, which is not part of the entry.
			string texte = data.ToString().TrimEnd('\0');
			int debut = texte.IndexOf(BALISE);
			int fin = (debut < 0) ? -1 : texte.IndexOf("/>", debut);
			if (fin < 0) return;

			_debut = texte.Substring(0, debut);
			// A Struct310A map still starts with the "1\n" header that getFileXML writes again.
			if (structure == TFileStruct.Struct310A)
				_debut = _debut.Substring(_debut.LastIndexOf('\n') + 1);
			foreach (Match m in Regex.Matches(texte.Substring(debut, fin - debut), "(\\w+)=\"([^\"]*)\""))
				_attributs[m.Groups[1].Value] = m.Groups[2].Value;
			_fin = texte.Substring(fin + 2);
		}

		/// <summary>
		/// Nouvelle entrée pour un fichier copié dans le dossier (MSNindex.AjouterFichier)
		/// </summary>
		public MSNelt(string Fichier, string dossier, TFileStruct structure, string valeur1, string valeur2,
			string extrainfo, string creator, int taille, TType type, string location, string friendly)
		{
			_dossier = dossier;
			_debut = valeur1 + "\t" + valeur2 + "\t";
			_fin = "\t" + extrainfo;

			DataString sha1 = new DataString();
			sha1.LireFichier(Fichier);
			sha1.ToSHA1();
			sha1.ToBase64();
			DataString nom = new DataString();
			nom.StringUnicode = friendly + "\0";
			nom.ToBase64();

			_attributs["Creator"] = creator;
			_attributs["Size"] = taille.ToString();
			_attributs["Type"] = ((int)type).ToString();
			_attributs["Location"] = location;
			_attributs["Friendly"] = nom.ToString();
			_attributs["SHA1D"] = sha1.ToString();
		}

		public string Dossier
		{
			get{return _dossier;}
		}
		public string NomFichier
		{
			get{return _attributs["Location"] as string;}
		}
		public TType Type
		{
			get
			{
				int type;
				int.TryParse(_attributs["Type"] as string, out type);
				return (TType)type;
			}
		}
		public int Taille
		{
			set{_attributs["Size"] = value.ToString();}
		}
		public string SHA1Fichier
		{
			set{_attributs["SHA1D"] = value;}
		}

		//première colonne : la première valeur, sinon le nom du fichier
		public override string ToString()
		{
			string valeur = _debut.Split('\t')[0];
			return (valeur.Length > 0) ? valeur : NomFichier;
		}
		//seconde colonne : la seconde valeur
		public string Valeur2
		{
			get
			{
				string[] valeurs = _debut.Split('\t');
				return (valeurs.Length > 1) ? valeurs[1] : "";
			}
		}

		/// <summary>
		/// Texte de l'entrée, avec SHA1C recalculé à partir des attributs
		/// </summary>
		public string getXMLstr()
		{
			DataString sha1c = new DataString("Creator" + _attributs["Creator"] + "Size" + _attributs["Size"]
				+ "Type" + _attributs["Type"] + "Location" + _attributs["Location"]
				+ "Friendly" + _attributs["Friendly"] + "SHA1D" + _attributs["SHA1D"]);
			sha1c.ToSHA1();
			sha1c.ToBase64();
			_attributs["SHA1C"] = sha1c.ToString();

			string texte = _debut + "<msnobj";
			foreach (DictionaryEntry a in _attributs)
				texte += " " + a.Key + "=\"" + a.Value + "\"";
			return texte + "/>" + _fin;
		}
	}
}
