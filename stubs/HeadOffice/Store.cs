// Stand-in for head office (see Program.cs): its data in SQLite, the exchange packages it builds from
// that data by nlast, the sales it receives, and the checks of terminal and signature.
using System.Data;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Primitives;

namespace HeadOffice;

/// <summary>
/// Keeps head office's data in headoffice.db under the given folder and answers exchange calls from
/// it, with each call opening its own SQLite connection under one lock. Init, Send, Get and Remove
/// first look the terminal up by the DataBase, Branch and ValidCode it sends, and refuse it if no
/// row matches. A request names master tables with the nlast the store holds. Only tables in the
/// fixed master list are packed, as their rows with a greater nlast, either as a zipped poslite.db
/// or as DataSet XML. Init writes the package to a file, and Send queues it for Get and Remove.
/// Uploaded sales rows replace any row with the same id.
/// </summary>
public class BinaryData
{
    public string Id { get; set; }
    public string Mode { get; set; }
    public string DataBase { get; set; }
    public string Branch { get; set; }
    public string BranchID { get; set; }
    public string AllowKey { get; set; }
    public string ValidCode { get; set; }
    public string MAC { get; set; }
    public string Extension { get; set; }
    public string ClientName { get; set; }
    public string From { get; set; }
    public string Version { get; set; }
    public string DataProcess { get; set; }
    public string MessageId { get; set; }
    public int Length { get; set; }
    public byte[] Body { get; set; }
}

public record ServiceResult(string State, string Message, object Data = null);

public class Store(string folder)
{
    static readonly string[] MasterTables = { "tb_pay", "tb_shop", "tb_shopsp", "tb_hy", "tb_advert", "tb_sp_pic" };
    static readonly string[] SalesTables = { "td_ls_sk", "td_ls_1", "td_ls_2" };
    static readonly ServiceResult Refused = new("Error", "终端未注册或已停用");
    readonly object dbLock = new();
    public string Folder { get; } = Directory.CreateDirectory(Path.Combine(folder, "packages")).Parent.FullName;
    string Db => Path.Combine(Folder, "headoffice.db");

    static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
    {
        var command = new SqliteCommand(sql, connection);
        for (int i = 0; i < args.Length; i++)
            command.Parameters.AddWithValue("@p" + i, args[i] switch { null => DBNull.Value, StringValues s => s.ToString(), var v => v });
        return command;
    }

    T Run<T>(string file, Func<SqliteConnection, T> work)
    {
        lock (dbLock)
        {
            using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
            connection.Open();
            return work(connection);
        }
    }

    public int Execute(string sql, params object[] args) => Run(Db, c => Command(c, sql, args).ExecuteNonQuery());
    public long Scalar(string sql, params object[] args) => Run(Db, c => Convert.ToInt64(Command(c, sql, args).ExecuteScalar()));
    public DataTable Query(string sql, params object[] args) => QueryFile(Db, sql, args);

    DataTable QueryFile(string file, string sql, params object[] args) => Run(file, c =>
    {
        var table = new DataTable();
        using var reader = Command(c, sql, args).ExecuteReader();
        table.Load(reader);
        return table;
    });

