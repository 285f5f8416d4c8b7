/*
 * Tests WaiverApiClient against a local HttpListener that records each request's path and query
 * and answers with the same two entries. Each test starts its own server through Serve, so
 * Requests holds only that test's calls, in order.
 */
using System.Net;
using System.Net.Sockets;
using GarreMex.Waiver.Api;
using Newtonsoft.Json.Converters;
using Xunit;

public class WaiverApiClientTests
{
    readonly List<string> Requests = [];

    // Records each path and query; with failFirst the first answer is a 500.
    string Serve(bool failFirst = false)
    {
        // Port 0 lets the system pick a free port, and stopping the listener frees that port for
        // the HttpListener URL.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
        tcp.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                Requests.Add(context.Request.RawUrl!);
                // Requests are counted after recording, so with failFirst only the first answer is
                // a 500.
                context.Response.StatusCode = failFirst && Requests.Count == 1 ? 500 : 200;
                await context.Response.OutputStream.WriteAsync("""{"data":[{"id":1,"status":"Pending"},{"id":1700000000,"status":"Approved"}]}"""u8.ToArray());
                context.Response.Close();
            }
        });
        return url;
    }

    [Fact]
    public async Task GetDayEntriesSendsDateAndOptionsAndReadsEntries()
    {
        var client = new WaiverApiClient<int>(Serve());
        Assert.Equal([new(1, WaiverStatus.Pending), new(1700000000, WaiverStatus.Approved)], await client.GetDayEntriesAsync(new(2024, 3, 7)));
        await client.GetDayEntriesAsync(new(2024, 3, 7), WaiverStatus.Approved, "north");
        // The version key carries no value, and the date goes out as yyyyMMdd, so 2024-03-07
        // becomes 20240307.
        Assert.Equal(["/api?version&date=20240307", "/api?version&date=20240307&status=Approved&override_location=north"], Requests);
    }

    [Fact]
    public async Task GetDateRangeSendsBoundsAndOmitsDefaults()
    {
        var client = new WaiverApiClient<int>(Serve());
        await client.GetDateRangeAsync(new(2024, 3, 1), new(2024, 3, 7));
        // An empty override location is expected to be left out of the query.
        await client.GetDateRangeAsync(new(2024, 3, 1), overrideLocation: "");
        Assert.Equal(["/api?version&date_after=20240301&date_before=20240307", "/api?version&date_after=20240301"], Requests);
    }

    [Fact]
    public async Task GetWaiversPassesApprovedEntriesWithConvertersAfterAFailure()
    {
        var approved = new TaskCompletionSource<WaiverEntry<DateTime>>();
        _ = WaiverApiClient<DateTime>.GetWaiversAsync(Serve(failFirst: true), TimeSpan.FromMilliseconds(10), () => new(2024, 3, 7),
            entry => approved.TrySetResult(entry), new UnixDateTimeConverter());
        // UnixDateTimeConverter reads the id 1700000000 as seconds after the Unix epoch, and the
        // approved entry is expected first.
        Assert.Equal(new(DateTime.UnixEpoch.AddSeconds(1700000000), WaiverStatus.Approved), await approved.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        // Requests[1] is the request that follows the 500.
        Assert.Equal("/api?version&date=20240307", Requests[1]);
    }
}
