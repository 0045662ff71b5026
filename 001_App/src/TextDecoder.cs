using System;

namespace App
{
    /// <summary>
    /// Stand-in for the program's decoder of its hidden strings. The owner keeps those strings
    /// hidden, so nothing here decodes them: each byte array comes back as upper-case hexadecimal,
    /// two digits a byte. The same bytes always give the same text, so captions, file names and
    /// tokens that share bytes still match one another.
    /// </summary>
    public static class TextDecoder
    {
        public static string Decode(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }
    }
}
