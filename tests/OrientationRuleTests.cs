/*
 * Checks ScreenOrientationConfig with table cases. IsAvailableOrientation is tried against a fixed
 * or auto-rotating orientation and the four autorotate flags. ClampScreenOrientationType is
 * checked folding each side into its portrait or landscape family, while AutoRotation and Unknown
 * come back as given.
 */
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class OrientationRuleTests
    {
        /// <summary>
        /// Columns run: configured orientation, then the four flags in the order portrait, upside
        /// down, landscape left, landscape right, then the target and the expected answer.
        /// </summary>
        [Theory]
        // A fixed orientation refuses the other family and accepts its own, both sides of it.
        [InlineData(ScreenOrientation.Portrait, true, false, false, false, ScreenOrientation.LandscapeLeft, false)]
        [InlineData(ScreenOrientation.Portrait, true, false, false, false, ScreenOrientation.PortraitUpsideDown, true)]
        [InlineData(ScreenOrientation.LandscapeRight, false, false, true, false, ScreenOrientation.LandscapeLeft, true)]
        // Even a fixed orientation needs one autorotate flag of its family.
        [InlineData(ScreenOrientation.Portrait, false, false, true, true, ScreenOrientation.Portrait, false)]
        // AutoRotation: either flag of the target's family is enough, none refuses it.
        [InlineData(ScreenOrientation.AutoRotation, true, false, false, false, ScreenOrientation.LandscapeRight, false)]
        [InlineData(ScreenOrientation.AutoRotation, false, false, false, true, ScreenOrientation.LandscapeLeft, true)]
        [InlineData(ScreenOrientation.AutoRotation, false, true, false, false, ScreenOrientation.Portrait, true)]
        [InlineData(ScreenOrientation.AutoRotation, false, false, true, true, ScreenOrientation.PortraitUpsideDown, false)]
        public void IsAvailableOrientationFollowsFamilyAndFlags(ScreenOrientation orientation, bool portrait, bool portraitUpsideDown,
            bool landscapeLeft, bool landscapeRight, ScreenOrientation target, bool expected)
        {
            // For example, the case fixed to Portrait with only both landscape flags set asks
            // about Portrait and expects false: the target is in the fixed family, yet no portrait
            // flag allows it.
            ScreenOrientationConfig config = new ScreenOrientationConfig
            {
                orientation = orientation,
                autorotateToPortrait = portrait,
                autorotateToPortraitUpsideDown = portraitUpsideDown,
                autorotateToLandscapeLeft = landscapeLeft,
                autorotateToLandscapeRight = landscapeRight
            };

            Assert.Equal(expected, config.IsAvailableOrientation(target));
        }

        /// <summary>
        /// LandscapeRight folds to Landscape and PortraitUpsideDown to Portrait; a value that is
        /// already a family, or is not a side, comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData(ScreenOrientation.LandscapeRight, ScreenOrientation.Landscape)]
        [InlineData(ScreenOrientation.PortraitUpsideDown, ScreenOrientation.Portrait)]
        [InlineData(ScreenOrientation.Portrait, ScreenOrientation.Portrait)]
        [InlineData(ScreenOrientation.AutoRotation, ScreenOrientation.AutoRotation)]
        [InlineData(ScreenOrientation.Unknown, ScreenOrientation.Unknown)]
        public void ClampFoldsEachSideIntoItsFamily(ScreenOrientation target, ScreenOrientation expected)
        {
            Assert.Equal(expected, ScreenOrientationConfig.ClampScreenOrientationType(target));
        }
    }
}
