using System.Text;

namespace Moonlit.Utility
{
    public static class ByteArrayHelper
    {
        /// <summary>
        /// Decodes the whole byte array as text in the given encoding.
        /// </summary>
        public static string ToString(byte[] bytes, Encoding encoding)
        {
            return encoding.GetString(bytes);
        }
    }
}
