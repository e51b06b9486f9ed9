using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Startup
{
    internal static class AssemblyHelper
    {
        internal static void Ⴍ(bool value, int key1, int key2)
        {
            Application.SetCompatibleTextRenderingDefault(value);
        }

        /// <summary>
        /// Stands for a hidden-string table that is not part of this source: the id as text.
        /// </summary>
        internal static string ႤႷ(int id, int key)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        internal static object ႨႭ(AppDomain domain, string name, int key1, int key2)
        {
            return domain.GetData(name);
        }

        internal static void ႨႥ(Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            stream.Write(buffer, offset, count);
        }

        internal static byte[] ႨႤ(MemoryStream stream, int key1, int key2)
        {
            return stream.ToArray();
        }
    }
}
