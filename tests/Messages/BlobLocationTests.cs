using System;
using Alsavex.Messages.Core;
using Newtonsoft.Json;
using Xunit;

namespace Alsavex.Tests.Messages
{
    public class BlobLocationTests
    {
        [Fact]
        public void PathsSplitIntoContainerFoldersAndFile()
        {
            var file = new BlobFileLocation("/tenant/job/prepared/video.mp4");
            var folder = new BlobLocation("tenant", "job", "encoded-video");

            Assert.Equal(new[] { "tenant", "job/prepared", "video.mp4", "job/prepared/video.mp4" }, new[] { file.ContainerName, file.FolderName, file.FileName, file.RelativeFilePath() });
            Assert.Equal("job/encoded-video/", folder.RelativeFolderPath());
            Assert.Equal("tenant/job/encoded-video/a.mp4", new BlobFileLocation(folder, "a.mp4").ToString());
            Assert.Equal("", new BlobLocation("/tenant").RelativeFolderPath());
            Assert.Throws<ArgumentException>(() => new BlobFileLocation("video.mp4"));
        }

        [Fact]
        public void LocationsSurviveJson()
        {
            var file = JsonConvert.DeserializeObject<BlobFileLocation>(JsonConvert.SerializeObject(new BlobFileLocation("tenant", "a.mp4", "job", "encoded-audio")));

            Assert.Equal("tenant/job/encoded-audio/a.mp4", file.ToString());
        }
    }
}
