using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace TorbeTra.Pulse.Mvc.Tests
{
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    // The site, started once with the project's own start script, and its database.
    public class Site : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        private Process _start;
        private HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri("http://127.0.0.1:8085/Pulse/")
        };

        public Site()
        {
            _start = Process.Start(new ProcessStartInfo("bash", "start") { WorkingDirectory = Root, UseShellExecute = false });
            for (var waited = 0; waited < 300 && !_start.HasExited; waited++)
            {
                try
                {
                    if (_client.GetAsync("Error/402").Result.IsSuccessStatusCode)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(1000);
            }
            this.Dispose();
            throw new Exception("The site did not start.");
        }

        public HttpResponseMessage Send(string method, string path, Guid? account = null, string json = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path);
            if (account != null)
            {
                request.Headers.Add("X-Pulse-Account", account.ToString());
            }
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return _client.SendAsync(request).Result;
        }

        public object Sql(string sql)
        {
            return Sql(Path.Combine(Root, "src/Pulse/TorbeTra.Pulse.Mvc/App_Data/Pulse.db"), sql);
        }

        public static object Sql(string database, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + database))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return cmd.ExecuteScalar();
                }
            }
        }

        public void Dispose()
        {
            Process.Start("kill", _start.Id.ToString()).WaitForExit();
            _start.WaitForExit();
        }

        private static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "nginx.conf")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }
    }
}
