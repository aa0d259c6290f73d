using System.IO;
using System.Linq;
using Garveno.Client;
using Garveno.ProductionClient;
using Xunit;

namespace Garveno.Tests.ProductionClient
{
    public class ServerListTests
    {
        [Fact]
        public void ListSavedToUserFolderIsLoadedOnce()
        {
            var manage = WebServerManage.Default;
            string programList = Path.GetFullPath("ServerList.xml");
            string userList = Path.Combine(ClientProgram.Current.AppDataDirectory, "ServerList.xml");
            Directory.CreateDirectory(ClientProgram.Current.AppDataDirectory);
            File.WriteAllText(programList, "<hosts><host name=\"A\" url=\"http://a/\" /></hosts>");
            try
            {
                manage.Servers.Clear();
                manage.Load();
                manage.Servers.Add(new WebServerAddress { Name = "B", Url = "http://b/" });
                // where Save puts the list when the program folder is not writable
                manage.Save(userList);

                manage.Servers.Clear();
                manage.Load();
                Assert.Equal(new[] { "A", "B" }, manage.Servers.Select(s => s.Name));
            }
            finally
            {
                File.Delete(programList);
                File.Delete(userList);
                manage.Servers.Clear();
            }
        }
    }
}
