using System;
using com.telbeno.common.persistence;
using Xunit;

namespace Program.Tests.Common
{
    public class RegistryPersisterTests
    {
        [Fact]
        public void ValuesAreKeptReadAndRemovedInTheRegistry()
        {
            Assert.NotNull(TestSupport.LogFolder);
            // Mono keeps HKLM in files: under a fresh folder unless the run names one.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestSupport.NewFolder());
            new RegistryPersister().clear();

            var persister = new RegistryPersister();
            persister.save("volume", "7");
            Assert.Equal("7", persister.load("volume", "3"));
            // A missing name takes the default, which then stays.
            Assert.Equal("en", persister.load("language", "en"));
            Assert.True(new RegistryPersister().hasKey("language"));
            var names = new RegistryPersister().list();
            Array.Sort(names);
            Assert.Equal(new[] { "language", "volume" }, names);

            persister.remove("volume");
            persister.remove("volume");
            Assert.False(persister.hasKey("volume"));
            Assert.Equal("3", new RegistryPersister().load("volume", "3"));

            persister.clear();
            Assert.Empty(new RegistryPersister().list());
            // The same persister keeps working after a clear.
            persister.save("volume", "5");
            Assert.Equal("5", new RegistryPersister().load("volume", "3"));
        }
    }
}
