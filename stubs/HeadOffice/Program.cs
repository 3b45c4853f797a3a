// Stand-in for head office's servers, which this machine lacks. One web app on 127.0.0.1 serves:
// - the data-exchange server (ts_parm_terrace ediserviceadress): SOAP MQDataService.asmx (Init, Get, Send,
//   Remove) and the Web API api/mqs/init, send, get, remove, with the packages it builds from its own data;
// - the business service (appserviceadress): SystemService/GetUnReadNotifyCountNew, LsService/QueryLsddCountNew,
//   LsService/QueryLsddList, LsService/ChangeLsddStateOperat;
// - the member service (memberserviceadress): WXMemberCard/SendTpMsg;
// - files/: the packages and the pictures that tb_advert and tb_sp_pic point at (blank placeholders).
// Its data lives in a SQLite file (--data folder, headoffice.db), loaded from seed.sql at start.
// Start: dotnet run --project stubs/HeadOffice -- --urls http://127.0.0.1:18080 --data run
using System.Data;
using System.Xml.Linq;
using HeadOffice;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var store = new Store(Path.GetFullPath(app.Configuration["data"] ?? "."));
store.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));
XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", tempuri = "http://tempuri.org/";

string FilesUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/files/";

// ---- data-exchange server, SOAP ----
app.MapPost("/MQDataService.asmx", async (HttpRequest request) =>
{
    XElement call = (await XDocument.LoadAsync(request.Body, LoadOptions.None, default)).Root.Element(soap + "Body").Elements().First();
    XElement dataElement = call.Element(tempuri + "data");
    var data = new BinaryData();
    foreach (var property in typeof(BinaryData).GetProperties())
    {
        string text = dataElement?.Element(tempuri + property.Name)?.Value;
        if (text == null) continue;
        property.SetValue(data, property.PropertyType == typeof(byte[]) ? Convert.FromBase64String(text)
            : property.PropertyType == typeof(int) ? int.Parse(text) : text);
    }
    object result = call.Name.LocalName switch
    {
        "Init" => store.Init(data, FilesUrl(request)),
        "Send" => store.Send(data),
        "Get" => store.Get(data),
        "Remove" => store.Remove(data),
        _ => new ServiceResult("Error", "未知操作 " + call.Name.LocalName),
    };
    var response = new XElement(tempuri + call.Name.LocalName + "Response");
    if (result != null)
    {
        response.Add(new XElement(tempuri + call.Name.LocalName + "Result", result.GetType().GetProperties()
            .Where(p => p.GetValue(result) != null)
            .Select(p => new XElement(tempuri + p.Name, p.GetValue(result) is byte[] bytes ? Convert.ToBase64String(bytes) : p.GetValue(result)))));
    }
    var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", response));
    return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope, "text/xml; charset=utf-8");
});

// ---- data-exchange server, Web API ----
app.MapPost("/api/mqs/init", (HttpRequest request, BinaryData data) => store.Init(data, FilesUrl(request)));
app.MapPost("/api/mqs/send", (BinaryData data) => store.Send(data));
app.MapPost("/api/mqs/get", (BinaryData data) => store.Get(data) is BinaryData package ? Results.Json(package) : Results.Text("null", "application/json"));
app.MapPost("/api/mqs/remove", (BinaryData data) => store.Remove(data));

// ---- business service: form posts signed with the shop's ticket ----
app.MapPost("/SystemService/GetUnReadNotifyCountNew", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!store.ShopSignOk(form)) return new ServiceResult("Error", "签名错误");
    return new ServiceResult("Done", "", new { count = store.Scalar("select count(*) from notify where id_shop = @p0 and flag_read = 0", form["id_shop"]) });
});
app.MapPost("/LsService/QueryLsddCountNew", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!store.ShopSignOk(form)) return new ServiceResult("Error", "签名错误");
    long count = store.Scalar("select count(*) from lsdd_1 where id_shop = @p0 and order_type = @p1 and state = 'open'", form["id_shop"], form["order_type"]);
    return new ServiceResult("Done", "", new { count, time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
});
app.MapPost("/LsService/QueryLsddList", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!store.ShopSignOk(form)) return new ServiceResult("Error", "签名错误");
    DataTable head = store.Query("select id, dh, bm_djlx, je_ys, je_pay, fs_wl_mc, candao_bz from lsdd_1 where id_shop = @p0 and order_type = @p1 and state = 'open' and rq >= @p2 and rq <= @p3",
        form["id_shop"], form["order_type"], form["rq_begin"], form["rq_end"]);
    DataTable body = store.Query("select lsdd_2.* from lsdd_2, lsdd_1 where lsdd_2.id_bill = lsdd_1.id and lsdd_1.id_shop = @p0 and lsdd_1.order_type = @p1 and lsdd_1.state = 'open' and lsdd_1.rq >= @p2 and lsdd_1.rq <= @p3",
        form["id_shop"], form["order_type"], form["rq_begin"], form["rq_end"]);
    return new ServiceResult("Done", "", new { head = Store.Rows(head), body = Store.Rows(body) });
});
app.MapPost("/LsService/ChangeLsddStateOperat", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!store.ShopSignOk(form)) return new ServiceResult("Error", "签名错误");
    int changed = store.Execute("update lsdd_1 set state = @p0 where id = @p1 and id_shop = @p2 and state = 'open'", form["op_type"], form["id"], form["id_shop"]);
    return changed > 0 ? new ServiceResult("Done", "") : new ServiceResult("Error", "订单不存在或已处理");
});

// ---- member service: notices signed with the application's key ----
app.MapPost("/WXMemberCard/SendTpMsg", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    DataTable key = store.Query("select appkey from app where appid = @p0", form["APPID"]);
    if (key.Rows.Count == 0 || !Store.SignOk(form, (string)key.Rows[0][0])) return new ServiceResult("Error", "签名错误");
    store.Execute("insert into member_msg values (@p0, @p1, @p2)", form["APPID"], form["shopName"], form["json_param"]);
    return new ServiceResult("Done", "");
});

// ---- files: packages, and blank pictures for the rows that point at them ----
app.MapGet("/files/{**path}", (HttpRequest request, string path) =>
{
    string package = Path.Combine(store.Folder, "packages", Path.GetFileName(path));
    if (path.StartsWith("packages/") && File.Exists(package)) return Results.File(package, "application/zip");
    string url = FilesUrl(request) + path;
    if (store.Scalar("select count(*) from (select filepath from tb_advert union all select pic_path from tb_sp_pic) where filepath = @p0", url) == 0) return Results.NotFound();
    return Results.File(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"), "image/png");
});

app.Run();
