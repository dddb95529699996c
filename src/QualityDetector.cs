/*
 * Chooses rendering settings from the runtime platform and the processor count and returns them as
 * a new RuntimeQuality on each call. RuntimeQualityDetector.Instance lazily creates one shared
 * detector. Android and the Windows editor go through the processor-count rules, and every other
 * platform gets the fixed high settings.
 */
using UnityEngine;

namespace CarPhy
{
    /// <summary>
    /// 硬件质量检测
    /// </summary>

    /////////////////////////////////////////////////
    // EGAME_QUALITY
    /////////////////////////////////////////////////
    public enum EGAME_QUALITY
    {
        Low = 0,
        Mid = 1,
        High = 2,
    }

    /////////////////////////////////////////////////
    // EUPDATE_CUBE_MAP_TYPE
    /////////////////////////////////////////////////
    public enum EUPDATE_CUBE_MAP_TYPE
    {
        None = 0,
        PerFrameOneFace = 1,
        PerFrame = 2
    }


    /// <summary>
    /// This is a plain settings holder. Fields the detector leaves unset keep their defaults, for
    /// example a render texture size of 0 and a cube map type of None at Low.
    /// </summary>
    public class RuntimeQuality
    {
        // Constructor
        public RuntimeQuality()
        {

        }

        public EGAME_QUALITY mCurrentQuality;
        public QualityLevel mTargetLevel;
        public bool mIsMirror;
        public bool mIsUseRenderTexture;
        public int mRenderTextureSize;
        /// <summary>
        /// Despite the name, this can hold any EUPDATE_CUBE_MAP_TYPE, including PerFrame.
        /// </summary>
        public EUPDATE_CUBE_MAP_TYPE mPerFrameUpdateCubemapOneFace;
    }

    /////////////////////////////////////////////////
    // Runtime Quality Detector
    /////////////////////////////////////////////////
    public class RuntimeQualityDetector
    {
        // Constructor
        public RuntimeQualityDetector()
        {

        }

        ///////////////////////////////////////////////
        // Function 
        ///////////////////////////////////////////////
        // Get Instance
        public static RuntimeQualityDetector Instance()
        {
            // The detector is created on the first call and the same one is returned after that.
            if (null == mInstance)
            {
                mInstance = new RuntimeQualityDetector();
            }

            return mInstance;
        }

        // Detect Quality
        public RuntimeQuality DetectQuality()
        {
            return Internal_DetectQuality();
        }

        private RuntimeQuality Internal_DetectQuality()
        {
            RuntimeQuality rq;
            DetectQualityByPlatform(out rq);
            return rq;
        }

        private void DetectQualityByPlatform(out RuntimeQuality rq)
        {
            RuntimePlatform platform = Application.platform;
            switch (platform)
            {
                case RuntimePlatform.Android:
                    {
                        AndroidQualityDetector(out rq);
                    }
                    break;
                // The Windows editor uses the Android rules, so running in the editor follows the
                // processor-count tiers.
                case RuntimePlatform.WindowsEditor:
                    {
                        AndroidQualityDetector(out rq);
                    }
                    break;
                default:
                    {
                        OtherQualityDetector(out rq);
                    }
                    break;
            }
        }

        private void AndroidQualityDetector(out RuntimeQuality rq)
        {
            rq = new RuntimeQuality();
            int processorCount = SystemInfo.processorCount;
            // Exactly one processor gives Low with mirror and render textures off. The size and
            // cube map type are not set, so they stay 0 and None.
            if (1 == processorCount)
            {
                rq.mCurrentQuality = EGAME_QUALITY.Low;
                rq.mTargetLevel = QualityLevel.Fastest;
                rq.mIsMirror = false;
                rq.mIsUseRenderTexture = false;
            }
            else if (2 == processorCount)
            {
                rq.mCurrentQuality = EGAME_QUALITY.Mid;
                rq.mTargetLevel = QualityLevel.Fast;
                rq.mIsMirror = true;
                rq.mIsUseRenderTexture = true;
                rq.mRenderTextureSize = 128;
                rq.mPerFrameUpdateCubemapOneFace = EUPDATE_CUBE_MAP_TYPE.PerFrameOneFace;
            }
            else
            {
                // Any count other than 1 or 2 lands here, including counts above 2.
                rq.mCurrentQuality = EGAME_QUALITY.High;
                rq.mTargetLevel = QualityLevel.Simple;
                rq.mIsMirror = true;
                rq.mIsUseRenderTexture = true;
                rq.mRenderTextureSize = 256;
                rq.mPerFrameUpdateCubemapOneFace = EUPDATE_CUBE_MAP_TYPE.PerFrame;
            }

        }


        private void OtherQualityDetector(out RuntimeQuality rq)
        {
            rq = new RuntimeQuality();
            // These are the same values as the Android branch for three or more processors.
            rq.mCurrentQuality = EGAME_QUALITY.High;
            rq.mTargetLevel = QualityLevel.Simple;
            rq.mIsMirror = true;
            rq.mIsUseRenderTexture = true;
            rq.mRenderTextureSize = 256;
            rq.mPerFrameUpdateCubemapOneFace = EUPDATE_CUBE_MAP_TYPE.PerFrame;
        }


        // Class member
        static private RuntimeQualityDetector mInstance = null ;
    }
}
