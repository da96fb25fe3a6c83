// Stand-in for the Dadata client (not served here): the suggestion and cleaning service can't be
// reached, so suggestions come back empty and a cleaned address is the address as given.
using Dadata.Model;

namespace Dadata;

public class SuggestClientAsync
{
    public SuggestClientAsync(string token)
    {
    }

    public Task<SuggestResponse<Bank>> FindBank(string query) => Task.FromResult(new SuggestResponse<Bank>());

    public Task<SuggestResponse<Party>> FindParty(string query) => Task.FromResult(new SuggestResponse<Party>());
}

public class OutwardClientAsync
{
    public OutwardClientAsync(string token)
    {
    }

    public Task<SuggestResponse<T>> Suggest<T>(string query) => Task.FromResult(new SuggestResponse<T>());
}

public class CleanClientAsync
{
    public CleanClientAsync(string token, string secret)
    {
    }

    /// <summary>The source comes back unchanged as the one-line result, with no parts and no country.</summary>
    public Task<T> Clean<T>(string source) where T : new()
    {
        var result = new T();
        if (result is Address address)
            address.result = source;
        return Task.FromResult(result);
    }
}
