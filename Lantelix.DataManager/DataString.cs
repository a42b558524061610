/*
 * Wraps a byte array in a mutable value that can be read and written as text in several encodings,
 * loaded from or saved to a file, sliced, joined, searched, replaced, hashed, Base64-coded and
 * protected with DPAPI through ClsCrypt. Methods named To… change the held array instead of
 * returning one, and many of them just store the result of a returning counterpart such as Cut,
 * Left or Add. Several paths keep or hand out the same array rather than a copy: the byte[]
 * constructor, ByteArray, the implicit byte[] conversion, and Add or Replace when nothing changes.
 * Equality compares byte content, and GetHashCode follows it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Lantelix.DataManager
{
    [Serializable]
    public class DataString
    {

        /// <summary>
        /// This field is the only state. It is null after ToCut, ToLeft or ToRight is given an
        /// out-of-range length, since those store a null result, and Length then reports -1.
        /// </summary>
        protected byte[] Data;

        /*****************************************************************/
        /*                     Constructeurs                             */
        /*****************************************************************/
        public DataString()
        {
            this.Data = new byte[0];
        }
        public DataString(String data)
        {
            // Each character keeps only its low byte, as described for StringASCIIBin.
            this.StringASCIIBin = data;
        }
        public DataString(byte[] data)
        {
            // Stores the caller's array itself, so a later change made through either side is seen
            // by both.
            this.Data = data;
        }
        public DataString(DataString data)
        {
            // Clones the bytes so the new value and the source share nothing. Operator + relies on
            // this to leave its left operand unchanged.
            this.Data = (byte[])data.Data.Clone();
        }

        

        /*****************************************************************/
        /*                     Fichier                                   */
        /*****************************************************************/

        public void LireFichier(String Fichier)
        {
            // A null name or a missing file leaves the current bytes unchanged.
            if (Fichier == null) return;

            FileInfo fi = new FileInfo(Fichier);
            if (fi.Exists == false) return;
            BinaryReader fr;
            fr = new BinaryReader(fi.OpenRead());
            try
            {
                //Taille du fichier
                Data = fr.ReadBytes((Int32)fi.Length);
            }
            finally
            {
                fr.Close();
            }
        }
        /// <summary>
        /// Creates each missing parent folder first, by recursion, and then this folder. The
        /// recursion stops at the first folder that already exists.
        /// </summary>
        private void CreerDossier(String Dossier)
        {
            DirectoryInfo di = new DirectoryInfo(Dossier);
            if (di.Exists == true) return;

            CreerDossier(Path.GetDirectoryName(di.FullName));
            di.Create();
        }
        public void EcrireFichier(String Fichier)
        {
            CreerDossier(Path.GetDirectoryName(Path.GetFullPath(Fichier)));
            FileInfo fi = new FileInfo(Fichier);
            // OpenWrite does not truncate an existing file, so a longer file is deleted first.
            // Otherwise its bytes beyond the new data would remain at the end.
            if ((fi.Exists == true) && (fi.Length > Data.Length)) fi.Delete();

            BinaryWriter fw;
            fw = new BinaryWriter(fi.OpenWrite());
            try
            {
                fw.Write(Data);
            }
            finally
            {
                fw.Close();
            }
        }
        
        

        /*****************************************************************/
        /*                     Parametre                                 */
        /*****************************************************************/
        public byte[] ByteArray
        {
            get
            {
                return Data;
            }
            set
            {
                Data = value;
            }
        }
        public String StringASCIIold
        {
            get
            {
                // Encoding.ASCII decodes bytes above 0x7F as '?', so unlike StringASCIIBin this
                // does not round-trip arbitrary bytes.
                return new String(Encoding.ASCII.GetChars(Data));
            }
            set
            {
                Data = Encoding.ASCII.GetBytes(value);
            }
        }

        public String StringASCIIBin
        {
            get
            {
                // Maps each byte to the character with the same code (0 to 255), and the setter
                // maps back by keeping the low 8 bits. For example, 'é' (U+00E9) becomes 0xE9,
                // while U+0141 becomes 0x41, so only text with codes up to 0xFF survives a round
                // trip.
                char[] Chars = new char[Length];
                for (int i = 0; i < Length; i++)
                    Chars[i] = (char)Data[i];
                return new String(Chars);
            }
            set
            {
                byte[] DataB = new byte[value.Length];
                for (int i = 0; i < value.Length; i++)
                    DataB[i] = (byte)value[i];
                Data = DataB;
            }
        }

        public String StringUTF8
        {
            get
            {
                return new String(Encoding.UTF8.GetChars(Data));
            }
            set
            {
                Data = Encoding.UTF8.GetBytes(value);
            }
        }
        public String StringUnicode
        {
            get
            {
                return new String(Encoding.Unicode.GetChars(Data));
            }
            set
            {
                Data = Encoding.Unicode.GetBytes(value);
            }
        }
        public int Length
        {
            get
            {
                // Null Data is reported as -1 rather than throwing, so loops bounded by Length run
                // zero times.
                if (Data == null)
                    return -1;
                return Data.Length;
            }
        }
        public byte this[int index]
        {
            get
            {
                // Reading past the end yields 0 instead of throwing; the setter has no such check.
                if (index >= Length) return 0;
                return Data[index];
            }
            set
            {
                Data[index] = value;
            }
        }



        /*******************************************************************/
        /*                         Operateur                               */
        /*                                                                 */
        /*******************************************************************/
        public static DataString operator +(DataString data1, DataString data2)
        {
            // Copies data1 first, so the sum is a new buffer and neither operand changes.
            DataString res = new DataString(data1);
            res.ToAdd(data2);
            return res;
        }
        public static DataString operator +(byte[] data1, DataString data2)
        {
            return new DataString(data1) + data2;
        }
        public static DataString operator +(DataString data1, byte[] data2)
        {
            return data1 + new DataString(data2);
        }

        public static bool operator ==(DataString data1, DataString data2)
        {
            // Two nulls are equal and a single null is unequal. Otherwise the lengths are
            // compared, then each byte in turn.
            if ((object)data1 == null || (object)data2 == null)
                return (object)data1 == (object)data2;
            if (data1.Length != data2.Length)
                return false;
            for (int i = 0; i < data1.Length; i++)
            {
                if (data1[i] != data2[i])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// The byte[] forms wrap the array without copying it and reuse the content comparison.
        /// </summary>
        public static bool operator ==(byte[] data1, DataString data2)
        {
            return new DataString(data1) == data2;
        }
        public static bool operator ==(DataString data1, byte[] data2)
        {
            return data1 == new DataString(data2);
        }

        public static bool operator !=(DataString data1, DataString data2)
        {
            return !(data1 == data2);
        }
        public static bool operator !=(byte[] data1, DataString data2)
        {
            return !(new DataString(data1) == data2);
        }
        public static bool operator !=(DataString data1, byte[] data2)
        {
            return !(data1 == new DataString(data2));
        }

        /// <summary>
        /// Returns the held array itself, not a copy.
        /// </summary>
        public static implicit operator byte[](DataString data)
        {
            return data.Data;
        }
        public static implicit operator DataString(byte[] data)
        {
            return new DataString(data);
        }

        /// <summary>
        /// Goes through ToString, so the text follows StringASCIIBin's byte-per-character mapping.
        /// </summary>
        public static explicit operator string(DataString data)
        {
            return data.ToString();
        }
        public static explicit operator DataString(string data)
        {
            return new DataString(data);
        }

        /*****************************************************************/
        /*                       Transformation                          */
        /*****************************************************************/
        public void ToUnicode()
        {
            // Decodes the bytes as ASCII and re-encodes them as UTF-16, so bytes above 0x7F become
            // '?'.
            Data = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, Data);
        }
        public void ToUnicodeBin()
        {
            // Widens each byte into a little-endian UTF-16 code unit with a zero high byte. For
            // example, {0x41, 0xE9} becomes {0x41, 0x00, 0xE9, 0x00}; Unicode2ASCII_Bin undoes
            // this.
            byte[] outp = new byte[this.Length * 2];
            for (int i = 0; i < this.Length; i++)
            {
                outp[2 * i] = Data[i];
                outp[2 * i + 1] = 0;
            }
            Data = outp;

        }
        public void ToASCII()
        {
            // Reads Data as UTF-16LE, and characters outside ASCII become '?'.
            Data = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, Data);
        }
        public void ToASCIIBin()
        {
            Data = this.Unicode2ASCII_Bin();
        }
        public void ToUTF8()
        {
            // Also reads Data as UTF-16LE, so bytes that hold single-byte text must first go
            // through ToUnicode or ToUnicodeBin.
            Data = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Data);
        }
        public void ToBase64()
        {
            Data = Base64set;
        }
        public void FromBase64()
        {
            Data = this.Base64get;
        }
        public void ToSHA1()
        {
            Data = SHA1;
        }
        /// <summary>
        /// The password's bytes serve as DPAPI entropy, and FromCrypt needs the same bytes. A
        /// failed call leaves an empty array.
        /// </summary>
        public void ToCrypt(DataString password)
        {
            Data = this.Crypt(password);
        }
        public void FromCrypt(DataString password)
        {
            Data = this.Decrypt(password);
        }

        public void ToReplace(DataString ReplaceFrom, DataString ReplaceTo)
        {
            Data = this.Replace(ReplaceFrom, ReplaceTo);
        }

        /*****************************************************************/
        /*                         Conversion                            */
        /*****************************************************************/

        public byte[] SHA1
        {
            // This is the 20-byte SHA-1 digest of the current bytes, which ToSHA1 stores in place
            // of the data.
            get
            {
                return ClsTools.ToSHA1(this.Data);
            }
        }
        public byte[] Base64set
        {
            get
            {
                return ClsTools.To64(this.Data);
            }
        }
        /// <summary>
        /// Decodes the bytes as Base64 text after ClsTools.From64 drops any zero bytes. Text that
        /// is not valid Base64 makes Convert.FromBase64CharArray throw a FormatException.
        /// </summary>
        public byte[] Base64get
        {
            get
            {
                return ClsTools.From64(this.Data);
            }
        }
        public String Hexa
        {
            get
            {
                string res = "";
                char[] HexaChar = "0123456789ABCDEF".ToCharArray();
                for (int i = 0; i < Data.Length; i++)
                {
                    // Writes two uppercase hex digits per byte, high nibble first. For 0xAF, 175 /
                    // 16 = 10 gives 'A' and 175 % 16 = 15 gives 'F'.
                    res += HexaChar[Data[i] / 16] + "" + HexaChar[Data[i] % 16];
                }
                return res;
            }
        }
        public byte[] Crypt(DataString password)
        {
            return ClsCrypt.Crypt32(this.Data, password.ByteArray, false);
        }
        public byte[] Decrypt(DataString password)
        {
            return ClsCrypt.Crypt32(this.Data, password.ByteArray, true);

        }
        public byte[] Unicode2ASCII_Bin()
        {
            // Keeps the even-indexed bytes, which are the low bytes of UTF-16LE code units. An odd
            // trailing byte is dropped, so a length of 5 gives 2 bytes.
            int len = Length / 2;
            byte[] outp = new byte[len];
            for (int i = 0; i < len; i++)
                outp[i] = Data[2 * i];

            return outp;
        }

        public byte[] Replace(DataString ReplaceFrom, DataString ReplaceTo)
        {
            return Replace(this, ReplaceFrom, ReplaceTo);
        }

        /*****************************************************************/
        /*                         Delete                                */
        /*****************************************************************/
        public void ToCut(int start)
        {
            Data = Cut(start, Length - start);
        }
        public void ToCut(int start, int len)
        {
            Data = Cut(start, len);
        }
        public byte[] Cut(int start)
        {
            return Cut(start, Length - start);
        }
        public byte[] Cut(int start, int len)
        {
            // A negative len counts back from the end of the whole buffer, not from start, and len
            // is then clipped to the bytes left after start. With Length 10, Cut(2, -3) gives len
            // 7 and returns bytes 2 to 8. A negative start, or a start past the end, returns null.
            if (len < 0) len = Length + len;
            if (len > Length - start) len = Length - start;

            if ((start < 0) || (len < 0)) return null;
            byte[] res = new byte[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = Data[start + i];
            }
            return res;
        }
        public void ToLeft(int len)
        {
            Data = Left(len);
        }
        public byte[] Left(int len)
        {
            // A negative len means all but that many bytes: with Length 10, Left(-3) returns the
            // first 7. A len beyond the buffer returns null rather than being clipped.
            if (len < 0) len = Length + len;
            if (len > Length || len < 0) return null;
            byte[] res = new byte[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = Data[i];
            }
            return res;
        }
        public void ToRight(int len)
        {
            Data = Right(len);
        }
        public byte[] Right(int len)
        {
            // Uses the same length rules as Left but takes bytes from the end. With Length 10,
            // Right(-3) returns the last 7 bytes, starting at index 3.
            if (len < 0) len = Length + len;
            if (len > Length || len < 0) return null;
            byte[] res = new byte[len];
            int deb = Length - len;
            for (int i = 0; i < len; i++)
            {
                res[i] = Data[deb + i];
            }
            return res;

        }

        /*****************************************************************/
        /*                         Add                                   */
        /*****************************************************************/
        public void ToAdd(DataString adddata)
        {
            Data = Add(adddata);
        }
        public byte[] Add(DataString adddata)
        {
            // With nothing to append, the held array itself is returned, so ToAdd keeps the same
            // buffer. Otherwise a new array is built with room for both lengths.
            if (adddata.Length == 0) return Data;
            byte[] res = new byte[Length + adddata.Length];
            for (int i = 0; i < Length; i++)
            {
                res[i] = Data[i];
            }
            int deb = Length;
            for (int i = 0; i < adddata.Length; i++)
            {
                res[deb + i] = adddata[i];
            }
            return res;

        }

        /*****************************************************************/
        /*                         AddIn                                 */
        /*****************************************************************/
        public void ToWrite(DataString data, int index, int len)
        {
            // Overwrites bytes in place and never grows the buffer. If the range would pass the
            // end, nothing is written at all.
            if (len + index > Length) return;
            for (int i = 0; i < len; i++)
            {
                Data[index + i] = data[i];
            }
        }
        public void ToWrite(DataString data, int index)
        {
            ToWrite(data, index, data.Length);
        }

        /*****************************************************************/
        /*                         Recherche                             */
        /*****************************************************************/
        public int Pos(DataString search, int start, int maxlen)
        {
            // Only the maxlen bytes from start are searched: a match must end within them. An
            // empty pattern never matches.
            int fin = (maxlen < Length - start) ? start + maxlen : Length;
            // For example, with Data "abcab", search "ab" and start 1, fin is 5 and maxi is 4, so
            // i runs from 1 to 3 and the method returns 3.
            if ((fin - start < search.Length) || (search.Length == 0)) return -1;
            for (int i = start, maxi = (fin - search.Length) + 1; i < maxi; i++)
            {
                // When j reaches search.Length, every byte has matched; a mismatch breaks out to
                // try the next i.
                for (int j = 0; j <= search.Length; j++)
                {
                    if (j == search.Length) return i;
                    if (Data[i + j] != search[j])
                        break;
                }
            }
            return -1;
        }
        public int Pos(DataString search, int start)
        {
            // With start inside the buffer, a maxlen of Length always covers the rest, so fin
            // becomes Length.
            return Pos(search, start, Length);
        }

        public int Pos(DataString search)
        {
            return Pos(search, 0, Length);
        }

        /*****************************************************************/
        /*                       La Fonction StrConvert                  */
        /*****************************************************************/

        public static string StrConvert(byte[] Str)
        {
            // Encoding.ASCII turns bytes above 0x7F into '?'.
            return new string(Encoding.ASCII.GetChars(Str));
        }


        public override string ToString()
        {
            return StringASCIIBin;
        }


        /// <summary>
        /// First records the start of each match, scanning left to right and resuming after the end
        /// of the previous match, so matches never overlap. It then sizes the output once and
        /// copies gaps and replacements in order. For example, "aXbXc" with X replaced by YY finds
        /// 1 and 3, allocates 5 + 2*2 - 2*1 = 7 bytes and yields "aYYbYYc". With no match, or an
        /// empty ReplaceFrom, Datas' own array is returned.
        /// </summary>
        public static byte[] Replace(DataString Datas, DataString ReplaceFrom, DataString ReplaceTo)
        {
            Queue res;
            int pos = 0;
            res = new Queue();
            pos = Datas.Pos(ReplaceFrom);
            while (pos >= 0)
            {
                res.Enqueue(pos);
                pos += ReplaceFrom.Length;
                pos = Datas.Pos(ReplaceFrom, pos);
            }
            pos = res.Count;
            if (pos == 0) return Datas.Data;
            byte[] outp = new byte[Datas.Length + (pos * ReplaceTo.Length) - (pos * ReplaceFrom.Length)];
            int poso = 0;
            int posi = 0;
            while (res.Count > 0)
            {
                int newpos = (int)res.Dequeue();
                for (pos = poso; pos < newpos; pos++)
                {
                    outp[posi++] = Datas[pos];
                }
                for (pos = 0; pos < ReplaceTo.Length; pos++)
                {
                    outp[posi++] = ReplaceTo[pos];
                }
                // Moves past the replaced bytes in the source; the loop below copies the tail
                // after the last match.
                poso = newpos + ReplaceFrom.Length;
            }
            for (pos = poso; pos < Datas.Length; pos++)
            {
                outp[posi++] = Datas[pos];
            }

            return outp;
        }

        public override bool Equals(object o)
        {
            // A null or non-DataString argument becomes null through as, which == treats as
            // unequal to this instance.
            return this == (o as DataString);
        }
        public override int GetHashCode()
        {
            // Follows the bytes, so two buffers that compare equal through == get the same code.
            int hash = 17;
            for (int i = 0; i < Length; i++)
                hash = hash * 31 + Data[i];
            return hash;
        }
    }
}
