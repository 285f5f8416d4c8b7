// Stand-in for the maker's ACL.API library, which no registry serves; only what WaiverApiClient uses.
using Newtonsoft.Json;

namespace ACL.API;

public record Message<T>(T Data);

public abstract class JsonApiClient(string baseUrl)
{
    private static readonly HttpClient Http = new();
    protected abstract JsonSerializerSettings JsonSerializerSettings { get; }
    protected abstract Message<T> WrapData<T>(T data);
    protected async Task<TData> GetDataAsync<TMessage, TData>(string path, Dictionary<string, string?> parameters) where TMessage : Message<TData>
    {
        var query = string.Join("&", parameters.Select(p => p.Value == null ? p.Key : p.Key + "=" + Uri.EscapeDataString(p.Value)));
        var response = (await Http.GetAsync($"{baseUrl.TrimEnd('/')}/{path}?{query}")).EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<TMessage>(await response.Content.ReadAsStringAsync(), JsonSerializerSettings)!.Data;
    }
}
