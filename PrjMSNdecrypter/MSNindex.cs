/*
 * Reads an MSN index folder whose files are encrypted with a master password into memory, and
 * writes it back. The constructor decrypts map.dat in the given folder and uses the element parsed
 * from it to find the index file. It then decrypts the index and splits it into MSNelt entries
 * kept in _list. AjouterFichier copies a file into the folder and adds an entry for it.
 * SauveToDisk rebuilds both files from the entries, encrypts and writes them, and refreshes the
 * map's size and hash for the new index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lantelix.DataManager;

namespace PrjMSNdecrypter {
    public class MSNindex {

        /// <summary>
        /// Name of the folder under _chemin that is searched first for the index file named by the
        /// map.
        /// </summary>
        private const String MAPFILE = "MapFile" ;

        private string _chemin;
        private string _dossier;
        /// <summary>
        /// The same password decrypts in LoadIndex and encrypts in EcrireFichier, so files written
        /// by SauveToDisk reload only with this password.
        /// </summary>
        private DataString _password;
        /// <summary>
        /// The single element parsed from map.dat; its NomFichier names the index file, and
        /// SauveToDisk rewrites its size and hash.
        /// </summary>
        private MSNelt _map;
        private MSNeltCollection _list;
        /// <summary>
        /// Layout detected from each file's decrypted first bytes; it picks the parsing in LoadElts
        /// and the header written by getFileXML.
        /// </summary>
        private TFileStruct _idxstruct;
        private TFileStruct _mapstruct;
        /// <summary>
        /// These paths stay null until the matching file is found, which is what Error tests.
        /// </summary>
        private string _mapfile = null;
        private string _idxfile = null; 

        /// <summary>
        /// Each missing piece (folder, map.dat, index file) makes the constructor return early,
        /// leaving _list empty and Error true.
        /// </summary>
        public MSNindex( String MSNchemain, String Dossier, String password ) {
            _chemin = MSNchemain;
            _dossier = Dossier;
            _password = new DataString( password ); // master password
            _list = new MSNeltCollection();

            String iMap;
            String cFiledir = _chemin + "\\" + _dossier;

            DirectoryInfo di = new DirectoryInfo( cFiledir);
            if ( !di.Exists ) return;

            // *****
            // * step 1 : on lit le mapfile pour connaitre le format de l'index
            iMap  = cFiledir + "\\map.dat";
            FileInfo fi = new FileInfo( iMap );
            if ( !fi.Exists ) return; // Ok, pas indexé ... 

            _mapfile = iMap; // pour signal d'erreur
            DataString mapdata = LoadIndex( _mapfile );
            _mapstruct = getFileStruct( mapdata );
            // The structure is taken from the bytes as decrypted, before ToASCIIBin converts them
            // for MSNelt.
            mapdata.ToASCIIBin();
            _map = new MSNelt( cFiledir, mapdata, _mapstruct );

            // *****
            // step 2 : Map file... 
            iMap = _chemin + "\\" + MAPFILE + "\\" + _map.NomFichier;
            fi = new FileInfo( iMap );
            if ( !fi.Exists ) { // mapfile introuvable... ?
                iMap = cFiledir + "\\" + _map.NomFichier;
                fi = new FileInfo( iMap );
                if ( !fi.Exists ) return ;
            }

            // *****
            // step 4 : chargement de l'index et dispatch
            _idxfile = iMap; // pour signal d'erreur
            DataString idxdata = LoadIndex( _idxfile );
            _idxstruct = getFileStruct( idxdata );
            // LoadElts switches on _idxstruct, so it must be set before this call.
            LoadElts( idxdata );

        } // Constructeur

        /// <summary>
        /// Chargement et tri des données
        /// </summary>
        /// <param name="idxdata">les données chargées</param>
        protected void LoadElts( DataString idxdata ) {

            DataString header0, headeren, fin, contentid, contenttype;
            int p, p2, p3;
            DataString data;
            MSNelt newelt;
            DataString NL;
            int pp;

            // Both loops search from position 0 each time and rely on ToCut to drop the entry just
            // read; a missing marker returns at once, so text after the last complete entry is not
            // loaded.
            switch( _idxstruct ) {
                case TFileStruct.StructVide:
                    header0 = new DataString( "<msnobj " );
                    headeren = new DataString( "/>\t" ); // normalement on a CRLF minimum
                    contentid = new DataString( "contentid\t" );
                    contenttype = new DataString( "contenttype\t" );
                    fin = new DataString( "\t" );
                    header0.ToUnicode();
                    headeren.ToUnicode();
                    contentid.ToUnicode();
                    contenttype.ToUnicode();
                    fin.ToUnicode();

                    do {
                        p = idxdata.Pos( header0, 0 );
                        if ( p < 0 ) return;

                        p = idxdata.Pos( headeren, p );
                        if ( p < 0 ) return;
                        p += headeren.Length;
                        if ( p > 0 ) {
                            // A StructVide entry ends after "/>" and a tab, or, when a contentid
                            // or contenttype field follows, after the tab closing the later of the
                            // two.
                            p2 = idxdata.Pos( contentid, p, 100 ); // Have Space
                            p3 = idxdata.Pos( contenttype, p, 100 ); // have space

                            if ( p2 >= 0 || p3 >= 0 ) {
                                p2 += contentid.Length;
                                p3 += contenttype.Length;
                                // cas special ou on n'a pas la fin... 
                                p = Math.Max( p2, p3 );
                                p = idxdata.Pos( fin, p );
                                if ( p < 0 ) return;
                                p += fin.Length;                                
                            }
                        }

                        if ( p < 0 ) data = idxdata;
                        else data = new DataString( idxdata.Left( p ) );
                        data.ToASCIIBin();

                        newelt = new MSNelt( _chemin + "\\" + _dossier, data, _idxstruct );
                        _list.Add( newelt );

                         if ( p > 0 ) {
                            idxdata.ToCut( p );
                        }
                    } while ( p > 0 ) ;

                    break;

                case TFileStruct.Struct310A:
                    // The first four bytes are the header that getFileStruct tested, not part of
                    // any entry.
                    idxdata.ToCut( 4 ) ;
                    NL = new DataString( new byte[] { 10 } );
                    NL.ToUnicode();

                    do {
                        // Each entry runs up to and including the next line feed, so trailing data
                        // without one is dropped.
                        pp = idxdata.Pos( NL, 0 ) ;
                        if ( pp < 0 ) return;

                        pp += NL.Length;
                        data = new DataString( idxdata.Left( pp ) );
                        data.ToASCIIBin();

                        newelt = new MSNelt( _chemin + "\\" + _dossier, data, _idxstruct );
                        _list.Add( newelt );

                        if ( pp > 0 ) {
                            idxdata.ToCut( pp );
                        }
                    } while ( pp > 0 );


                    break;
            }
        }

        /// <summary>
        /// chargement des fichiers index, dans leur forme décryptée
        /// </summary>
        /// <param name="File">nom du fichier avec son chemin</param>
        /// <returns>contenu du fichier décrypté</returns>

        protected DataString LoadIndex( string File ) {
            // Reads the whole file and decrypts it in place through ref before returning it.
            DataString resultat = new DataString();
            resultat.LireFichier( File );
            Tools.Decrypt( ref resultat, _password );
            return resultat;
        }

        /// <summary>
        /// Structure du fichier MSN index chargé ( 1.0) ou double énonciation (1.0,CRLF )
        /// </summary>
        /// <param name="data">données du fichier de la MAP ou de l'index</param>
        /// <returns>une structure de calcul interne</returns>
        private TFileStruct getFileStruct( DataString data ) {
            // Only these four bytes at the start of the decrypted data select Struct310A; any
            // other start is treated as StructVide.
            if (data[ 0 ] == '1' && data[ 1 ] == 0 && data[2] == 10 && data[3] == 0 )
                 return TFileStruct.Struct310A;
            return TFileStruct.StructVide;
        }

        /// <summary>
        /// à partir de la structure génère le début du fichier index
        /// </summary>
        /// <param name="structure"></param>
        /// <returns>Informations en début de fichier</returns>
        private String getExtraInfo( TFileStruct structure) {
            // The returned text is passed to new MSNelt objects built by AjouterFichier.
            switch ( structure ) {
                case TFileStruct.StructVide:
                       return "" ;
                case TFileStruct.Struct310A:
                    // Struct310A entries end with a line feed, StructVide entries with nothing more.
                    return (new DataString( new Byte[] { 10 } ).StringASCIIBin);

                default :
                    return "";
            }
        }

        /// <summary>
        /// Ajoute un fichier en l'indexant
        /// </summary>
        /// <param name="Fichier">fichier à copier</param>
        /// <returns>résultat de l'action</returns>
        public MSNelt AjouterFichier( String Fichier, String email,  TType elttype ) {
            // The entry exists only in memory until SauveToDisk writes the index.
            FileInfo fl = new FileInfo( Fichier );
            String nLocalName = System.IO.Path.GetFileNameWithoutExtension( Fichier ) ;
            String nFileName = System.IO.Path.GetFileName( Fichier );
            // copie du fichier sur le disque, si nécessaire 
            String DestFilename = Dossier + "\\" + nFileName ;
            try {
                // CopyTo with overwrite false throws if a file of that name is already in the
                // folder; the catch then returns null and nothing is added.
                fl.CopyTo( DestFilename, false );

                // The size comes from the source file's length, cast to int.
                MSNelt newElt = new MSNelt( DestFilename, Dossier,
                                            _idxstruct, nLocalName, "", getExtraInfo( _idxstruct ),
                                            email, (int) fl.Length, elttype, nFileName, nFileName  ); // FriendlyName brut
                List.Add( newElt );
                return newElt;

            }
            catch ( Exception ) {
                return null;
            }
        }

        /// <summary>
        /// Directory destination
        /// </summary>
        public String Dossier {
            get {
                return _chemin + "\\" + _dossier;
            }
        }

        // <summary>
        /// Sauvegarde le fichier en cryptant, puis fait une copie si besoin
        /// </summary>
        /// <param name="data">variable en entrée</param>
        /// <param name="fichier">fichier à sauvegarder</param>
        private void EcrireFichier( ref DataString data, String fichier ) {

            // FileInfo is read before writing, so Exists reflects the file that is about to be
            // replaced.
            FileInfo finfo = new FileInfo( fichier );

            // Crypt works through ref, so the caller's variable holds whatever Crypt leaves in it
            // after this call.
            Tools.Crypt( ref data, _password );

            // backup avant ecriture
            String bkp = fichier.Replace( ".dat", ".bak" );

            if ( finfo.Exists ) {
                FileInfo bkpfinfo = new FileInfo( bkp );
                // A backup is made only if none exists, so the .bak keeps the first version ever
                // overwritten, not the previous one.
                if ( !bkpfinfo.Exists ) { // on ne metpas deux fois...
                    finfo.CopyTo( bkp, false );
                }
                bkpfinfo = null;
            }

            data.EcrireFichier( fichier );         

        }

        /// <summary>
        /// The index is written first, because the map's size and hash must describe the index
        /// bytes as they end up after EcrireFichier.
        /// </summary>
        public void SauveToDisk() {

            DataString idxdata = getFileXML( _list, _idxstruct );
            EcrireFichier( ref idxdata, _idxfile );
            
            // il faut reecrire aussi la map ! 
            DataString mapdata;
            MSNeltCollection mapcoll = new MSNeltCollection();
            mapcoll.Add( _map );
            // idxdata went to EcrireFichier by ref, so this length and the hash below are taken
            // from the value Tools.Crypt left in it.
            _map.Taille = idxdata.Length;

            // The SHA1 of the index data is Base64-encoded and stored as text in the map element.
            DataString txt = new DataString( idxdata.SHA1 );
            txt.ToBase64();
            _map.SHA1Fichier = txt.StringASCIIBin;

            mapdata = getFileXML( mapcoll, _mapstruct );
            EcrireFichier( ref mapdata, _mapfile );

        }

        /// <summary>
        /// Builds a file as header, then each element's XML in order, then one terminator; for
        /// StructVide the header is empty.
        /// </summary>
        public static DataString getFileXML( MSNeltCollection elts, TFileStruct idxstruct ) {
            DataString resultat = new DataString() ;
            
            DataString header_bstr = new DataString( new byte[0] );
            DataString header_estr = new DataString( new byte[0] );
            DataString fin = new DataString( new byte[0] );

            switch( idxstruct) {
                case TFileStruct.StructVide:
                    fin = new DataString( new byte[] { 0 } );
                break;

                case TFileStruct.Struct310A:
                    // This header lets getFileStruct recognise the file as Struct310A when it is
                    // loaded again.
                    header_bstr = new DataString( new byte[] { 49, 10 } );
                    fin = new DataString( new byte[] { 0 } );
                    break;
            }

            // All three parts are converted the same way so they join with the element XML in one
            // encoding.
            header_bstr.ToUnicode();
            header_estr.ToUnicode();
            fin.ToUnicode();

            resultat = header_bstr;
            foreach ( MSNelt elt in elts ) {
                resultat += getXML( elt, idxstruct );
            }
            resultat += fin;

            return resultat;
        }

        /// <summary>
        /// Turns the element's XML string into bytes with ToUnicodeBin for concatenation by
        /// getFileXML.
        /// </summary>
        public static DataString getXML( MSNelt elt, TFileStruct idxstruct ) {
            DataString text = new DataString( elt.getXMLstr() ); // unicode string
            text.ToUnicodeBin();

            switch ( idxstruct ) {
                case TFileStruct.StructVide:
                    break;

                case TFileStruct.Struct310A:
                    break;
            }

            return text;
        }
        public string FichierMap {
            get { return _mapfile; }
        }

        public string FichierIndex {
            get { return _idxfile; }
        }

        /// <summary>
        /// An out-of-range index gives null on get, and on set leaves the list unchanged, instead
        /// of throwing.
        /// </summary>
        public MSNelt this[ int index ] {
            get {
                if ( index < 0 || index >= _list.Count ) return null;
                return _list[ index ];
            }
            set {
                if ( index < 0 || index >= _list.Count ) return;
                _list[ index ] = value;
            }
        }

        public MSNeltCollection List {
            get { return _list; }
        }

        /// <summary>
        /// True when the constructor stopped before finding map.dat or the index file; SauveToDisk
        /// should not be called then, since it writes to these paths.
        /// </summary>
        public bool Error {
            get {
                return ( ( _mapfile == null )
                    || ( _idxfile == null ) );
            }
        }
    }
}
