/*
 * Queries a JSON web API for waiver entries covering one day or a date range, with optional status
 * and location filters, and dates sent as yyyyMMdd. Both query methods fill a parameter dictionary
 * and pass it to the inherited GetDataAsync for the "api" path, unwrapping a Message envelope into
 * an entry array. GetWaiversAsync polls without end: each pass asks a callback for the day,
 * fetches that day's entries, hands approved ones to a second callback, logs any exception through
 * Trace and then waits.
 */
using ACL.API;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Globalization;

namespace GarreMex.Waiver.Api;

public class WaiverApiClient<TID>(string baseUrl, params JsonConverter[] additionalConverters) : JsonApiClient(baseUrl)
{
    /// <summary>
    /// Converters given to the constructor end up in the one settings object used for every request
    /// from this client.
    /// </summary>
    private readonly JsonSerializerSettings _JsonSerializerSettings = new()
    {
        Converters = additionalConverters
    };
    protected override JsonSerializerSettings JsonSerializerSettings => _JsonSerializerSettings;

    protected override Message<T> WrapData<T>(T data) => new(data);

    /// <summary>
    /// The invariant culture keeps the digits and layout fixed whatever the machine's locale is.
    /// </summary>
    private static string ToString(DateOnly date) => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
    public async Task<WaiverEntry<TID>[]> GetDayEntriesAsync(DateOnly date, WaiverStatus? status = null, string? overrideLocation = null)
    {
        Dictionary<string, string?> paramDict = new() { { "version", null }, { "date", ToString(date) } };

        AddParameters(paramDict, status, overrideLocation);

        return await GetDataAsync<Message<WaiverEntry<TID>[]>, WaiverEntry<TID>[]>("api", paramDict);
    }

    public async Task<WaiverEntry<TID>[]> GetDateRangeAsync(DateOnly after, DateOnly before = new(), WaiverStatus? status = null, string? overrideLocation = null)
    {
        Dictionary<string, string?> paramDict = new() { { "version", null }, { "date_after", ToString(after) } };
        // The default DateOnly means no upper bound, so date_before is left out.
        if (before != new DateOnly()) paramDict.Add("date_before", ToString(before));
        AddParameters(paramDict, status, overrideLocation);

        return await GetDataAsync<Message<WaiverEntry<TID>[]>, WaiverEntry<TID>[]>("api", paramDict);
    }

    private static void AddParameters(Dictionary<string, string?> paramDict, WaiverStatus? status, string? overrideLocation)
    {
        // Sends the enum member's name, such as "Approved".
        if (status != null) paramDict.Add("status", status.Value.ToString());
        if (!string.IsNullOrEmpty(overrideLocation)) paramDict.Add("override_location", overrideLocation);
    }

    public static async Task GetWaiversAsync(
        string apiUrl,
        TimeSpan updateInterval,
        Func<DateOnly> getDay,
        Action<WaiverEntry<TID>> waiverAction,
        params JsonConverter[] additionalConverters
    )
    {
        var client = new WaiverApiClient<TID>(apiUrl, additionalConverters);

        // An exception from a pass is logged and the loop goes on, so one failed fetch doesn't
        // stop polling.
        while (true)
        {
            try
            {
                var day = getDay();

                var entries = await client.GetDayEntriesAsync(day);
                if (entries != null)
                {
                    // Nothing records which entries were delivered, so an approved entry is passed
                    // again on every poll that returns it.
                    foreach (var entry in entries.Where(e => e.Status == WaiverStatus.Approved))
                        waiverAction.Invoke(entry);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            // The wait follows each pass, failed ones too, so the interval runs from the end of
            // one pass to the start of the next.
            await Task.Delay(updateInterval);
        }
    }
}
