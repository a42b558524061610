/*
 * Checks DataString byte by byte: text encodings, hex, Base64, SHA-1, file writes, editing and
 * search, and password encryption. Each test holds one DataString and chains operations on it,
 * because most To/From methods replace its bytes in place.
 */
using System;
using System.IO;
using Lantelix.DataManager;
using Xunit;

namespace Tests
{
    public class DataStringTests
    {
        [Fact]
        public void L1_TextEncodings()
        {
            DataString d = new DataString();
            // One byte per character: é becomes 0xE9. ToUnicodeBin then widens each byte to two,
            // low byte first: 61 00 E9 00.
            d.StringASCIIBin = "a\u00e9";
            Assert.Equal(new byte[] { 0x61, 0xE9 }, d.ByteArray);
            d.ToUnicodeBin();
            Assert.Equal(new byte[] { 0x61, 0, 0xE9, 0 }, d.ByteArray);
            Assert.Equal("a\u00e9", d.StringUnicode);
            d.ToUTF8();
            Assert.Equal("a\u00e9", d.StringUTF8);
            d.StringUnicode = "hi";
            // "hi" is 68 00 69 00 as UTF-16. ToASCIIBin narrows it to 68 69, and ToUnicode widens
            // it back.
            d.ToASCIIBin();
            Assert.Equal("hi", d.ToString());
            d.ToUnicode();
            Assert.Equal(new byte[] { 0x68, 0, 0x69, 0 }, d.ByteArray);
            d.ToASCII();
            Assert.Equal("hi", d.ToString());
        }

        [Fact]
        public void L2_Base64HexaSHA1()
        {
            DataString d = new DataString("abc");
            // Hexa writes each byte as two uppercase hex digits: a, b, c are 61, 62, 63.
            Assert.Equal("616263", d.Hexa);
            d.ToBase64();
            Assert.Equal("YWJj", d.ToString());
            d.FromBase64();
            Assert.Equal("abc", d.ToString());
            // ToSHA1 replaces the content with its 20-byte digest. The expected value is the
            // standard SHA-1 of "abc".
            d.ToSHA1();
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", d.Hexa);
        }

        [Fact]
        public void L3_Files_MakeFoldersAndLeaveNoOldTail()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The "sub" folder does not exist; EcrireFichier must create it.
            string file = Path.Combine(dir, "sub", "f.bin");
            new DataString("long content").EcrireFichier(file);
            // The shorter write must truncate the file, or " content" would remain after "short".
            new DataString("short").EcrireFichier(file);
            DataString read = new DataString();
            read.LireFichier(file);
            Assert.Equal("short", read.ToString());
            Directory.Delete(dir, true);

            string nom = Guid.NewGuid() + ".bin";
            // A bare file name with no folder part is written in the current directory.
            new DataString("plain").EcrireFichier(nom);
            Assert.Equal("plain", File.ReadAllText(nom));
            File.Delete(nom);
        }

        [Fact]
        public void L4_EditAndSearch()
        {
            DataString d = new DataString("0123456789");
            Assert.Equal("234", new DataString(d.Cut(2, 3)).ToString());
            // A negative length counts back from the end: 10 bytes minus 3 leaves "0123456".
            Assert.Equal("0123456", new DataString(d.Cut(0, -3)).ToString());
            Assert.Equal("01", new DataString(d.Left(2)).ToString());
            Assert.Equal("89", new DataString(d.Right(2)).ToString());
            // Asking for more bytes than the 10 present gives null.
            Assert.Null(d.Left(11));
            Assert.Equal("0123456789ab", (d + new DataString("ab")).ToString());
            // The + operator builds a new DataString and leaves d unchanged.
            Assert.Equal("0123456789", d.ToString());
            d.ToWrite(new DataString("xy"), 8);
            // "zz" at offset 9 would run one byte past the end, so the whole write is skipped and
            // "xy" stays.
            d.ToWrite(new DataString("zz"), 9);
            Assert.Equal("01234567xy", d.ToString());
            Assert.Equal("-1-2-3", new DataString(new DataString("a1a2a3").Replace(new DataString("a"), new DataString("-"))).ToString());
            // Matches are taken left to right without overlap: in "aaa", "aa" matches once,
            // leaving "-a".
            Assert.Equal("-a", new DataString(new DataString("aaa").Replace(new DataString("aa"), new DataString("-"))).ToString());

            DataString a = new DataString("same");
            DataString b = new DataString("same");
            // Equality and hash codes follow the content, not the reference.
            Assert.True(a == b);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(a != new DataString("other"));
        }

        [Fact]
        public void L4_PosSearchesOnlyWithinMaxlen()
        {
            DataString d = new DataString("ab--------ab");
            Assert.Equal(0, d.Pos(new DataString("ab")));
            Assert.Equal(10, d.Pos(new DataString("ab"), 1));
            // The whole match must lie in the window from start to start+maxlen. "ab" at 10 ends
            // at 12, so it needs 1+11=12; 1+10=11 falls short.
            Assert.Equal(-1, d.Pos(new DataString("ab"), 1, 5));
            Assert.Equal(-1, d.Pos(new DataString("ab"), 1, 10));
            Assert.Equal(10, d.Pos(new DataString("ab"), 1, 11));
            // An empty pattern is never found.
            Assert.Equal(-1, d.Pos(new DataString("")));
        }

        [Fact]
        public void L5_CryptWithPassword()
        {
            DataString d = new DataString("secret data");
            DataString password = new DataString("a@b.c");
            d.ToCrypt(password);
            // The ciphertext is longer than the 11 plain bytes and does not show the plain text.
            Assert.True(d.Length > 11);
            Assert.Equal(-1, d.Pos(new DataString("secret")));

            DataString wrong = new DataString(d);
            wrong.FromCrypt(new DataString("x@y.z"));
            // A wrong password gives an empty result instead of garbled bytes.
            Assert.Equal(0, wrong.Length);

            DataString changed = new DataString(d);
            changed[changed.Length - 1] ^= 1;
            changed.FromCrypt(password);
            // Flipping one bit of the last byte also empties the result, so FromCrypt checks the
            // data as a whole before returning it.
            Assert.Equal(0, changed.Length);

            d.FromCrypt(password);
            Assert.Equal("secret data", d.ToString());
        }
    }
}
