using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;


namespace PrjMSNdecrypter {

	/// <summary>
	/// Class which represent an MSNelt inside a ListView
	/// </summary>
	public class MSNListViewElt : ListViewItem {
		
		public MSNListViewElt() {
			_elt=null;
			// A second sub-item is added so Update can always write SubItems[1].
			SubItems.Add("");
			Update();
		}

		/// <summary>
		/// Create a new MSNListViewElt with the MSNelt as parameter
		/// </summary>
		/// <param name="elt">MSNelt to use inside this MSNListViewElt</param>
		/// <param name="parent">ListView to which this belong</param>
		public MSNListViewElt(MSNelt elt, ListView parent) {
			_parent=parent;
			_elt=elt;
			ImageIndex=-1;
			SubItems.Add(_elt.Valeur2);
			SubItems[1].Font=new Font(SubItems[1].Font, FontStyle.Bold);
			Update();
		}

		#region Members
		/// <summary>
		/// Update with contents from MSNelt
		/// </summary>
		public void Update() {
			if(_elt==null) {
				Text="?";
				SubItems[1].Text="";
				return;
			}
			Text=_elt.ToString();
			SubItems[1].Text=_elt.Valeur2;
		}

		/// <summary>
		/// Load the image which is in MSNelt
		/// </summary>
		public void LoadImage() {
			Font f=new Font(_parent.Font, FontStyle.Bold);
			SubItems[1].Font=f;

			ThreadStart ts=new ThreadStart(LoadImageAsync);
			Thread t_load=new Thread(ts);
			t_load.Name=_elt.ToString();
			t_load.IsBackground=true;
			// Waits while more than MAX_NB_THREAD loads are counted; each load decrements the
			// counter in its finally block.
			while(NbThread>MAX_NB_THREAD) {
				Thread.Sleep(MAX_NB_THREAD);
			}
			Interlocked.Increment(ref NbThread);
			t_load.Start();
		}

		/// <summary>
		/// Load the image in an async thread
		/// </summary>
		private void LoadImageAsync() {
			string s=_elt.Dossier+"\\"+_elt.NomFichier;
			Image i;
			// Retries until Tools.LoadImage returns an image, so this thread ends only once the
			// file has loaded.
			do {
				i=Tools.LoadImage(s, true);
			} while(i==null);
			// Adding to both image lists and reading Count happen under one lock, so ImageIndex
			// points at the image just added to the small list.
			lock(_parent) {
				try {
					_parent.LargeImageList.Images.Add(i);
					_parent.SmallImageList.Images.Add(i);
					ImageIndex=_parent.SmallImageList.Images.Count-1;
				} catch(Exception){}
				finally {Interlocked.Decrement(ref NbThread);}
			}
		}
		#endregion

		#region Operateurs
		public static implicit operator MSNelt(MSNListViewElt e) {
			// Gives null for an item built with the parameterless constructor.
			return e._elt;
		}
		#endregion
		#region Propriétés
		public MSNelt Elt {
			get {return _elt;}
		}
		#endregion

		/// <summary>
		/// Do a comparison between an MSNelt and an MSNListViewElt
		/// </summary>
		/// <!-- J'utilise Equals comme ça ne bloque pas le besoin d'un "contains" -->
		public override bool Equals(object o) {
			// Compares the wrapped MSNelt, so a search with an MSNelt finds the item wrapping it.
			if(o is MSNelt) return (MSNelt) o == _elt;
			if(o is MSNListViewElt) return ((MSNListViewElt) o)._elt == _elt;
			return base.Equals(o);
		}

		public override int GetHashCode() {
			return base.GetHashCode ();
		}

		#region Private vars
		private const int MAX_NB_THREAD=10;
		private static int NbThread=0;
		private MSNelt _elt;
		private ListView _parent;
		#endregion
	}

}
