/*
 * Checks JsonCustom parsing and writing. Numbers and bools sent as quoted text are read into typed
 * fields. A resource type outside the enum fails the whole parse with a null result. Request
 * bodies write enums and numbers as quoted integer text. The assembly attribute turns off xUnit's
 * parallel runs for all test classes, which share static settings such as the ServerConnector and
 * Application fields.
 */
using System.Collections.Generic;
using PromotSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PromotSystem.Tests
{
    public class JsonCustomTests
    {
        [Fact]
        public void ReadsNumbersAndBoolsSentAsStrings()
        {
            bool success = false;
            var games = JsonCustom.ToObject<PromotResponseBodyUnPromotGames>(
                "{\"code\":\"0000\",\"games\":[{\"name\":\"A\",\"interstitial\":\"1\",\"rating_value\":\"4.5\"," +
                "\"resources\":[{\"resource_id\":\"7\",\"resource_type\":\"3\"}]},{\"name\":\"B\",\"interstitial\":0,\"rating_value\":\"x\"}]}",
                ref success);

            Assert.True(success);
            Assert.True(games.games[0].interstitial);
            Assert.Equal(4.5, games.games[0].rating_value);
            Assert.Equal(PromotResourceType.FullScreenHouseAd, games.games[0].resources[0].resource_type);
            Assert.False(games.games[1].interstitial);
            // The text "x" is not a number, and rating_value comes back as 0 while success still
            // stays true.
            Assert.Equal(0, games.games[1].rating_value);
        }

        [Fact]
        public void UndefinedResourceTypeFailsTheWholeParse()
        {
            bool success = true;
            var games = JsonCustom.ToObject<PromotResponseBodyUnPromotGames>(
                "{\"code\":\"0000\",\"games\":[{\"name\":\"A\",\"resources\":[{\"resource_type\":\"9\"}]}]}", ref success);

            Assert.False(success);
            Assert.Null(games);
        }

        [Fact]
        public void RequestBodiesSendEnumsAsIntegerText()
        {
            string json = JsonCustom.ToJson(new PromotRequestBodyResourceTypeAndPage("com.example.puzzle", PromotPlatformType.IOS, 2,
                PromotResourceType.Icon, PromotResourceType.FullScreenHouseAd));

            // The expected text pins the field order too: page, resource_type, bundle, platform.
            Assert.Equal("{\"page\":\"2\",\"resource_type\":[\"0\",\"3\"],\"bundle\":\"com.example.puzzle\",\"platform\":\"1\"}", json);
        }
    }
}
