/*
 * Tests the iPlayer class with xUnit from the outside. Each test writes a small blank .y4m video
 * to the temp folder, drives the player the way a game script does (addMaterial, play, then
 * UpdateTexture once a frame), and checks the player's properties and the materials it was given.
 * Every expected time and size follows from the header written in Video: 10 fps, so each frame is
 * 0.1 s.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// The tests share the static platform and the one native player, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iPlayer.Tests
{
    public class iPlayerTests
    {
        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and undoes the
        /// LinuxPlayer setting that one test makes on the shared static platform.
        /// </summary>
        public iPlayerTests()
        {
            Application.platform = RuntimePlatform.IPhonePlayer;
        }

        // Writes a .y4m of blank 4:2:0 frames at 10 fps.
        private static string Video(int width, int height, int frames)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".y4m");
            // In 4:2:0, each frame is a full luma plane plus two quarter-size chroma planes. For
            // 8x4 that is 32 + 8 + 8 = 48 bytes, which is width*height*3/2.
            string frame = "FRAME\n" + new string('\0', width * height * 3 / 2);
            // WriteAllText uses UTF-8, where '\0' takes one byte, so the byte count per frame
            // stays exact. F10:1 gives 10 fps.
            File.WriteAllText(path, $"YUV4MPEG2 W{width} H{height} F10:1 C420\n" + string.Concat(Enumerable.Repeat(frame, frames)));
            return path;
        }

        // Plays a video up to its first frame, as a game's script does.
        private static iPlayer Play(string path, Material material)
        {
            var player = new iPlayer(path);
            player.addMaterial(material);
            player.play();
            // Tests read Width, OutPutTexture and the materials only after this first update, when
            // CurrentTime is still 0.
            player.UpdateTexture();
            return player;
        }

        [Fact]
        public void OffIPhoneEveryNativeCallIsSkipped()
        {
            // Off the iPhone, the player still records Error strings but never plays, makes no
            // texture and leaves the material untouched.
            Application.platform = RuntimePlatform.LinuxPlayer;
            var player = new iPlayer();
            Assert.Equal("no init", player.Error);
            player.play();
            Assert.Equal("video path is null", player.Error);
            var material = new Material();
            player.addMaterial(material);
            player.Path = Video(8, 4, 3);
            player.play();
            player.UpdateTexture();
            Assert.False(player.IsPlay);
            Assert.Null(player.OutPutTexture);
            Assert.Null(material.mainTexture);
        }

        [Fact]
        public void PlayWithNoPathStartsNothing()
        {
            var player = new iPlayer();
            player.play();
            Assert.Equal("video path is null", player.Error);
            Assert.False(player.IsPlay);
        }

        [Fact]
        public void PlayShowsTheVideoFlippedOnMaterialsAddedBeforeAndAfter()
        {
            var before = new Material();
            var player = Play(Video(8, 4, 3), before);
            var after = new Material();
            player.addMaterial(after);
            // Duration is frames divided by fps: 3 / 10 = 0.3 s.
            Assert.Equal((8, 4, 10f, 0.3f), (player.Width, player.Height, player.FPS, player.Duration));
            Assert.Equal((8, 4), (player.OutPutTexture.width, player.OutPutTexture.height));
            foreach (var m in new[] { before, after })
            {
                Assert.Same(player.OutPutTexture, m.mainTexture);
                // A y scale of -1 with a y offset of 1 maps v to 1 - v, which flips the image
                // vertically. Materials added before and after play get the same flip.
                Assert.Equal(new Vector2(1f, -1f), m.mainTextureScale);
                Assert.Equal(new Vector2(0f, 1f), m.mainTextureOffset);
            }
        }

        [Fact]
        public void PlayToTheEnd()
        {
            var player = Play(Video(8, 4, 3), new Material());
            Assert.Equal(0f, player.CurrentTime);
            player.UpdateTexture();
            Assert.Equal(0.1f, player.CurrentTime);
            Assert.False(player.IsFinished);
            // With three frames, the third update ends playback, and CurrentTime becomes Duration
            // (0.3), not the 0.2 at which the last frame starts.
            player.UpdateTexture();
            Assert.True(player.IsFinished);
            Assert.False(player.IsPlay);
            Assert.Equal(player.Duration, player.CurrentTime);
        }

        [Fact]
        public void PauseHoldsTheTimeAndPlayGoesOnFromIt()
        {
            var player = Play(Video(8, 4, 5), new Material());
            player.UpdateTexture();
            player.pause();
            Assert.False(player.IsPlay);
            var added = new Material();
            player.addMaterial(added);
            Assert.Same(player.OutPutTexture, added.mainTexture);
            // While paused, an update leaves CurrentTime at 0.1, and the later play resumes from
            // that time rather than from zero.
            player.UpdateTexture();
            Assert.Equal(0.1f, player.CurrentTime);
            player.play();
            Assert.Equal(0.1f, player.CurrentTime);
            player.UpdateTexture();
            Assert.Equal(0.2f, player.CurrentTime);
        }

        [Fact]
        public void SeekMovesTheTime()
        {
            var player = Play(Video(8, 4, 5), new Material());
            player.seekTime(0.3f);
            Assert.Equal(0.3f, player.CurrentTime);
        }

        [Fact]
        public void VolumeReachesThePlayer()
        {
            var player = Play(Video(8, 4, 3), new Material());
            string log = System.IO.Path.GetTempFileName();
            int stderr = dup(2);
            using (var file = File.OpenWrite(log))
            {
                // Points fd 2 at the log file while Volume is set, so that what the native player
                // writes to stderr lands in the file. The copy saved by dup restores stderr before
                // the file closes.
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
                player.Volume = 0.5f;
                dup2(stderr, 2);
            }
            Assert.Contains("player: volume 0.5", File.ReadAllText(log));
        }

        [Fact]
        public void StopAndRemoveMaterialUnflipTheMaterialsAndOnlyKeptOnesGetTheNextTexture()
        {
            var kept = new Material();
            var removed = new Material();
            var player = Play(Video(8, 4, 3), kept);
            player.addMaterial(removed);
            // Removing a material clears its texture and resets it to scale (1,1) and offset
            // (0,0). Stop does the same to every material still held.
            player.removeMaterial(removed);
            Assert.Null(removed.mainTexture);
            Assert.Equal(new Vector2(1f, 1f), removed.mainTextureScale);
            Assert.Equal(new Vector2(0f, 0f), removed.mainTextureOffset);
            player.stop();
            Assert.Null(kept.mainTexture);
            Assert.Equal(new Vector2(1f, 1f), kept.mainTextureScale);
            Assert.Equal(new Vector2(0f, 0f), kept.mainTextureOffset);
            Assert.Null(player.OutPutTexture);
            // After stop, a new Path and play give a new 16x8 texture, which goes only to
            // materials still registered.
            player.Path = Video(16, 8, 3);
            player.play();
            player.UpdateTexture();
            Assert.Same(player.OutPutTexture, kept.mainTexture);
            Assert.NotSame(player.OutPutTexture, removed.mainTexture);
            Assert.Equal((16, 8), (player.OutPutTexture.width, player.OutPutTexture.height));
        }

        [Fact]
        public void DisposeDestroysTheTexture()
        {
            var player = Play(Video(8, 4, 3), new Material());
            var texture = player.OutPutTexture;
            player.Dispose();
            // A destroyed Texture converts to false, so this shows that Dispose destroyed the
            // texture it had handed out.
            Assert.False(texture);
            Assert.Null(player.OutPutTexture);
        }
    }
}
