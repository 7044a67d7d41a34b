// Stand-in for the Windows Installer automation object (COM ProgID "WindowsInstaller.Installer"), which Linux lacks.
// Found by Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer") through its [ProgId] when this
// assembly lies beside the program. Debian's libmsi (LibMsi.cs) does the work: it opens real .msi/.msp files in the
// modes the callers pass (read-only, transact, direct, create) and runs Windows Installer SQL itself (joins, `?`
// parameters, streams, commit). libmsi has no modify call, so View.Modify runs INSERT/UPDATE/DELETE statements keyed
// by the table's primary keys. View.GetError and Record.FormatText, which the project never calls, throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using static WindowsInstaller.StandIn.LibMsi;

namespace WindowsInstaller.StandIn
{
    [ComVisible(true), ProgId("WindowsInstaller.Installer")]
    public class InstallerStandIn : Installer
    {
        public MsiUILevel UILevel { get; set; } = MsiUILevel.msiUILevelDefault;

        public Record CreateRecord(int Count) => new RecordStandIn(libmsi_record_new((uint)Count));

        public Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            // Windows Installer also takes a text OpenMode as the path of an output database; here
            // Convert.ToInt32 throws on any text that is not a number.
            int mode = Convert.ToInt32(OpenMode);
            uint[] flags = { DbReadOnly, DbTransact, 0, DbCreate | DbTransact, DbCreate };
            if ((mode & ~(int)MsiOpenDatabaseMode.msiOpenDatabaseModePatchFile) >= flags.Length)
            {
                throw new NotSupportedException("OpenDatabase: open mode " + mode);
            }
            uint patch = (mode & (int)MsiOpenDatabaseMode.msiOpenDatabaseModePatchFile) != 0 ? DbPatch : 0;
            IntPtr database = libmsi_database_new(Utf8(DatabasePath.Replace('\\', '/')), flags[mode & ~(int)MsiOpenDatabaseMode.msiOpenDatabaseModePatchFile] | patch, IntPtr.Zero, out IntPtr error);
            Check(database != IntPtr.Zero, error, "OpenDatabase,DatabasePath,OpenMode: " + DatabasePath);
            return new DatabaseStandIn(database);
        }
    }

    public class DatabaseStandIn : Database
    {
        internal readonly IntPtr Handle;

        internal DatabaseStandIn(IntPtr handle)
        {
            Handle = handle;
        }

        ~DatabaseStandIn() => g_object_unref(Handle);

        public View OpenView(string Sql)
        {
            IntPtr query = libmsi_query_new(Handle, Utf8(Sql), out IntPtr error);
            Check(query != IntPtr.Zero, error, "OpenView,Sql: " + Sql);
            return new ViewStandIn(this, query, Sql);
        }

        public void Commit() => Check(libmsi_database_commit(Handle, out IntPtr error), error, "Commit");

        /// <summary>Runs one statement with the record's fields bound to its `?` markers.</summary>
        internal void Run(string sql, RecordStandIn parameters)
        {
            var view = (ViewStandIn)OpenView(sql);
            view.Execute(parameters);
            view.Close();
        }
    }

    public class ViewStandIn : View
    {
        private readonly DatabaseStandIn database;
        private readonly IntPtr handle;
        private readonly string sql;
        // Rows read ahead of an update or delete through Modify, which moves libmsi's cursor.
        private readonly Queue<Record> ahead = new Queue<Record>();

        internal ViewStandIn(DatabaseStandIn database, IntPtr handle, string sql)
        {
            this.database = database;
            this.handle = handle;
            this.sql = sql;
        }

        ~ViewStandIn() => g_object_unref(handle);

        public void Execute(Record Params = null)
        {
            ahead.Clear();
            Check(libmsi_query_execute(handle, (Params as RecordStandIn)?.Handle ?? IntPtr.Zero, out IntPtr error), error, "Execute,Params: " + sql);
            GC.KeepAlive(Params);
        }

        public Record Fetch()
        {
            if (ahead.Count > 0)
            {
                return ahead.Dequeue();
            }
            IntPtr record = libmsi_query_fetch(handle, out IntPtr error);
            Check(true, error, "Fetch: " + sql);
            return record == IntPtr.Zero ? null : new RecordStandIn(record);
        }

        /// <summary>
        /// Insert (and InsertTemporary), Update and Delete of a record of this view, as SQL statements on the view's
        /// table (the first after FROM) keyed by its primary keys.
        /// </summary>
        public void Modify(MsiViewModify Mode, Record Record)
        {
            var record = (RecordStandIn)Record;
            string table = Regex.Match(sql, @"\bFROM\s+`?(\w+)`?", RegexOptions.IgnoreCase).Groups[1].Value;
            string[] names = Fields(this[MsiColumnInfo.msiColumnInfoNames]), types = Fields(this[MsiColumnInfo.msiColumnInfoTypes]);
            IntPtr keyRecord = libmsi_database_get_primary_keys(database.Handle, Utf8(table), out IntPtr error);
            Check(keyRecord != IntPtr.Zero, error, "Modify: primary keys of " + table);
            string[] keys = Fields(new RecordStandIn(keyRecord));
            int[] keyColumns = keys.Select(k => Array.IndexOf(names, k)).ToArray();
            int[] otherColumns = Enumerable.Range(0, names.Length).Except(keyColumns).ToArray();
            string where = " WHERE " + string.Join(" AND ", keys.Select(k => "`" + k + "` = ?"));
            if (Mode == MsiViewModify.msiViewModifyInsert || Mode == MsiViewModify.msiViewModifyInsertTemporary)
            {
                database.Run("INSERT INTO `" + table + "` (" + string.Join(", ", names.Select(n => "`" + n + "`")) + ") VALUES ("
                    + string.Join(", ", names.Select(n => "?")) + ")" + (Mode == MsiViewModify.msiViewModifyInsertTemporary ? " TEMPORARY" : ""), record);
                return;
            }
            if (keyColumns.Contains(-1))
            {
                throw new COMException("Modify,Mode,Record: the view lacks a primary key of " + table, unchecked((int)0x80004005));
            }
            var rest = new List<Record>();
            for (Record next; (next = Fetch()) != null;)
            {
                rest.Add(next);
            }
            rest.ForEach(ahead.Enqueue);
            switch (Mode)
            {
                case MsiViewModify.msiViewModifyUpdate:
                    database.Run("UPDATE `" + table + "` SET " + string.Join(", ", otherColumns.Select(c => "`" + names[c] + "` = ?")) + where,
                        record.Copy(otherColumns.Concat(keyColumns).ToArray(), types));
                    break;
                case MsiViewModify.msiViewModifyDelete:
                    database.Run("DELETE FROM `" + table + "`" + where, record.Copy(keyColumns, types));
                    break;
                // Seek, Refresh, Assign, Replace, Merge and the Validate modes all end here, while
                // Windows Installer carries them out.
                default:
                    throw new NotSupportedException("Modify: mode " + Mode);
            }
        }

        public void Close()
        {
            ahead.Clear();
            Check(libmsi_query_close(handle, out IntPtr error), error, "Close");
        }

        public Record this[MsiColumnInfo Info]
        {
            get
            {
                IntPtr record = libmsi_query_get_column_info(handle, Info == MsiColumnInfo.msiColumnInfoTypes ? 1 : 0, out IntPtr error);
                Check(record != IntPtr.Zero, error, "ColumnInfo: " + sql);
                return new RecordStandIn(record);
            }
        }

        public string GetError() => throw new NotSupportedException("View.GetError");

        private static string[] Fields(Record record) => Enumerable.Range(1, record.FieldCount).Select(i => record[i]).ToArray();
    }

    public class RecordStandIn : Record
    {
        internal readonly IntPtr Handle;

        internal RecordStandIn(IntPtr handle)
        {
            Handle = handle;
        }

        ~RecordStandIn() => g_object_unref(Handle);

        public string this[int Field]
        {
            get => Text(libmsi_record_get_string(Handle, (uint)Field), true) ?? "";
            set => libmsi_record_set_string(Handle, (uint)Field, Utf8(value));
        }

        public int get_IntegerData(int Field) => libmsi_record_get_int(Handle, (uint)Field);

        public void set_IntegerData(int Field, int p1) => libmsi_record_set_int(Handle, (uint)Field, p1);

        public void SetStream(int Field, string FilePath)
        {
            if (!libmsi_record_load_stream(Handle, (uint)Field, Utf8(FilePath.Replace('\\', '/'))))
            {
                throw new COMException("SetStream,Field,FilePath: " + FilePath, unchecked((int)0x80004005));
            }
        }

        /// <summary>The stream's bytes, or null when the field holds no stream.</summary>
        private byte[] StreamBytes(int field)
        {
            IntPtr stream = libmsi_record_get_stream(Handle, (uint)field);
            // The whole stream is read on each call, so ReadStream ignores its Format and starts
            // every call at the stream's first byte, while Windows Installer continues each read
            // where the previous one stopped.
            return stream == IntPtr.Zero ? null : ReadAll(stream);
        }

        // msiReadStreamBytes: one character per byte
        public string ReadStream(int Field, int Length, MsiReadStream Format) => new string((StreamBytes(Field) ?? new byte[0]).Take(Length).Select(b => (char)b).ToArray());

        public int FieldCount => (int)libmsi_record_get_field_count(Handle);

        public bool get_IsNull(int Field) => libmsi_record_is_null(Handle, (uint)Field);

        /// <summary>
        /// A field that holds no stream gives the length of its text whatever its type, while
        /// Windows Installer gives the size of an integer for an integer field.
        /// </summary>
        public int get_DataSize(int Field) => StreamBytes(Field)?.Length ?? this[Field].Length;

        public void ClearData() => libmsi_record_clear(Handle);

        /// <summary>
        /// Windows Installer fills the template held in field 0 with the record's other fields.
        /// </summary>
        public string FormatText() => throw new NotSupportedException("Record.FormatText");

        /// <summary>A new record of the given fields (0-based columns) in that order; types are the view's column types.</summary>
        internal RecordStandIn Copy(int[] columns, string[] types)
        {
            var copy = new RecordStandIn(libmsi_record_new((uint)columns.Length));
            for (int i = 0; i < columns.Length; i++)
            {
                uint from = (uint)columns[i] + 1, to = (uint)i + 1;
                char type = char.ToLowerInvariant(types[columns[i]][0]);
                if (type == 'v')
                {
                    byte[] bytes = StreamBytes((int)from);
                    if (bytes != null)
                    {
                        LibMsi.SetStream(copy.Handle, to, bytes);
                    }
                }
                else if (!libmsi_record_is_null(Handle, from))
                {
                    if (type == 'i' || type == 'j')
                    {
                        libmsi_record_set_int(copy.Handle, to, libmsi_record_get_int(Handle, from));
                    }
                    else
                    {
                        copy[i + 1] = this[(int)from];
                    }
                }
            }
            return copy;
        }
    }
}
