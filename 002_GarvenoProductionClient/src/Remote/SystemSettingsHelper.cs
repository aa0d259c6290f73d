/*
 * Reads system settings by name in three forms: one raw string, several names at once collected
 * into a SettingGroup, or one value turned into a bool by StringHelper.GetBool with a default the
 * caller supplies. The single-value and bool readers call the same endpoint. The multi-value
 * reader joins the names into one escaped query value.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class SystemSettingsHelper
    {
        public static async Task<string?> GetValueAsync(string name)
        {
            var api = "api/core/Settings/Value?name=" + Uri.EscapeDataString(name);
            var resp = await AppStatus.Default.Rest.GetAsync<ApiResult<string?>>(api);
            resp?.ThrowIfError();
            return resp?.Value;
        }

        public static Task<SettingGroup> GetValuesAsync(params string[] names)
        {
            return GetValuesAsync((IEnumerable<string>) names);
        }

        public static async Task<SettingGroup> GetValuesAsync(IEnumerable<string> names)
        {
            var api = "api/core/Settings/Items?names=" + Uri.EscapeDataString(StringHelper.JoinArray(names));
            var resp = await AppStatus.Default.Rest.GetAsync<ApiResult<List<SettingItem>?>>(api);
            resp?.ThrowIfError();
            var group = new SettingGroup();
            var items = resp!.Value;
            if (items != null)
            {
                foreach (var item in items)
                {
                    // Items with a null Name are left out of the group, and a null item list gives
                    // an empty group.
                    if (item.Name != null)
                    {
                        group.Set(item.Name, item.Value);
                    }
                }
            }
            return group;
        }

        public static async Task<bool> GetBoolAsync(string name, bool defaultValue)
        {
            var api = "api/core/Settings/Value?name=" + Uri.EscapeDataString(name);
            var resp = await AppStatus.Default.Rest.GetAsync<ApiResult<string?>>(api);
            resp?.ThrowIfError();
            return StringHelper.GetBool(resp?.Value, defaultValue);
        }
    }
}
