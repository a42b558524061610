/*
 * Opens an account's store folder, builds one MSNindex per subfolder except MapFile, and lists the
 * chosen folder's entries with their pictures. _indexes and the _dossiers combo box are filled
 * together, so a combo position is also the position of the matching index, and the Index property
 * relies on that. The buttons open, add a file, save the index, back up and restore, and report
 * their outcome in the status bar. An added file changes only the in-memory index until Save
 * writes it, and Restore reopens the store afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PrjMSNdecrypter
{
	/// <summary>
	/// Fenêtre principale : ouvre le dossier MSN d'un compte, liste les objets d'un de ses
	/// dossiers, ajoute un fichier, enregistre l'index, sauvegarde et restaure le tout.
	/// </summary>
	public class FrmPrincipal : Form
	{
		private TextBox _email = new TextBox();
		private TextBox _chemin = new TextBox();
		private ComboBox _dossiers = new ComboBox();
		private ListView _liste = new ListView();
		private StatusBar _statut = new StatusBar();
		/// <summary>
		/// Kept parallel to _dossiers.Items: the same count and order, rebuilt together in Ouvrir.
		/// </summary>
		private List<MSNindex> _indexes = new List<MSNindex>();

		public FrmPrincipal()
		{
			Text = "PrjMSNdecrypter";
			Size = new Size(900, 560);

			_email.Width = 180;
			_chemin.Width = 300;
			_dossiers.DropDownStyle = ComboBoxStyle.DropDownList;
			_dossiers.Width = 160;
			// Clearing the items sets SelectedIndex to -1. Without the guard, Lister would then
			// dereference the null that Index returns.
			_dossiers.SelectedIndexChanged += delegate { if (_dossiers.SelectedIndex >= 0) Lister(); };

			_liste.Dock = DockStyle.Fill;
			_liste.View = View.Details;
			_liste.SmallImageList = new ImageList();
			_liste.SmallImageList.ImageSize = new Size(32, 32);
			_liste.LargeImageList = new ImageList();
			_liste.LargeImageList.ImageSize = new Size(64, 64);
			_liste.Columns.Add("Name", 250);
			_liste.Columns.Add("Value", 250);

			FlowLayoutPanel haut = new FlowLayoutPanel();
			haut.Dock = DockStyle.Top;
			haut.AutoSize = true;
			haut.Controls.Add(Etiquette("E-mail"));
			haut.Controls.Add(_email);
			haut.Controls.Add(Etiquette("Store folder"));
			haut.Controls.Add(_chemin);
			haut.Controls.Add(Bouton("Open", Ouvrir));
			haut.Controls.Add(_dossiers);
			haut.Controls.Add(Bouton("Add...", Ajouter));
			haut.Controls.Add(Bouton("Save", Enregistrer));
			haut.Controls.Add(Bouton("Backup...", Sauvegarder));
			haut.Controls.Add(Bouton("Restore...", Restaurer));

			// The list fills what the panel and the status line leave.
			Controls.Add(_liste);
			Controls.Add(haut);
			Controls.Add(_statut);
		}

		private static Label Etiquette(string texte)
		{
			Label l = new Label();
			l.Text = texte;
			l.AutoSize = true;
			l.TextAlign = ContentAlignment.MiddleLeft;
			return l;
		}
		/// <summary>
		/// MethodInvoker lets the handlers Ouvrir, Ajouter and the rest be passed as method groups.
		/// </summary>
		private static Button Bouton(string texte, MethodInvoker action)
		{
			Button b = new Button();
			b.Text = texte;
			b.AutoSize = true;
			b.Click += delegate { action(); };
			return b;
		}

		/// <summary>
		/// dossierExistant asks that the store folder already exist. Restaurer passes false because
		/// the restore target may not exist yet. The e-mail is checked first, so only one message
		/// is shown.
		/// </summary>
		private bool Verifier(bool dossierExistant)
		{
			if (_email.Text.Length == 0)
				_statut.Text = "Give the account's e-mail address.";
			else if (dossierExistant && !Directory.Exists(_chemin.Text))
				_statut.Text = "Store folder not found: " + _chemin.Text;
			else
				return true;
			return false;
		}

		//index du dossier choisi
		private MSNindex Index
		{
			// Callers must test for null. Only Lister skips the test, and it runs only when
			// SelectedIndex is 0 or more.
			get
			{
				if (_dossiers.SelectedIndex < 0)
				{
					_statut.Text = "Open a store and choose a folder.";
					return null;
				}
				return _indexes[_dossiers.SelectedIndex];
			}
		}

		private void Ouvrir()
		{
			if (!Verifier(true)) return;
			// All three are cleared before refilling, so no old index stays paired with a new
			// folder name.
			_indexes.Clear();
			_dossiers.Items.Clear();
			_liste.Items.Clear();
			foreach (DirectoryInfo di in new DirectoryInfo(_chemin.Text).GetDirectories())
			{
				// MapFile is not a folder of its own; in the test store it holds other folders'
				// index files.
				if (di.Name == "MapFile") continue;
				_indexes.Add(new MSNindex(_chemin.Text, di.Name, _email.Text));
				_dossiers.Items.Add(di.Name);
			}
			_statut.Text = _indexes.Count + " folders opened.";
			// Items.Clear left the selection at -1, so setting 0 fires SelectedIndexChanged, which
			// lists the first folder.
			if (_indexes.Count > 0) _dossiers.SelectedIndex = 0;
		}

		private void Lister()
		{
			_liste.Items.Clear();
			foreach (MSNelt elt in Index.List)
				Afficher(elt);
		}
		private void Afficher(MSNelt elt)
		{
			MSNListViewElt item = new MSNListViewElt(elt, _liste);
			_liste.Items.Add(item);
			item.LoadImage();
		}

		private void Ajouter()
		{
			MSNindex idx = Index;
			if (idx == null) return;
			OpenFileDialog dlg = new OpenFileDialog();
			if (dlg.ShowDialog(this) != DialogResult.OK) return;

			// The new file takes the type of the entries already in the folder.
			TType type = (idx.List.Count > 0) ? idx[0].Type : TType.Inconnu;
			// Returns null when the file is already in the folder, for example when the same file
			// is added twice.
			MSNelt elt = idx.AjouterFichier(dlg.FileName, _email.Text, type);
			if (elt == null)
			{
				_statut.Text = "Not added: " + Path.GetFileName(dlg.FileName) + " is already in the folder.";
				return;
			}
			Afficher(elt);
			_statut.Text = Path.GetFileName(dlg.FileName) + " added; Save writes the index.";
		}

		private void Enregistrer()
		{
			MSNindex idx = Index;
			if (idx == null) return;
			// Error is set when the folder has no index to read, for example an empty folder.
			if (idx.Error)
			{
				_statut.Text = "This folder has no index to save.";
				return;
			}
			idx.SauveToDisk();
			_statut.Text = "Index saved: " + idx.FichierIndex;
		}

		private void Sauvegarder()
		{
			if (!Verifier(true)) return;
			SaveFileDialog dlg = new SaveFileDialog();
			if (dlg.ShowDialog(this) != DialogResult.OK) return;

			MSNBackup backup = new MSNBackup(_email.Text, _chemin.Text);
			// The counts are read after Backup, which produces them.
			backup.Backup(dlg.FileName);
			_statut.Text = "Backup written: " + backup.Nombre_de_fichiers() + " files, "
				+ backup.Nombre_de_dossiers() + " folders, " + backup.Taille_des_fichiers() + " bytes.";
		}

		private void Restaurer()
		{
			if (!Verifier(false)) return;
			OpenFileDialog dlg = new OpenFileDialog();
			if (dlg.ShowDialog(this) != DialogResult.OK) return;

			// No store path is needed here, only the target folder. The e-mail given is the
			// account the files are restored for.
			MSNBackup.TRestoreError res = new MSNBackup(_email.Text, null).Restore(dlg.FileName, _chemin.Text);
			// Ouvrir runs first so that its "folders opened" message does not hide the restore
			// result written next.
			Ouvrir();
			_statut.Text = "Restore: " + res;
		}
	}
}
