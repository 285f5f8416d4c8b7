// Prints one day's waiver entries. Args: URL yyyy-MM-dd
#:project src/WaiverApi.csproj
using GarreMex.Waiver.Api;

foreach (var entry in await new WaiverApiClient<int>(args[0]).GetDayEntriesAsync(DateOnly.Parse(args[1])))
    Console.WriteLine($"{entry.Id} {entry.Status}");
