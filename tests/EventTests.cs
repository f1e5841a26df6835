/*
 * Checks that resource click and show events are queued, batched, sent to the local test server,
 * and kept when a send fails. A helper waits for an interstitial, shows it and returns its fill
 * item, whose button and Click method make click events. Sends wait for a time offset, so the
 * tests jump the clock with one long frame before a click that should send. EventCount and
 * LastEvent read what the server received per path.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
    public class EventTests : PromotTestBase
    {
        PromotDetailFillItem ShowInterstitial(PromotSystemManagers manager)
        {
            RunUntil(() => manager.IsPromotInterstitialReady());
            manager.ShowInterstitialAds();
            return Object.FindObjectOfType<PromotInterstital>().GetComponentInChildren<PromotDetailFillItem>();
        }

        [Fact]
        public void ClickIsRecordedSentAfterTheOffsetAndOpensTheStorePage()
        {
            PromotSystemManagers manager = StartManager();
            PromotDetailFillItem item = ShowInterstitial(manager);
            PromotDetailFillItem clicked = null;
            item.clickEvent.AddListener(x => clicked = x);

            item.GetComponent<Button>().onClick.Invoke();
            Assert.Same(item, clicked);
            Assert.Equal(item.gameInfo.url.Replace("https://play.google.com/store/apps/", "market://"), Application.lastOpenedURL);
            EngineLoop.Run(0.2f);
            // Only 0.2 seconds have passed, so the click is still queued.
            Assert.Equal(0, EventCount("/statistic/resource/click"));

            // Past minSendEventOffsetTime the next click sends both.
            EngineLoop.Frame(61);
            // The 61-second frame passes the send offset, so this click sends both queued clicks
            // in one request.
            item.Click();
            Assert.True(RunUntil(() => EventCount("/statistic/resource/click") == 1));
            string resourceId = item.gameInfo.GetResource(PromotResourceType.InterstitialHouseAd).resource_id;
            // One JSON object per click; the trailing "},{" shows another entry follows the first.
            Assert.Contains("{\"game_id\":\"" + item.gameInfo.game_id + "\",\"resource_ids\":[\"" + resourceId + "\"]},{", LastEvent("/statistic/resource/click"));

            // A shown batch sends the displays queued so far.
            manager.ShowInterstitialAds();
            Assert.True(RunUntil(() => EventCount("/statistic/resource/show") == 1));
            Assert.Contains(item.gameInfo.game_id, LastEvent("/statistic/resource/show"));
        }

        [Fact]
        public void EventsGoBackInTheQueueWhenASendFails()
        {
            PromotSystemManagers manager = StartManager();
            PromotDetailFillItem item = ShowInterstitial(manager);
            // The port is kept so the server can restart at the same address.
            int port = server.Port;
            EngineLoop.Frame(61);
            server.Stop();

            item.Click();
            // The in-flight list empties when the send fails, and the click returns to the current
            // list.
            Assert.True(RunUntil(() => Field<System.Collections.IList>(manager, "inSendingClickEventIds").Count == 0));
            Assert.Single(Field<System.Collections.IList>(manager, "currentClickEventIds"));

            server.Start(port);
            EngineLoop.Frame(61);
            item.Click();
            Assert.True(RunUntil(() => EventCount("/statistic/resource/click") == 1));
            // Split gives one piece more than the matches, so 2 means the failed click and the new
            // one went in one request.
            Assert.Equal(2, LastEvent("/statistic/resource/click").Split("game_id").Length - 1);
        }
    }
}
