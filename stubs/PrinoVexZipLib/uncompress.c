/*
 * Stand-in for PrinoVexZipLib.dll, the maker's native library, of which the reader calls only
 * uncompress(). Archive entries hold raw deflate data (ZIP method 8) followed by whatever bytes
 * lie up to the next header, so this inflates raw deflate through zlib, stops at the end of the
 * stream and sets *destLen to the bytes written. Built as libPrinoVexZipLib.so by the library's
 * build.
 */
#include <string.h>
/* zlib declares an uncompress() of its own; its declaration is renamed away here. */
#define uncompress zlib_uncompress
#include <zlib.h>
#undef uncompress

int uncompress(unsigned char *dest, int *destLen, const unsigned char *source, int sourceLen)
{
    z_stream stream;
    int result;

    memset(&stream, 0, sizeof(stream));
    if (inflateInit2(&stream, -MAX_WBITS) != Z_OK)
        return Z_MEM_ERROR;
    stream.next_in = (Bytef *)source;
    stream.avail_in = (uInt)sourceLen;
    stream.next_out = dest;
    stream.avail_out = (uInt)*destLen;
    result = inflate(&stream, Z_FINISH);
    *destLen = (int)stream.total_out;
    inflateEnd(&stream);
    if (result == Z_STREAM_END)
        return Z_OK;
    return result == Z_OK ? Z_BUF_ERROR : result;
}
