using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garveno.ProductionClient.LocalStorage;
using Garveno.ProductionClient.Models;
using Xunit;

namespace Garveno.Tests.ProductionClient
{
    public class LocalStorageTests
    {
        [Fact]
        public async Task MessagesArePagedByLevelNewestFirstAndCleared()
        {
            SQLiteDb.Initialize(Path.Combine(Path.GetTempPath(), "garveno-test-" + Guid.NewGuid().ToString("N") + ".db"));
            var start = new DateTime(2026, 1, 1);
            var messages = Enumerable.Range(0, 5).Select(i => new Message
            {
                Title = "M" + i + new string('x', 60),
                Level = i % 2 == 0 ? MessageLevel.Warning : MessageLevel.Error,
                CreateTime = start.AddMinutes(i),
                Behaviour = MessageBehaviour.Toast | MessageBehaviour.Voice,
            }).ToList();
            await MessagesDataTable.Default.SaveAsync(messages);
            Assert.All(messages, m => Assert.True(m.Id > 0));

            // a saved message is updated in place, not stored again
            messages[4].IsActive = false;
            await MessagesDataTable.Default.SaveAsync(new[] { messages[4] });

            var page = await MessagesDataTable.Default.GetPageAsync(MessageLevel.Warning, 2, 0);
            Assert.Equal(3, page.TotalRecords);
            Assert.Equal(new[] { messages[4].Id, messages[2].Id }, page.Rows.Select(m => m.Id));
            Assert.Equal(50, page.Rows[0].Title.Length);
            Assert.False(page.Rows[0].IsActive);
            // a combination of behaviours reads back as stored
            Assert.Equal(MessageBehaviour.Toast | MessageBehaviour.Voice, page.Rows[1].Behaviour);
            Assert.Single((await MessagesDataTable.Default.GetPageAsync(MessageLevel.Warning, 2, 1)).Rows);

            await MessagesDataTable.Default.ClearAsync();
            Assert.Equal(0, (await MessagesDataTable.Default.GetPageAsync(null, 20, 0)).TotalRecords);
        }
    }
}
