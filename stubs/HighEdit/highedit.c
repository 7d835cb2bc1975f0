/*
 * Stand-in for GalraNo.HighEdit.dll, the maker's native HighEdit library that reads HED documents
 * (a format of its own, not published) and writes them out as RTF. This is a plain stand-in: it
 * does not read HED. It lets GarlaTix run and reports what it did: NgHeConvertHedToRtf writes an
 * RTF file that says which file it was given and how large it was, and logs the call on stderr.
 * Only the calls GarlaTix makes are here. Built by 089_GarlaTix's project with
 * gcc -shared -fPIC into libGalraNoHighEdit.so, mapped by the <dllmap> in GarlaTix.exe.config.
 */
#include <stdio.h>

static int initialized;

/* Starts a session; the index names the session. Returns 1 (TRUE). */
int NgHeInit(int index)
{
    initialized = 1;
    fprintf(stderr, "HighEdit stand-in: NgHeInit(%d)\n", index);
    return 1;
}

/* Writes one character of text into RTF, escaping RTF's own characters and non-ASCII bytes. */
static void rtf_char(FILE *out, unsigned char c)
{
    if (c == '\\' || c == '{' || c == '}')
        fprintf(out, "\\%c", c);
    else if (c < 0x20 || c > 0x7e)
        fprintf(out, "\\'%02x", c);
    else
        fputc(c, out);
}

/*
 * "Converts" src to the RTF file dest: dest says the HED content was not read and names src and
 * its size. Returns 0 (FALSE) before NgHeInit, when src cannot be read or dest cannot be written.
 */
int NgHeConvertHedToRtf(const char *src, const char *dest)
{
    FILE *in, *out;
    long size;
    const char *p;

    if (!initialized || src == NULL || dest == NULL)
        return 0;
    in = fopen(src, "rb");
    if (in == NULL)
        return 0;
    fseek(in, 0, SEEK_END);
    size = ftell(in);
    fclose(in);
    out = fopen(dest, "wb");
    if (out == NULL)
        return 0;
    fprintf(out, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20 ");
    fprintf(out, "HED document ");
    for (p = src; *p; p++)
        rtf_char(out, (unsigned char)*p);
    fprintf(out, " (%ld bytes): the HighEdit stand-in does not read the HED format, so its content is not shown here.\\par\n}\n", size);
    fclose(out);
    fprintf(stderr, "HighEdit stand-in: NgHeConvertHedToRtf(%s, %s): %ld bytes in, report written\n", src, dest, size);
    return 1;
}
