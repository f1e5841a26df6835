using System;
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    /// <summary>
    /// Store links built from app and publisher links; no service needed, only clean Application settings.
    /// </summary>
    public class PlatFormLinkTests : IDisposable
    {
        public PlatFormLinkTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Theory]
        // Android app: store scheme on a device, browser link in the editor.
        [InlineData(PromotPlatformType.Android, false, "https://play.google.com/store/apps/details?id=com.a.b", "market://details?id=com.a.b", "com.a.b")]
        [InlineData(PromotPlatformType.Android, true, "https://play.google.com/store/apps/details?id=com.a.b", "https://play.google.com/store/apps/details?id=com.a.b", "com.a.b")]
        // Android publisher name: the browser form becomes the store search, the store form becomes the browser page.
        [InlineData(PromotPlatformType.Android, false, "https://play.google.com/store/apps/developer?id=Name", "market://search?q=pub:Name", "Name")]
        [InlineData(PromotPlatformType.Android, true, "market://search?q=pub:Name", "https://play.google.com/store/apps/developer?id=Name", "Name")]
        // Android publisher id: the browser prefix even on a device.
        [InlineData(PromotPlatformType.Android, false, "https://play.google.com/store/apps/dev?id=123", "https://play.google.com/store/apps/dev?id=123", "123")]
        [InlineData(PromotPlatformType.IOS, false, "https://itunes.apple.com/app/id123", "itms://itunes.apple.com/app/id123", "123")]
        [InlineData(PromotPlatformType.IOS, true, "https://itunes.apple.com/app/id123", "https://itunes.apple.com/app/id123", "123")]
        [InlineData(PromotPlatformType.IOS, false, "https://itunes.apple.com/developer/id456", "itms://itunes.apple.com/developer/id456", "456")]
        [InlineData(PromotPlatformType.IOS, true, "https://itunes.apple.com/developer/id456", "https://itunes.apple.com/developer/id456", "456")]
        // A link with no known header is kept, and is its own id.
        [InlineData(PromotPlatformType.Android, false, "https://example.com/game", "https://example.com/game", "https://example.com/game")]
        // A platform with no url keys keeps the link and has no id.
        [InlineData(PromotPlatformType.Android_TapTap, false, "https://www.taptap.com/app/42", "https://www.taptap.com/app/42", "")]
        public void BuildsAndOpensTheStoreLink(PromotPlatformType platform, bool isEditor, string url, string expectedLink, string expectedId)
        {
            Application.isEditor = isEditor;

            string link = PromotPlatForm.OpenMarketPage(url, platform);

            Assert.Equal(expectedLink, link);
            Assert.Equal(new[] { expectedLink }, Application.openedURLs);
            Assert.Equal(expectedId, PromotPlatForm.GetTargetId(url, platform));
        }
    }
}
