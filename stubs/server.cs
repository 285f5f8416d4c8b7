// Stand-in for the waiver server. Args: URL FILE LOCATION. GET /api gives FILE's entries of LOCATION or
// override_location, by date or from date_after to date_before (both ends count), and by status.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var entries = JsonNode.Parse(File.ReadAllText(args[1]))!.AsArray();
var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
while (true)
{
    var context = listener.GetContext();
    var query = context.Request.QueryString;
    bool Match(JsonNode? entry)
    {
        string date = (string)entry!["date"]!;
        return (string?)entry["location"] == (query["override_location"] ?? args[2])
            && date == (query["date"] ?? date)
            && string.CompareOrdinal(date, query["date_after"] ?? date) >= 0
            && string.CompareOrdinal(date, query["date_before"] ?? date) <= 0
            && (query["status"] is not { } status || (string?)entry["status"] == status);
    }
    if (context.Request.Url!.AbsolutePath != "/api") context.Response.StatusCode = 404;
    else context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(new JsonObject { ["data"] = new JsonArray([.. entries.Where(Match).Select(e => e!.DeepClone())]) }.ToJsonString()));
    context.Response.Close();
}
