/*
 * Typed list of MSNelt elements built on CollectionBase, which the map file uses to pass its entry
 * to MSNindex.getFileXML.
 */
using System;
using System.Collections;

namespace PrjMSNdecrypter
{
	public class MSNeltCollection : System.Collections.CollectionBase
	{
		public virtual void Add (MSNelt elt)
		{
			List.Add(elt);
		}
		public virtual MSNelt this[int Index]
		{
			get{return ((MSNelt) List[Index]);}
			set{ List[Index] = value;}
		}
		public virtual void Remove (MSNelt elt)
		{
			
			List.Remove (elt);
		}
	}
}
