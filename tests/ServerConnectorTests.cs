/*
 * Runs ServerConnector's coroutine requests on a bare MonoBehaviour and checks three paths: a
 * successful signed request with its parsed answer, the shared static inActioning guard that
 * rejects a second request, and a server error code reaching the fail callback. Callbacks write
 * into locals, and RunUntil from the base class must report that the awaited condition became
 * true.
 */
using System;
using System.Reflection;
using PromotSystem;
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class ServerConnectorTests : PromotTestBase
    {
        /// <summary>
        /// Exists only so that the tests have a component on which to start coroutines.
        /// </summary>
        class Runner : MonoBehaviour
        {
        }

        readonly Runner runner;

        public ServerConnectorTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own runner object.
            runner = new GameObject("Runner").AddComponent<Runner>();
        }

        [Fact]
        public void SignedRequestSucceedsAndItsAnswerIsParsed()
        {
            PromotResponseBodyPromotFlag flag = null;
            runner.StartCoroutine(ServerConnector.RequestGamePromotFlag("com.example.puzzle", PromotPlatformType.IOS, x => flag = x, null));

            Assert.True(RunUntil(() => flag != null));
            Assert.True(flag.enable_promote_other);
            Assert.Equal("https://itunes.apple.com/developer/id1100000001", flag.account_url);
            // Once the request has finished, the guard is clear again, so a later request is not
            // rejected.
            Assert.False(ServerConnector.inActioning);
            // The signed timestamp is the milliseconds since 1970 of now.
            long stamp = long.Parse((string)typeof(ServerConnector).GetMethod("GetTimeStamp", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - stamp, 0, 1000);
        }

        [Fact]
        public void GuardedRequestWhileAnotherRunsFailsAtOnce()
        {
            string failInfo = null;
            runner.StartCoroutine(ServerConnector.RequestGamePromotFlag("com.example.puzzle", PromotPlatformType.Android, null, null));
            // This call starts while the first request still holds inActioning, so it fails before
            // StartCoroutine returns, with no frame advanced.
            runner.StartCoroutine(ServerConnector.RequestUnPromotGameList("com.example.puzzle", PromotPlatformType.Android, 1, null, x => failInfo = x, PromotResourceType.Icon));

            Assert.Equal(PromotDebug.WaitForLastOneRequest, failInfo);
            Assert.True(ServerConnector.inActioning);
            // Waiting here lets the first request clear the static guard before the test ends.
            Assert.True(RunUntil(() => !ServerConnector.inActioning));
        }

        [Fact]
        public void AnswerWithAnErrorCodeReachesTheFailCallback()
        {
            string failInfo = null;
            bool succeeded = false;
            runner.StartCoroutine(ServerConnector.RequestGamePromotFlag("com.unknown.game", PromotPlatformType.Android, x => succeeded = true, x => failInfo = x));

            Assert.True(RunUntil(() => failInfo != null));
            // The fail text carries the server's error code, and the success callback must never
            // run.
            Assert.Contains("2001", failInfo);
            Assert.False(succeeded);
        }
    }
}
