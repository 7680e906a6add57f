/*
 * Checks that both config loaders, AppConfig.LoadConfig with AppConfig.Config and
 * AppConfigWrapper.LoadConfigAsObject, give a base URL, a forum URL, all six endpoints and the
 * ClassicUO client path.
 */
using Xunit;

namespace MelleDor.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void BothLoadersReadTheEmbeddedConfig()
        {
            // Called before the loop so that AppConfig.Config is read after loading.
            AppConfig.LoadConfig();

            foreach (var config in new[] { AppConfig.Config, AppConfigWrapper.LoadConfigAsObject() })
            {
                Assert.False(string.IsNullOrEmpty(config.BaseUrl));
                Assert.False(string.IsNullOrEmpty(config.ForumUrl));
                Assert.All(new[] { config.Endpoints.Auth, config.Endpoints.News, config.Endpoints.PatchNotes,
                                   config.Endpoints.Filesizes, config.Endpoints.Toolsizes, config.Endpoints.LauncherUpdate },
                           endpoint => Assert.False(string.IsNullOrEmpty(endpoint)));
                Assert.Equal("ClassicUO/ClassicUO.exe", config.Other.ClientName);
            }
        }
    }
}
