using System.IO;
using Unity_Lite_Service;
using Unity_Lite_Service.Classes.Extensions;
using Xunit;

namespace UnityLiteService.Tests
{
    [Collection("service")]
    public class ServiceStartTests
    {
        private readonly ServiceFixture service;

        public ServiceStartTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void StartedServiceAnswersHelpWithTheCommandList()
        {
            using (Agent agent = service.Connect())
            {
                agent.Send("unity-commmand|help");
                string[] answer = agent.ReadUntil(f => f.Length > 3 && f[0] == "log" && f[2].Contains("Provides help"));

                Assert.NotNull(answer);
                Assert.Contains("help - Provides help for all loaded commands", answer[2]);
                Assert.Contains("empty_content FILEPATH", answer[2]);
                Assert.Equal("INFO", answer[3]);
            }
        }

        [Fact]
        public void BundledAppsAreCopiedToTheAppsFolder()
        {
            string bundled = Path.Combine(Directory.CreateDirectory(Path.Combine(Common.GetExecutingDirectoryName(), "apps")).FullName, "app-test.txt");
            File.WriteAllText(bundled, "v2");
            try
            {
                new Apps();

                Assert.Equal("v2", File.ReadAllText(Config.RootAppsDirectory + "app-test.txt"));
            }
            finally
            {
                File.Delete(bundled);
                File.Delete(Config.RootAppsDirectory + "app-test.txt");
            }
        }
    }
}
