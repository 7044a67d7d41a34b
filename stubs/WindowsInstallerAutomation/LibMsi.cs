// The part of Debian's libmsi (libmsi0, from msitools; a GObject library, UTF-8 strings, errors as GError**) and of
// GLib/GIO that the Windows Installer automation stand-in (Installer.cs) calls. Declared by hand against the soname,
// so no .config mapping and no headers are needed.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsInstaller.StandIn
{
    internal static class LibMsi
    {
        private const string Msi = "libmsi.so.0", GLib = "libglib-2.0.so.0", GObject = "libgobject-2.0.so.0", Gio = "libgio-2.0.so.0";

        // LibmsiDbFlags
        internal const uint DbReadOnly = 1, DbCreate = 2, DbTransact = 4, DbPatch = 8;

        [DllImport(Msi)] internal static extern IntPtr libmsi_database_new(byte[] path, uint flags, IntPtr persist, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_database_commit(IntPtr database, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_database_get_primary_keys(IntPtr database, byte[] table, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_new(IntPtr database, byte[] query, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_query_close(IntPtr query, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_get_column_info(IntPtr query, int info, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_record_new(uint count);
        [DllImport(Msi)] internal static extern bool libmsi_record_clear(IntPtr record);
        [DllImport(Msi)] internal static extern uint libmsi_record_get_field_count(IntPtr record);
        [DllImport(Msi)] internal static extern bool libmsi_record_is_null(IntPtr record, uint field);
        [DllImport(Msi)] internal static extern bool libmsi_record_set_int(IntPtr record, uint field, int value);
        [DllImport(Msi)] internal static extern int libmsi_record_get_int(IntPtr record, uint field);
        [DllImport(Msi)] internal static extern bool libmsi_record_set_string(IntPtr record, uint field, byte[] value);
        [DllImport(Msi)] internal static extern IntPtr libmsi_record_get_string(IntPtr record, uint field);
        [DllImport(Msi)] internal static extern bool libmsi_record_load_stream(IntPtr record, uint field, byte[] filename);
        [DllImport(Msi)] internal static extern bool libmsi_record_set_stream(IntPtr record, uint field, IntPtr input, UIntPtr count, IntPtr cancellable, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_record_get_stream(IntPtr record, uint field);
        [DllImport(GObject)] internal static extern void g_object_unref(IntPtr gobject);
        [DllImport(GLib)] internal static extern void g_free(IntPtr memory);
        [DllImport(GLib)] private static extern void g_error_free(IntPtr error);
        [DllImport(GLib)] private static extern IntPtr g_bytes_new(byte[] data, UIntPtr size);
        [DllImport(GLib)] private static extern void g_bytes_unref(IntPtr bytes);
        [DllImport(Gio)] private static extern IntPtr g_memory_input_stream_new_from_bytes(IntPtr bytes);
        [DllImport(Gio)] private static extern IntPtr g_input_stream_read(IntPtr stream, byte[] buffer, UIntPtr count, IntPtr cancellable, out IntPtr error);

        [StructLayout(LayoutKind.Sequential)]
        private struct GError
        {
            public uint Domain;
            public int Code;
            public IntPtr Message;
        }

        // LibmsiResultError, by code
        private static readonly string[] Results = { "SUCCESS", "ACCESS_DENIED", "INVALID_HANDLE", "NOT_ENOUGH_MEMORY",
            "INVALID_DATA", "OUTOFMEMORY", "INVALID_PARAMETER", "OPEN_FAILED", "CALL_NOT_IMPLEMENTED", "MORE_DATA", "NOT_FOUND",
            "CONTINUE", "UNKNOWN_PROPERTY", "BAD_QUERY_SYNTAX", "INVALID_FIELD", "FUNCTION_FAILED", "INVALID_TABLE",
            "DATATYPE_MISMATCH", "INVALID_DATATYPE" };

        /// <summary>A NUL-terminated UTF-8 copy of the text; null stays null.</summary>
        internal static byte[] Utf8(string text) => text == null ? null : Encoding.UTF8.GetBytes(text + "\0");

        /// <summary>The UTF-8 text at the pointer; frees it with g_free when asked.</summary>
        internal static string Text(IntPtr text, bool free)
        {
            if (text == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0)
            {
                length++;
            }
            var bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            if (free)
            {
                g_free(text);
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Throws the automation interface's COMException (E_FAIL) when a call failed; frees the GError.</summary>
        internal static void Check(bool ok, IntPtr error, string call)
        {
            if (ok && error == IntPtr.Zero)
            {
                return;
            }
            string reason = "failed";
            if (error != IntPtr.Zero)
            {
                var e = (GError)Marshal.PtrToStructure(error, typeof(GError));
                reason = "libmsi error " + (e.Code >= 0 && e.Code < Results.Length ? Results[e.Code] : e.Code.ToString()) + " (" + Text(e.Message, false) + ")";
                g_error_free(error);
            }
            throw new COMException(call + ": " + reason, unchecked((int)0x80004005));
        }

        /// <summary>All bytes of a GInputStream (a record's stream field); unrefs the stream.</summary>
        internal static byte[] ReadAll(IntPtr stream)
        {
            using (var bytes = new System.IO.MemoryStream())
            {
                var buffer = new byte[65536];
                try
                {
                    while (true)
                    {
                        long read = (long)g_input_stream_read(stream, buffer, (UIntPtr)buffer.Length, IntPtr.Zero, out IntPtr error);
                        Check(read >= 0, error, "ReadStream");
                        if (read == 0)
                        {
                            return bytes.ToArray();
                        }
                        bytes.Write(buffer, 0, (int)read);
                    }
                }
                finally
                {
                    g_object_unref(stream);
                }
            }
        }

        /// <summary>Sets a record's field to a stream holding a copy of the bytes.</summary>
        internal static void SetStream(IntPtr record, uint field, byte[] data)
        {
            IntPtr bytes = g_bytes_new(data, (UIntPtr)data.Length);
            IntPtr stream = g_memory_input_stream_new_from_bytes(bytes);
            g_bytes_unref(bytes);
            try
            {
                Check(libmsi_record_set_stream(record, field, stream, (UIntPtr)data.Length, IntPtr.Zero, out IntPtr error), error, "SetStream");
            }
            finally
            {
                g_object_unref(stream);
            }
        }
    }
}
