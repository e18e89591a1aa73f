// Stand-in for the NuGet package Solutaris.InfoWARE.ProtectedBrowserStorage, which is not served
// here. Only the members this project calls: each value is kept as JSON in the browser's
// sessionStorage through JS interop.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Solutaris.InfoWARE.ProtectedBrowserStorage.Services;

namespace Solutaris.InfoWARE.ProtectedBrowserStorage
{
    public static class ProtectedBrowserStorageServiceCollectionExtensions
    {
        public static IServiceCollection AddIWProtectedBrowserStorage(this IServiceCollection services)
        {
            return services.AddScoped<IIWSessionStorageService, IWSessionStorageService>();
        }
    }
}

namespace Solutaris.InfoWARE.ProtectedBrowserStorage.Services
{
    public interface IIWSessionStorageService
    {
        Task<T?> GetItemAsync<T>(string key);
        Task SetItemAsync<T>(string key, T value);
        Task RemoveItemAsync(string key);
        void RemoveItem(string key);
    }

    public class IWSessionStorageService : IIWSessionStorageService
    {
        private readonly IJSRuntime _jsRuntime;

        public IWSessionStorageService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task<T?> GetItemAsync<T>(string key)
        {
            var json = await _jsRuntime.InvokeAsync<string?>("sessionStorage.getItem", key);
            return json is null ? default : JsonSerializer.Deserialize<T>(json);
        }

        public async Task SetItemAsync<T>(string key, T value)
        {
            await _jsRuntime.InvokeVoidAsync("sessionStorage.setItem", key, JsonSerializer.Serialize(value));
        }

        public async Task RemoveItemAsync(string key)
        {
            await _jsRuntime.InvokeVoidAsync("sessionStorage.removeItem", key);
        }

        public void RemoveItem(string key)
        {
            ((IJSInProcessRuntime)_jsRuntime).InvokeVoid("sessionStorage.removeItem", key);
        }
    }
}
