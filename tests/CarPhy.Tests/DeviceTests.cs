/*
 * Checks two device services against device facts the test sets itself. Quality detection turns a
 * platform and a processor count into a quality tier, a target level, mirror and render-texture
 * settings. Vibration must reach the handheld only while it is switched on. Both tests change
 * shared static state and put it back before they finish.
 */
using CarPhy;
using UnityEngine;
using Xunit;

namespace CarPhy.Tests
{
    public class DeviceTests
    {
        [Theory]
        [InlineData(RuntimePlatform.Android, 1, EGAME_QUALITY.Low, QualityLevel.Fastest, false, 0)]
        [InlineData(RuntimePlatform.Android, 2, EGAME_QUALITY.Mid, QualityLevel.Fast, true, 128)]
        [InlineData(RuntimePlatform.WindowsEditor, 4, EGAME_QUALITY.High, QualityLevel.Simple, true, 256)]
        [InlineData(RuntimePlatform.LinuxPlayer, 1, EGAME_QUALITY.High, QualityLevel.Simple, true, 256)]
        public void QualityFollowsThePlatformAndProcessorCount(RuntimePlatform platform, int processors,
            EGAME_QUALITY quality, QualityLevel level, bool mirror, int textureSize)
        {
            // Platform and processor count are static and shared by every test, so their old
            // values are kept here and restored in the finally block even when an assertion
            // throws.
            RuntimePlatform oldPlatform = Application.platform;
            int oldCount = SystemInfo.processorCount;
            Application.platform = platform;
            SystemInfo.processorCount = processors;
            try
            {
                // By the data rows, one Android processor gives Low with no mirror and size 0, and
                // two give Mid with size 128. Any non-Android platform gives High with size 256,
                // even with one processor.
                RuntimeQuality rq = RuntimeQualityDetector.Instance().DetectQuality();
                Assert.Equal(quality, rq.mCurrentQuality);
                Assert.Equal(level, rq.mTargetLevel);
                Assert.Equal(mirror, rq.mIsMirror);
                // Mirror and render-texture use are expected to agree in every row.
                Assert.Equal(mirror, rq.mIsUseRenderTexture);
                Assert.Equal(textureSize, rq.mRenderTextureSize);
            }
            finally
            {
                Application.platform = oldPlatform;
                SystemInfo.processorCount = oldCount;
            }
        }

        [Fact]
        public void VibratesUnlessSwitchedOff()
        {
            // Counting from the current value keeps the test independent of vibrations made
            // earlier.
            int count = Handheld.VibrateCount;
            VibrateManager.Instance().Vibrate();
            Assert.Equal(count + 1, Handheld.VibrateCount);
            VibrateManager.Instance().UseVibrate = false;
            VibrateManager.Instance().Vibrate();
            // UseVibrate is turned back on before the assert, so a failure below does not leave
            // the shared singleton switched off.
            VibrateManager.Instance().UseVibrate = true;
            Assert.Equal(count + 1, Handheld.VibrateCount);
        }
    }
}
