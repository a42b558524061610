/*
 * Stand-in for Windows' Crypt32.dll, which exists only on Windows: the two data protection calls
 * that ClsCrypt declares, CryptProtectData and CryptUnprotectData, built into libCrypt32.so by
 * the library's build off Windows. The cipher is OpenSSL's AES-256-GCM (libcrypto). The key is
 * the SHA-256 of a random per-user secret (kept in $HOME/.crypt32-stub-key, made on first use)
 * followed by the optional entropy, so a blob opens only for the same user and the same entropy.
 * Blob: "C32S", 12-byte IV, 16-byte tag, cipher text. The output is allocated with malloc, as
 * Marshal.FreeHGlobal frees it under Mono. The description and prompt are ignored.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

typedef struct
{
    int cbData;
    unsigned char *pbData;
} DATA_BLOB;

#define MAGIC "C32S"
#define IV_LEN 12
#define TAG_LEN 16
#define HEAD_LEN (4 + IV_LEN + TAG_LEN)

static int read_secret(const char *path, unsigned char secret[32])
{
    int fd = open(path, O_RDONLY);
    if (fd < 0)
        return 0;
    int n = (int)read(fd, secret, 32);
    close(fd);
    return n == 32;
}

/* Reads the user's secret, or makes it: written to a private file of its own (mkstemp, so two
   threads of one process don't share it), then linked into place so that two first calls at once
   agree on one secret. */
static int user_secret(unsigned char secret[32])
{
    const char *home = getenv("HOME");
    char path[4096], tmp[4200];
    if (home == NULL)
        return 0;
    snprintf(path, sizeof path, "%s/.crypt32-stub-key", home);
    if (read_secret(path, secret))
        return 1;
    snprintf(tmp, sizeof tmp, "%s.XXXXXX", path);
    int fd = mkstemp(tmp);
    if (fd < 0)
        return 0;
    int ok = RAND_bytes(secret, 32) == 1 && write(fd, secret, 32) == 32;
    close(fd);
    if (ok)
        link(tmp, path);
    unlink(tmp);
    return read_secret(path, secret);
}

static int derive_key(const DATA_BLOB *entropy, unsigned char key[32])
{
    unsigned char secret[32];
    unsigned int len = 0;
    EVP_MD_CTX *md = EVP_MD_CTX_new();
    int ok = md != NULL && user_secret(secret)
        && EVP_DigestInit_ex(md, EVP_sha256(), NULL)
        && EVP_DigestUpdate(md, secret, sizeof secret)
        && (entropy == NULL || entropy->cbData <= 0
            || EVP_DigestUpdate(md, entropy->pbData, (size_t)entropy->cbData))
        && EVP_DigestFinal_ex(md, key, &len);
    EVP_MD_CTX_free(md);
    return ok;
}

/* Encrypts (enc = 1) or decrypts (enc = 0) len bytes with AES-256-GCM; on decryption the tag is
   checked, so a wrong key or a changed blob fails. */
static int aes_gcm(int enc, const unsigned char *key, const unsigned char *iv, unsigned char *tag,
                   const unsigned char *in, int len, unsigned char *out)
{
    int n = 0, ok;
    EVP_CIPHER_CTX *c = EVP_CIPHER_CTX_new();
    ok = c != NULL
        && EVP_CipherInit_ex(c, EVP_aes_256_gcm(), NULL, key, iv, enc)
        && (enc || EVP_CIPHER_CTX_ctrl(c, EVP_CTRL_GCM_SET_TAG, TAG_LEN, tag))
        && EVP_CipherUpdate(c, out, &n, in, len)
        && EVP_CipherFinal_ex(c, out + n, &n)
        && (!enc || EVP_CIPHER_CTX_ctrl(c, EVP_CTRL_GCM_GET_TAG, TAG_LEN, tag));
    EVP_CIPHER_CTX_free(c);
    return ok;
}

static int fail(DATA_BLOB *out, unsigned char *buf)
{
    free(buf);
    out->cbData = 0;
    out->pbData = NULL;
    errno = EINVAL;
    return 0;
}

int CryptProtectData(DATA_BLOB *pDataIn, const void *szDescription, DATA_BLOB *pOptionalEntropy,
                     void *pReserved, void *pPrompt, int dwFlags, DATA_BLOB *pDataOut)
{
    unsigned char key[32];
    int len = pDataIn->cbData;
    unsigned char *buf = malloc((size_t)len + HEAD_LEN);
    if (buf == NULL || !derive_key(pOptionalEntropy, key) || RAND_bytes(buf + 4, IV_LEN) != 1)
        return fail(pDataOut, buf);
    memcpy(buf, MAGIC, 4);
    if (!aes_gcm(1, key, buf + 4, buf + 4 + IV_LEN, pDataIn->pbData, len, buf + HEAD_LEN))
        return fail(pDataOut, buf);
    pDataOut->cbData = len + HEAD_LEN;
    pDataOut->pbData = buf;
    return 1;
}

int CryptUnprotectData(DATA_BLOB *pDataIn, void **ppszDescription, DATA_BLOB *pOptionalEntropy,
                       void *pReserved, void *pPrompt, int dwFlags, DATA_BLOB *pDataOut)
{
    unsigned char key[32];
    unsigned char *in = pDataIn->pbData;
    int len = pDataIn->cbData - HEAD_LEN;
    if (len < 0 || memcmp(in, MAGIC, 4) != 0)
        return fail(pDataOut, NULL);
    unsigned char *buf = malloc((size_t)len + 1);
    if (buf == NULL || !derive_key(pOptionalEntropy, key)
        || !aes_gcm(0, key, in + 4, in + 4 + IV_LEN, in + HEAD_LEN, len, buf))
        return fail(pDataOut, buf);
    pDataOut->cbData = len;
    pDataOut->pbData = buf;
    return 1;
}
