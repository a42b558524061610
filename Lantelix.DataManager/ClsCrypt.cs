/*
 * Encrypts or decrypts a byte array through the Windows Data Protection API in Crypt32.dll.
 * Crypt32 copies the input and the password bytes into unmanaged buffers with InitBLOB and fills a
 * prompt structure with InitPrompt. It then calls CryptProtectData or CryptUnprotectData with the
 * password as optional entropy, so the same password must be given again to unprotect. The result
 * is copied back into a managed array, and the three buffers are released in a finally block once
 * the call has been made.
 */
using System;
using System.Runtime.InteropServices;

namespace Lantelix.DataManager
{

    public class ClsCrypt
    {
        public enum KeyType : int
        {
            UserKey = 1,
            MachineKey = 2
        }

        private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;
        private const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPTPROTECT_PROMPTSTRUCT
        {
            public int cbSize;
            public int dwPromptFlags;
            public IntPtr hwndApp;
            public String szPrompt;
        }

        /// <summary>
        /// Native byte-buffer descriptor: cbData holds the byte count and pbData the unmanaged
        /// address. Both API calls take their input, entropy and output in this form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        private static IntPtr NullPtr = IntPtr.Zero;

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error in Crypt32 read the error code that
        /// the native call left.
        /// </summary>
        [DllImport("Crypt32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool CryptProtectData(ref DATA_BLOB pDataIn, String szDescription, ref DATA_BLOB pOptionalEntropy, IntPtr pReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, int dwFlags, ref DATA_BLOB pDataOut);

        [DllImport("Crypt32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool CryptUnprotectData(ref DATA_BLOB pDataIn, ref String pszDescription, ref DATA_BLOB pOptionalEntropy, IntPtr pReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, int dwFlags, ref DATA_BLOB pDataOut);

        /// <summary>
        /// Allocates unmanaged memory of the array's length and copies the bytes into it. The
        /// caller owns the pointer and must free it with Marshal.FreeHGlobal, as Crypt32 does in
        /// its finally block.
        /// </summary>
        private static void InitBLOB(byte[] data, ref DATA_BLOB blob)
        {
            blob.pbData = Marshal.AllocHGlobal(data.Length);
            if (blob.pbData == IntPtr.Zero)
            {
                throw new System.Exception("Unable to allocate data buffer for BLOB structure.");
            }
            blob.cbData = data.Length;
            Marshal.Copy(data, 0, blob.pbData, data.Length);
        }

        /// <summary>
        /// cbSize must carry the structure's marshalled size. No prompt flags, window or text are
        /// set.
        /// </summary>
        private static void InitPrompt(ref CRYPTPROTECT_PROMPTSTRUCT ps)
        {
            ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
            ps.dwPromptFlags = 0;
            ps.hwndApp = NullPtr;
            ps.szPrompt = null;
        }

        /// <summary>
        /// Returns the protected bytes when decrypt is false and the recovered plain bytes when it
        /// is true. A null input or password is treated as an empty array. With flags 0 the API's
        /// default applies, which ties the data to the current Windows user. A failure inside the
        /// try block, including an error reported by the API, ends in the catch block and yields an
        /// empty array instead of an exception.
        /// </summary>
        public static byte[] Crypt32(byte[] Input, byte[] password, bool decrypt)
        {
            String xDesc = "";

            if (Input == null)
                Input = new byte[0];
            if (password == null)
                password = new byte[0];

            DATA_BLOB blobIn = new DATA_BLOB();
            DATA_BLOB blobOut = new DATA_BLOB();
            DATA_BLOB blobEntropy = new DATA_BLOB();

            InitBLOB(Input, ref blobIn);
            InitBLOB(password, ref blobEntropy);

            CRYPTPROTECT_PROMPTSTRUCT ps = new CRYPTPROTECT_PROMPTSTRUCT();
            InitPrompt(ref ps);

            bool success;

            try
            {
                if (decrypt)
                    success = CryptUnprotectData(ref blobIn, ref xDesc, ref blobEntropy, IntPtr.Zero, ref ps, 0, ref blobOut);
                else
                    success = CryptProtectData(ref blobIn, xDesc, ref blobEntropy, IntPtr.Zero, ref ps, 0, ref blobOut);

                if (!success)
                {
                    int errCode = Marshal.GetLastWin32Error();
                    throw new System.Exception("CryptProtectData failed [" + errCode + "]",
                                               new System.ComponentModel.Win32Exception(errCode));
                }

                // blobOut was filled by the API, so its bytes are copied out before the finally
                // block frees its buffer.
                byte[] result = new byte[blobOut.cbData];
                Marshal.Copy(blobOut.pbData, result, 0, blobOut.cbData);
                return result;
            }
            catch (Exception)
            {
                return new byte[0];
            }
            finally
            {
                if (blobIn.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(blobIn.pbData);
                if (blobOut.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(blobOut.pbData);
                if (blobEntropy.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(blobEntropy.pbData);
            }

        }


    }

}
