/*
 * Exercises the common utilities: money formatting in reais, checksum files, zip round trips and
 * loading JSON into fields. File-based tests each work in a new folder from TestSupport.NewFolder,
 * so they don't see each other's files.
 */
using System.IO;
using com.telbeno.common.utils;
using Xunit;

namespace Program.Tests.Base
{
    public class UtilsTests
    {
        [Fact]
        public void MoneyIsFormattedInReais()
        {
            // 123456 cents is 1234 reais and 56 cents, with a dot between thousands and a comma
            // before cents. Non-breaking spaces become plain ones, so either space after R$
            // passes.
            Assert.Equal("R$ 1.234,56", MoneyUtils.centsToDollarString(123456).Replace('\u00a0', ' '));
            var words = MoneyUtils.centsToDollarWords(12350);
            // 12350 cents is 123 reais and 50 cents. Only the start and the end are pinned, so the
            // exact wording of the cents may vary.
            Assert.StartsWith("One Hundred Twenty Three Reais and Fifty", words);
            Assert.EndsWith(" Cents", words);
            // Under one real, the whole part is still spelled out as Zero.
            Assert.Equal("Zero Reais and Five Cents", MoneyUtils.centsToDollarWords(5));
        }

        [Fact]
        public void ChecksumFilePassesOnTheSameFilesAndFailsOnAChangedOne()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var build = TestSupport.NewFolder();
            Directory.CreateDirectory(Path.Combine(build, "data"));
            File.WriteAllText(Path.Combine(build, "game.exe"), "binary");
            File.WriteAllText(Path.Combine(build, "data", "level.bin"), "level");

            // The checksum file is written as checksum.txt in the build folder, the path the next
            // check reads.
            HashUtils.createChecksumFile(build, null);
            Assert.True(HashUtils.checkCheckSum(Path.Combine(build, "checksum.txt"), build).success);

            File.WriteAllText(Path.Combine(build, "data", "level.bin"), "tampered");
            var result = HashUtils.checkCheckSum(Path.Combine(build, "checksum.txt"), build);
            Assert.False(result.success);
            // A failed entry starts with FAIL| and its path under the build folder, here the
            // changed data file.
            Assert.Contains(result.failList, line => line.StartsWith("FAIL|data"));
        }

        [Fact]
        public void ZippedFileExtractsToTheSameContent()
        {
            var folder = TestSupport.NewFolder();
            var source = Path.Combine(folder, "meters.json");
            File.WriteAllText(source, "{\"credits\":100}");

            // The entry inside the zip is named inner.json rather than the source's name, so
            // extraction yields x/inner.json.
            ZipUtils.compressFile(source, "inner.json", Path.Combine(folder, "out.zip"));
            ZipUtils.extractFile(Path.Combine(folder, "out.zip"), Path.Combine(folder, "x"));

            Assert.Equal("{\"credits\":100}", File.ReadAllText(Path.Combine(folder, "x", "inner.json")));
        }

        public class Settings { public string url; public int port; }

        [Fact]
        public void JsonFileLoadsIntoFieldsAndAllowsATrailingComma()
        {
            var path = Path.Combine(TestSupport.NewFolder(), "settings.json");
            // The comma after the last field must not stop the load.
            File.WriteAllText(path, "{\"url\": \"http://127.0.0.1\", \"port\": 8080,}");

            var loaded = JsonUtils.loadJson<Settings>(path);

            Assert.Equal("http://127.0.0.1", loaded.url);
            Assert.Equal(8080, loaded.port);
        }
    }
}
