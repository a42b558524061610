/*
 * Each test builds a small encrypted store under a fresh temp root and checks opening, adding and
 * saving, backup counts and restore, using MSNindex and MSNBackup. Dossier writes the pictures, an
 * index and map.dat the way the store lays them out. Entree computes each expected entry on its
 * own, with its own SHA1D and SHA1C, so the product's entries can be compared with it as strings.
 * Dispose deletes the whole root.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Lantelix.DataManager;
using PrjMSNdecrypter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs P1-P4 on a small store that each test writes, encrypted with Tools.Crypt.
    /// Needs MONO_IOMAP=all under Mono, for the code's backslashes.
    /// </summary>
    public class StoreTests : IDisposable
    {
        private const string Email = "a@b.c";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _racine = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _store;

        public StoreTests()
        {
            _store = Path.Combine(_racine, "store");
        }

        public void Dispose()
        {
            if (Directory.Exists(_racine)) Directory.Delete(_racine, true);
        }

        /// <summary>
        /// Builds a PNG that is largeur pixels wide and 2 high. The width tells the pictures apart:
        /// pic1 is Png(2), 2 wide.
        /// </summary>
        private static byte[] Png(int largeur)
        {
            using (Bitmap b = new Bitmap(largeur, 2))
            using (MemoryStream ms = new MemoryStream())
            {
                b.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Overwrites its argument with the digest and then Base64, so the caller must not reuse
        /// data.
        /// </summary>
        private static string Base64SHA1(DataString data)
        {
            data.ToSHA1();
            data.ToBase64();
            return data.ToString();
        }

        /// <summary>The entry for a file on disk, as the store's format describes it; the tag
        /// takes the place of {0} in the template.</summary>
        private static string Entree(string modele, string fichier, string type, string friendly = "AAA=")
        {
            DataString data = new DataString();
            data.LireFichier(fichier);
            // Declarators run left to right, so size is taken before Base64SHA1 overwrites data.
            string size = data.Length.ToString(), location = Path.GetFileName(fichier), sha1d = Base64SHA1(data);
            // SHA1C hashes each attribute name followed by its value, in the same fixed order that
            // MSNelt.getXMLstr uses.
            string sha1c = Base64SHA1(new DataString("Creator" + Email + "Size" + size + "Type" + type + "Location" + location
                + "Friendly" + friendly + "SHA1D" + sha1d));
            string tag = "<msnobj Creator=\"" + Email + "\" Size=\"" + size + "\" Type=\"" + type + "\" Location=\"" + location
                + "\" Friendly=\"" + friendly + "\" SHA1D=\"" + sha1d + "\" SHA1C=\"" + sha1c + "\"/>";
            // With modele ":)\tSmile\t{0}\t", the result is ":)\tSmile\t<msnobj .../>\t".
            return string.Format(modele, tag);
        }

        private static void Ecrire(string fichier, string texte)
        {
            DataString data = new DataString();
            // The text is stored as UTF-16 and then encrypted with the account e-mail as password,
            // as the store expects.
            data.StringUnicode = texte;
            Tools.Crypt(ref data, Email);
            data.EcrireFichier(fichier);
        }

        private static DataString Lire(string fichier, string email)
        {
            DataString data = new DataString();
            data.LireFichier(fichier);
            // With the wrong e-mail the result is empty, as DataStringTests shows.
            Tools.Decrypt(ref data, email);
            return data;
        }

        /// <summary>Writes a folder of the store: a picture per entry, the index (in MapFile or in
        /// the folder itself) and map.dat. entete is "1\n" for the Struct310A layout.</summary>
        private string Dossier(string nom, string entete, bool dansMapFile, params string[] modeles)
        {
            string dossier = Path.Combine(_store, nom);
            Directory.CreateDirectory(dossier);
            // entete is "1\n" for the Struct310A layout and empty otherwise.
            string index = entete;
            for (int i = 0; i < modeles.Length; i++)
            {
                string fichier = Path.Combine(dossier, "pic" + i + ".png");
                File.WriteAllBytes(fichier, Png(i + 1));
                index += Entree(modeles[i], fichier, "2");
            }
            string idx = Path.Combine(dansMapFile ? Path.Combine(_store, "MapFile") : dossier, nom + ".dat");
            Directory.CreateDirectory(Path.GetDirectoryName(idx));
            // The trailing zero ends the text; MSNelt trims it when reading.
            Ecrire(idx, index + "\0");
            // map.dat holds one entry of type "9" for the index file. It is written after the
            // index, so its size and SHA1D describe the final index bytes.
            Ecrire(Path.Combine(dossier, "map.dat"), entete + Entree("{0}", idx, "9") + "\0");
            return dossier;
        }

        [Theory]
        [InlineData("", true, "\t")]
        [InlineData("1\n", false, "\t\n")]
        public void P1_OpenListsEntriesWithPictures(string entete, bool dansMapFile, string fin)
        {
            // The second entry has no values, so its ToString falls back to the file name,
            // pic1.png.
            Dossier("CustomEmoticons", entete, dansMapFile, ":)\tSmile\t{0}" + fin, "{0}" + fin);
            MSNindex idx = new MSNindex(_store, "CustomEmoticons", Email);

            Assert.False(idx.Error);
            Assert.Equal(2, idx.List.Count);
            Assert.Equal(":)", idx[0].ToString());
            Assert.Equal("Smile", idx[0].Valeur2);
            // The entry was written with Type "2", which reads back as Smiley.
            Assert.Equal(TType.Smiley, idx[0].Type);
            Assert.Equal("pic1.png", idx[1].ToString());
            Assert.Equal("", idx[1].Valeur2);
            Assert.Equal(2, Tools.LoadImage(idx[1].Dossier + "\\" + idx[1].NomFichier, true).Width);
        }

        [Fact]
        public void P1_MissingMapTailsAndPictures()
        {
            Directory.CreateDirectory(Path.Combine(_store, "Winks"));
            // A folder with no index or map gives Error and an empty list.
            MSNindex vide = new MSNindex(_store, "Winks", Email);
            Assert.True(vide.Error);
            Assert.Empty(vide.List);

            // Entry b has extra fields after the tag; getXMLstr must give them back unchanged.
            Dossier("CustomEmoticons", "", true, "a\t{0}\t", "b\t{0}\tcontentid\tX\t", "c\t{0}\t");
            MSNindex idx = new MSNindex(_store, "CustomEmoticons", Email);
            Assert.Equal(3, idx.List.Count);
            Assert.Equal("b", idx[1].ToString());
            Assert.EndsWith("/>\tcontentid\tX\t", idx[1].getXMLstr());
            Assert.Equal("c", idx[2].ToString());

            // With Defaut true, a missing file and a file that is not an image, here the encrypted
            // map.dat, both give a placeholder image.
            Assert.NotNull(Tools.LoadImage(Path.Combine(_store, "none.png"), true));
            Assert.NotNull(Tools.LoadImage(Path.Combine(_store, "CustomEmoticons", "map.dat"), true));
        }

        [Theory]
        [InlineData("", true, "\t")]
        [InlineData("1\n", false, "\t\n")]
        public void P2_AddAndSave(string entete, bool dansMapFile, string fin)
        {
            string dossier = Dossier("CustomEmoticons", entete, dansMapFile, ":)\tSmile\t{0}" + fin);
            string map = Path.Combine(dossier, "map.dat");
            // The first map bytes are kept to check map.bak after the save.
            byte[] premiereMap = File.ReadAllBytes(map);
            MSNindex idx = new MSNindex(_store, "CustomEmoticons", Email);
            // The decrypted bytes are compared, so saving an unchanged index must give back the
            // same text.
            byte[] avant = Lire(idx.FichierIndex, Email).ByteArray;
            idx.SauveToDisk();
            Assert.Equal(avant, Lire(idx.FichierIndex, Email).ByteArray);

            string nouveau = Path.Combine(_racine, "new.png");
            File.WriteAllBytes(nouveau, Png(5));
            Assert.NotNull(idx.AjouterFichier(nouveau, Email, TType.Smiley));
            // The second add of the same file is refused.
            Assert.Null(idx.AjouterFichier(nouveau, Email, TType.Smiley));
            idx.SauveToDisk();

            MSNindex relu = new MSNindex(_store, "CustomEmoticons", Email);
            Assert.Equal(2, relu.List.Count);
            // Friendly is the Base64 of the UTF-16 file name with its closing zero.
            string friendly = Convert.ToBase64String(Encoding.Unicode.GetBytes("new.png\0"));
            // The expected entry has first value "new", an empty second value, the copy new.png
            // inside the folder, and the same tail as the first entry.
            Assert.Equal(Entree("new\t\t{0}" + fin, Path.Combine(dossier, "new.png"), "2", friendly), relu[1].getXMLstr());
            // The map is rewritten so that it describes the new index bytes.
            Assert.Equal(entete + Entree("{0}", idx.FichierIndex, "9") + "\0", Lire(map, Email).StringUnicode);
            // Saving keeps the previous map as map.bak, byte for byte.
            Assert.Equal(premiereMap, File.ReadAllBytes(Path.Combine(dossier, "map.bak")));
        }

        [Fact]
        public void P3_BackupCounts()
        {
            Dossier("CustomEmoticons", "", true, "a\t{0}\t", "b\t{0}\t");
            Dossier("UserTile", "1\n", false, "{0}\t\n");
            string fichier = Path.Combine(_racine, "store.bak");
            MSNBackup backup = new MSNBackup(Email, _store);
            backup.Backup(fichier);

            Assert.True(new FileInfo(fichier).Length > 0);
            // Seven files: 3 pictures plus an index and a map.dat in each of the two folders.
            Assert.Equal(2 * 2 + 3, backup.Nombre_de_fichiers());
            Assert.Equal(2, backup.Nombre_de_dossiers());
            // The size counts only the pictures: pic0 and pic1 of CustomEmoticons and pic0 of
            // UserTile.
            Assert.Equal(2 * Png(1).Length + Png(2).Length, backup.Taille_des_fichiers());
        }

        [Fact]
        public void P4_RestoreForSameAndOtherEmail()
        {
            Dossier("CustomEmoticons", "", true, ":)\tSmile\t{0}\t");
            Dossier("UserTile", "1\n", false, "{0}\t\n");
            string fichier = Path.Combine(_racine, "store.bak");
            new MSNBackup(Email, _store).Backup(fichier);

            string meme = Path.Combine(_racine, "same");
            // Restoring for the same e-mail must give the same entries and identical picture
            // bytes.
            Assert.Equal(MSNBackup.TRestoreError.NoError, new MSNBackup(Email, null).Restore(fichier, meme));
            foreach (string nom in new[] { "CustomEmoticons", "UserTile" })
            {
                MSNindex origine = new MSNindex(_store, nom, Email);
                MSNindex copie = new MSNindex(meme, nom, Email);
                Assert.Single(copie.List);
                Assert.Equal(origine[0].getXMLstr(), copie[0].getXMLstr());
                Assert.Equal(File.ReadAllBytes(Path.Combine(_store, nom, "pic0.png")), File.ReadAllBytes(Path.Combine(meme, nom, "pic0.png")));
            }

            string autre = Path.Combine(_racine, "other");
            // Restoring for another e-mail re-encrypts with the new e-mail and rewrites Creator.
            Assert.Equal(MSNBackup.TRestoreError.NoError, new MSNBackup("x@y.z", null).Restore(fichier, autre));
            foreach (string nom in new[] { "CustomEmoticons", "UserTile" })
            {
                // The old e-mail no longer decrypts the restored index, so the list is empty.
                Assert.Empty(new MSNindex(autre, nom, Email).List);
                MSNindex idx = new MSNindex(autre, nom, "x@y.z");
                Assert.Single(idx.List);
                Assert.Contains("Creator=\"x@y.z\"", idx[0].getXMLstr());
                Assert.Contains("Creator=\"x@y.z\"", Lire(Path.Combine(autre, nom, "map.dat"), "x@y.z").StringUnicode);
            }

            File.WriteAllText(fichier, "no backup");
            // A file that is not a backup is rejected with BadFileFormat.
            Assert.Equal(MSNBackup.TRestoreError.BadFileFormat, new MSNBackup(Email, null).Restore(fichier, autre));

            using (FileStream fs = File.Create(fichier))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // A valid version header followed by a type that no backup holds.
                bf.Serialize(fs, new MSN2DiskVersion());
                bf.Serialize(fs, new Sonde());
            }
            Assert.Equal(MSNBackup.TRestoreError.BadFileFormat, new MSNBackup(Email, null).Restore(fichier, autre));
            // Restore rejects the file without building the unexpected object.
            Assert.False(Sonde.Lue);
        }

        /// <summary>A type that no backup holds: it tells whether Restore read it.</summary>
        [Serializable]
        private class Sonde
        {
            /// <summary>
            /// Static, because the flag is set on whatever instance Restore would create, and the
            /// test reads it afterwards.
            /// </summary>
            public static bool Lue;

            [OnDeserialized]
            private void Lecture(StreamingContext contexte)
            {
                Lue = true;
            }
        }
    }
}