    public static List<Dictionary<string, object>> Rows(DataTable table) =>
        table.Rows.Cast<DataRow>().Select(r => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c])).ToList();

    // ---- signatures: the parameters sorted by name as name=value&...&key=KEY, MD5 in upper-case hex ----
    public static bool SignOk(IFormCollection form, string key)
    {
        var text = new StringBuilder();
        foreach (var kv in form.Where(kv => kv.Key != "sign").OrderBy(kv => kv.Key, StringComparer.Ordinal))
            text.Append(kv.Key).Append('=').Append(kv.Value.ToString()).Append('&');
        text.Append("key=").Append(key);
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text.ToString()))) == form["sign"].ToString();
    }

    public bool ShopSignOk(IFormCollection form)
    {
        DataTable ticket = Query("select ticket from terminal where id_shop = @p0 and id_masteruser = @p1", form["id_shop"], form["id_masteruser"]);
        return ticket.Rows.Count > 0 && SignOk(form, (string)ticket.Rows[0][0]);
    }

    // ---- data exchange ----
    bool Known(BinaryData data) =>
        Scalar("select count(*) from terminal where id_cyuser = @p0 and id_shop = @p1 and id_lszd = @p2", data.DataBase, data.Branch, data.ValidCode) > 0;

    static bool IsXml(BinaryData data) => string.Equals(data.DataProcess, "xml", StringComparison.OrdinalIgnoreCase);

    /// <summary>The package's files unpacked into a new folder (the SQLite transport sends zips).</summary>
    static string Unzip(byte[] body)
    {
        string dir = Directory.CreateTempSubdirectory("headoffice").FullName;
        using (var zip = new ZipArchive(new MemoryStream(body))) zip.ExtractToDirectory(dir);
        return dir;
    }

    /// <summary>The master tables asked for, each with the nlast the store already has.</summary>
    Dictionary<string, long> Requested(BinaryData data)
    {
        var asked = new Dictionary<string, long>();
        if (IsXml(data))
        {
            foreach (var item in JsonDocument.Parse(data.Body).RootElement.EnumerateArray())
                asked[item.GetProperty("tableName").GetString()] = long.TryParse(item.GetProperty("nlast").GetString(), out long n) ? n : 0;
        }
        else
        {
            string dir = Unzip(data.Body);
            foreach (DataRow row in QueryFile(Path.Combine(dir, "poslite.db"), "select name, val from tablelist").Rows)
                asked[(string)row["name"]] = long.TryParse(Convert.ToString(row["val"]), out long n) ? n : 0;
            Directory.Delete(dir, true);
        }
        return asked.Where(t => MasterTables.Contains(t.Key)).ToDictionary(t => t.Key, t => t.Value);
    }

    /// <summary>A zip holding poslite.db with every asked table's newer rows.</summary>
    byte[] SqlitePackage(Dictionary<string, long> asked)
    {
        string dir = Directory.CreateTempSubdirectory("headoffice").FullName;
        Run(Db, c =>
        {
            Command(c, "attach database @p0 as pkg", new object[] { Path.Combine(dir, "poslite.db") }).ExecuteNonQuery();
            foreach (var (table, nlast) in asked)
                Command(c, $"create table pkg.{table} as select * from main.{table} where nlast > @p0", new object[] { nlast }).ExecuteNonQuery();
            return Command(c, "detach database pkg", Array.Empty<object>()).ExecuteNonQuery();
        });
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true)) archive.CreateEntryFromFile(Path.Combine(dir, "poslite.db"), "poslite.db");
        Directory.Delete(dir, true);
        return zip.ToArray();
    }

    /// <summary>A DataSet (with its schema) of every asked table's newer rows, as XML.</summary>
    string XmlPackage(Dictionary<string, long> asked)
    {
        var set = new DataSet();
        foreach (var (table, nlast) in asked)
        {
            DataTable rows = Query($"select * from {table} where nlast > @p0", nlast);
            rows.TableName = table;
            set.Tables.Add(rows);
        }
        var text = new StringWriter();
        set.WriteXml(text, XmlWriteMode.WriteSchema);
        return text.ToString();
    }

    /// <summary>A zip holding init.xml, the XML package of every asked table.</summary>
    byte[] XmlZip(Dictionary<string, long> asked)
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("init.xml").Open())) writer.Write(XmlPackage(asked));
        return zip.ToArray();
    }

    static byte[] Gzip(string text)
    {
        var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionMode.Compress)) gzip.Write(Encoding.UTF8.GetBytes(text));
        return output.ToArray();
    }

    public ServiceResult Init(BinaryData data, string filesUrl)
    {
        if (!Known(data)) return Refused;
        var asked = Requested(data);
        string name = Guid.NewGuid().ToString("N") + ".zip";
        File.WriteAllBytes(Path.Combine(Folder, "packages", name), IsXml(data) ? XmlZip(asked) : SqlitePackage(asked));
        return new ServiceResult("Done", "", filesUrl + "packages/" + name);
    }

    public ServiceResult Send(BinaryData data)
    {
        if (!Known(data)) return Refused;
        if (string.Equals(data.Mode, "query", StringComparison.OrdinalIgnoreCase))
        {
            var asked = Requested(data);
            if (asked.Sum(t => Scalar($"select count(*) from {t.Key} where nlast > @p0", t.Value)) == 0) return new ServiceResult("Done", "没有新的数据");
            byte[] body = IsXml(data) ? Gzip(XmlPackage(asked)) : SqlitePackage(asked);
            Execute("insert into queue values (@p0, @p1, @p2, @p3)", Guid.NewGuid().ToString("N"), data.ValidCode, IsXml(data) ? "xml" : "sqlite", body);
            return new ServiceResult("Done", "");
        }
        // Mode update: the store's sales, kept by id (a resend overwrites).
        var tables = new List<DataTable>();
        if (IsXml(data))
        {
            var set = new DataSet();
            using (var gzip = new GZipStream(new MemoryStream(data.Body), CompressionMode.Decompress)) set.ReadXml(gzip);
            tables.AddRange(set.Tables.Cast<DataTable>());
        }
        else
        {
            string dir = Unzip(data.Body);
            foreach (string table in SalesTables)
            {
                DataTable rows = QueryFile(Path.Combine(dir, "poslite.db"), "select * from " + table);
                rows.TableName = table;
                tables.Add(rows);
            }
            Directory.Delete(dir, true);
        }
        int count = 0;
        foreach (DataTable table in tables.Where(t => SalesTables.Contains(t.TableName) && t.Columns.Contains("id")))
        {
            string columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "\"" + c.ColumnName.Replace("\"", "") + "\""));
            string values = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal));
            Execute($"create table if not exists {table.TableName} ({columns})");
            foreach (DataRow row in table.Rows)
            {
                Execute($"delete from {table.TableName} where id = @p0", row["id"]);
                count += Execute($"insert into {table.TableName} ({columns}) values ({values})", row.ItemArray);
            }
        }
        return new ServiceResult("Done", count + " rows");
    }

    public BinaryData Get(BinaryData data)
    {
        if (!Known(data)) return null;
        DataTable next = Query("select message_id, body from queue where id_lszd = @p0 and process = @p1 order by rowid limit 1", data.ValidCode, IsXml(data) ? "xml" : "sqlite");
        if (next.Rows.Count == 0) return null;
        var body = (byte[])next.Rows[0]["body"];
        return new BinaryData { Id = "get", Mode = "update", MessageId = (string)next.Rows[0]["message_id"], DataProcess = IsXml(data) ? "xml" : "sqlite", Extension = "zip", Length = body.Length, Body = body };
    }

    public ServiceResult Remove(BinaryData data)
    {
        if (!Known(data)) return Refused;
        return Execute("delete from queue where message_id = @p0 and id_lszd = @p1", data.MessageId, data.ValidCode) > 0
            ? new ServiceResult("Done", "") : new ServiceResult("Error", "数据包不存在");
    }
}
