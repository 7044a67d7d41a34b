// Stand-in for the Windows Installer automation object (COM ProgID "WindowsInstaller.Installer"),
// which Linux lacks. Found by Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer")
// through its [ProgId] when this assembly lies beside the program. It opens real .msi/.msp files
// read-only and answers the queries the code makes, "SELECT <columns|*> FROM <table> [WHERE <column>=<'text'|?>]",
// from the table exported by Debian's msitools (`msiinfo export <package> <table>`).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WindowsInstaller.StandIn
{
    [ComVisible(true), ProgId("WindowsInstaller.Installer")]
    public class InstallerStandIn : Installer
    {
        public MsiUILevel UILevel { get; set; } = MsiUILevel.msiUILevelDefault;

        public Record CreateRecord(int Count) => new RecordStandIn(Count);

        public Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            if (Convert.ToInt32(OpenMode) != (int)MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly)
            {
                throw new NotSupportedException("The Windows Installer stand-in opens databases read-only.");
            }
            string path = DatabasePath.Replace('\\', '/');
            if (!File.Exists(path))
            {
                throw new COMException("OpenDatabase,DatabasePath,OpenMode: cannot open " + DatabasePath, unchecked((int)0x80004005));
            }
            return new DatabaseStandIn(path);
        }
    }

    public class DatabaseStandIn : Database
    {
        private readonly string path;

        internal DatabaseStandIn(string path)
        {
            this.path = path;
        }

        public View OpenView(string Sql)
        {
            var m = Regex.Match(Sql.Trim(), @"^SELECT\s+(?<cols>.+?)\s+FROM\s+`?(?<table>\w+)`?(\s+WHERE\s+`?(?<wcol>\w+)`?\s*=\s*(?<wval>\?|'[^']*'))?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new COMException("OpenView,Sql: the stand-in cannot run " + Sql, unchecked((int)0x80004005));
            }
            string[] lines = MsiInfo("export", path, m.Groups["table"].Value).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            string[] names = lines[0].Split('\t');
            var rows = lines.Skip(3).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
            string cols = m.Groups["cols"].Value.Trim();
            int[] selected = cols == "*"
                ? Enumerable.Range(0, names.Length).ToArray()
                : cols.Split(',').Select(c => Column(names, c)).ToArray();
            int where = m.Groups["wcol"].Success ? Column(names, m.Groups["wcol"].Value) : -1;
            string literal = m.Groups["wval"].Success && m.Groups["wval"].Value != "?" ? m.Groups["wval"].Value.Trim('\'') : null;
            string[] types = lines[1].Split('\t');
            return new ViewStandIn(names, selected, rows, where, literal) { Types = types, Path = path };
        }

        public void Commit()
        {
            // read-only: nothing to write
        }

        private static int Column(string[] names, string column)
        {
            int i = Array.IndexOf(names, column.Trim().Trim('`'));
            if (i < 0)
            {
                throw new COMException("OpenView,Sql: unknown column " + column, unchecked((int)0x80004005));
            }
            return i;
        }

        internal static string MsiInfo(params string[] args)
        {
            var psi = new ProcessStartInfo("msiinfo", string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new COMException("msiinfo " + string.Join(" ", args) + ": " + error.Trim(), unchecked((int)0x80004005));
                }
                return output;
            }
        }
    }

    public class ViewStandIn : View
    {
        private readonly string[] names;
        private readonly int[] selected;
        private readonly List<string[]> rows;
        private readonly int whereColumn;
        private readonly string whereLiteral;
        private IEnumerator<string[]> cursor;

        // column types of the export ("s72", "v0" = binary stream) and the package, for streams
        internal string[] Types { get; set; }

        internal string Path { get; set; }

        internal ViewStandIn(string[] names, int[] selected, List<string[]> rows, int whereColumn, string whereLiteral)
        {
            this.names = names;
            this.selected = selected;
            this.rows = rows;
            this.whereColumn = whereColumn;
            this.whereLiteral = whereLiteral;
        }

        public void Execute(Record Params = null)
        {
            string value = whereLiteral ?? (whereColumn >= 0 ? Params?[1] : null);
            cursor = rows.Where(r => whereColumn < 0 || (r.Length > whereColumn && r[whereColumn] == value)).ToList().GetEnumerator();
        }

        public Record Fetch()
        {
            if (cursor == null || !cursor.MoveNext())
            {
                return null;
            }
            var record = new RecordStandIn(selected.Length);
            for (int i = 0; i < selected.Length; i++)
            {
                record[i + 1] = selected[i] < cursor.Current.Length ? cursor.Current[selected[i]] : "";
                if (Types != null && Types[selected[i]].StartsWith("v", StringComparison.OrdinalIgnoreCase) && record[i + 1] != "")
                {
                    // the export names the stream ("Table.Key"); its bytes are read on demand
                    record.Streams[i + 1] = (Path, record[i + 1]);
                }
            }
            return record;
        }

        public void Modify(MsiViewModify Mode, Record Record)
        {
            throw new NotSupportedException("The Windows Installer stand-in opens databases read-only.");
        }

        public void Close()
        {
            cursor = null;
        }

        public Record this[MsiColumnInfo Info]
        {
            get
            {
                var record = new RecordStandIn(selected.Length);
                for (int i = 0; i < selected.Length; i++)
                {
                    record[i + 1] = Info == MsiColumnInfo.msiColumnInfoTypes && Types != null ? Types[selected[i]] : names[selected[i]];
                }
                return record;
            }
        }

        public string GetError() => "";
    }

    public class RecordStandIn : Record
    {
        private readonly string[] fields;

        internal RecordStandIn(int count)
        {
            fields = new string[count + 1];
        }

        public string this[int Field]
        {
            get => fields[Field] ?? "";
            set => fields[Field] = value;
        }

        public int get_IntegerData(int Field) => int.TryParse(fields[Field], out int v) ? v : unchecked((int)0x80000000);

        public void set_IntegerData(int Field, int p1) => fields[Field] = p1.ToString();

        public void SetStream(int Field, string FilePath) => throw new NotSupportedException("Streams are not supported by the Windows Installer stand-in.");

        internal readonly Dictionary<int, (string Package, string Stream)> Streams = new Dictionary<int, (string, string)>();

        private byte[] StreamBytes(int field)
        {
            if (!Streams.TryGetValue(field, out var stream))
            {
                return new byte[0];
            }
            var psi = new ProcessStartInfo("msiinfo", "extract \"" + stream.Package + "\" \"" + stream.Stream + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            using (var bytes = new MemoryStream())
            {
                p.StandardOutput.BaseStream.CopyTo(bytes);
                p.WaitForExit();
                return bytes.ToArray();
            }
        }

        // msiReadStreamBytes: one character per byte
        public string ReadStream(int Field, int Length, MsiReadStream Format) => new string(StreamBytes(Field).Take(Length).Select(b => (char)b).ToArray());

        public int FieldCount => fields.Length - 1;

        public bool get_IsNull(int Field) => string.IsNullOrEmpty(fields[Field]);

        public int get_DataSize(int Field) => Streams.ContainsKey(Field) ? StreamBytes(Field).Length : (fields[Field] ?? "").Length;

        public void ClearData() => Array.Clear(fields, 0, fields.Length);

        public string FormatText() => string.Join(" ", Enumerable.Range(1, FieldCount).Select(i => i + ": " + this[i]));
    }
}
