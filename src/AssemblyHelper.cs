/*
 * Forwards each call to a single framework member: the text-rendering default, AppDomain data
 * lookup, stream writes and MemoryStream copying, with GetString yielding the id as invariant
 * text. Results and exceptions come straight from the framework call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Startup
{
    internal static class AssemblyHelper
    {
        internal static void SetCompatibleTextRendering(bool value, int key1, int key2)
        {
            // WinForms throws InvalidOperationException if this default is set after the
            // application has created its first window.
            Application.SetCompatibleTextRenderingDefault(value);
        }

        /// <summary>
        /// Stands for a hidden-string table that is not part of this source: the id as text.
        /// </summary>
        internal static string GetString(int id, int key)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        internal static object GetData(AppDomain domain, string name, int key1, int key2)
        {
            return domain.GetData(name);
        }

        internal static void Write(Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            stream.Write(buffer, offset, count);
        }

        internal static byte[] ToArray(MemoryStream stream, int key1, int key2)
        {
            return stream.ToArray();
        }
    }
}
