using UnityEngine;
using Xunit;

// The tests share the static platform and the one native player, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iPlayer.Tests
{
    public class iPlayerTests
    {
        [Fact]
        public void OffIPhoneEveryNativeCallIsSkipped()
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
            var player = new iPlayer();
            Assert.Equal("no init", player.Error);
            player.play();
            Assert.Equal("video path is null", player.Error);
            var material = new Material();
            player.addMaterial(material);
            player.Path = "video.y4m";
            player.play();
            player.UpdateTexture();
            Assert.False(player.IsPlay);
            Assert.Null(player.OutPutTexture);
            Assert.Null(material.mainTexture);
        }
    }
}
