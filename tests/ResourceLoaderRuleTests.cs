/*
 * Checks how image loaders treat downloaded bytes and how the manager schedules them. Resource
 * builds an Icon info pointing at the local server's icon file. Tests read the manager's
 * requesting and waiting lists by reflection to see which loaders run. IdleManager waits until
 * both lists are empty, so only the test's own loaders are counted. Cases cover MD5 checks, the
 * cap on downloads at once, failed loaders waiting behind fresh ones and the delayed retry of a
 * failed loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace PromotSystem.Tests
{
    public class ResourceLoaderRuleTests : PromotTestBase
    {
        /// <summary>
        /// Read once from the test output folder; the MD5 and the 192 size checks below use these
        /// same bytes.
        /// </summary>
        static readonly byte[] iconBytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "images", "icon.png"));

        PromotResponseBodyResourceInfo Resource(string id)
        {
            return new PromotResponseBodyResourceInfo { resource_id = id, resource_type = PromotResourceType.Icon, url = server.Address + "/res/icon.png" };
        }

        /// <summary>A started manager whose own image loads are over.</summary>
        PromotSystemManagers IdleManager()
        {
            PromotSystemManagers manager = StartManager();
            Assert.True(RunUntil(() => Requesting(manager).Count == 0 && Waiting(manager).Count == 0));
            return manager;
        }

        static List<PromotResourceInfoLoader> Requesting(PromotSystemManagers manager)
        {
            return Field<List<PromotResourceInfoLoader>>(manager, "inRequestingInfoLoaderList");
        }

        static List<PromotResourceInfoLoader> Waiting(PromotSystemManagers manager)
        {
            return Field<List<PromotResourceInfoLoader>>(manager, "waitingInfoLoaderList");
        }

        [Theory]
        [InlineData("lower", true)]
        [InlineData("upper", false)]
        // No checksum given: the bytes are taken unchecked.
        [InlineData("none", true)]
        public void DownloadedBytesMustMatchTheLowercaseMd5(string md5Kind, bool expectSprite)
        {
            // The MD5 of the icon as hex, made lowercase; "upper" then turns it to capitals and
            // "none" passes no checksum.
            string md5 = Convert.ToHexString(MD5.HashData(iconBytes)).ToLowerInvariant();
            md5 = md5Kind == "lower" ? md5 : md5Kind == "upper" ? md5.ToUpperInvariant() : "";
            PromotResponseBodyResourceInfo info = Resource("1");
            info.md5 = md5;
            PromotResourceInfoLoader loader = new PromotResourceInfoLoader(info);
            // As the manager does after a download without error.
            loader.state = PromotResourceInfoLoaderState.Success;
            loader.SetData(iconBytes);

            // With an uppercase checksum GetSprite returns null and sets the state to Failed, so
            // the MD5 compare is case-sensitive.
            Sprite sprite = loader.GetSprite();

            if (expectSprite)
            {
                Assert.Equal(new Vector2(192, 192), sprite.rect.size);
                Assert.Equal(PromotResourceInfoLoaderState.Success, loader.state);
            }
            else
            {
                Assert.Null(sprite);
                Assert.Equal(PromotResourceInfoLoaderState.Failed, loader.state);
            }
        }

        [Fact]
        public void AtMostMaxResourceLoadingDownloadAtOnce()
        {
            PromotSystemManagers manager = IdleManager();
            // With the cap at 2, the five requests below split as 2 running and 3 waiting right
            // after the calls.
            SetField(manager, "maxResourceLoading", 2);
            List<PromotResourceInfoLoader> loaders = new List<PromotResourceInfoLoader>();

            for (int i = 0; i < 5; i++)
            {
                loaders.Add(manager.GetResourceLoader(true, Resource("cap" + i)));
            }

            Assert.Equal(2, Requesting(manager).Count);
            Assert.Equal(3, Waiting(manager).Count);
            // most records the largest running count seen on any frame, so the cap is checked over
            // the whole run, not just at the start.
            int most = 0;
            Assert.True(RunUntil(() =>
            {
                most = Math.Max(most, Requesting(manager).Count);
                return loaders.TrueForAll(l => l.state == PromotResourceInfoLoaderState.Success);
            }));
            Assert.Equal(2, most);
            Assert.Empty(Waiting(manager));
            Assert.Equal(new Vector2(192, 192), loaders[4].GetSprite().rect.size);
        }

        [Fact]
        public void FailedLoadersWaitBehindFreshOnesAndRetryAfterTheDelay()
        {
            PromotSystemManagers manager = IdleManager();
            PromotResourceInfoLoader failed = new PromotResourceInfoLoader(Resource("failed")) { state = PromotResourceInfoLoaderState.Failed };
            PromotResourceInfoLoader fresh = new PromotResourceInfoLoader(Resource("fresh")) { state = PromotResourceInfoLoaderState.DelayInRequesting };
            Waiting(manager).AddRange(new[] { failed, fresh });

            // The fresh loader moves to the requesting list, while the failed one stays waiting
            // even though it is listed first.
            manager.StartLoadNextResourceDatas();

            Assert.Equal(new[] { fresh }, Requesting(manager));
            Assert.Equal(new[] { failed }, Waiting(manager));

            // With only failed loaders waiting, nothing starts unless asked to reload failures.
            manager.StartLoadNextResourceDatas();
            Assert.Equal(PromotResourceInfoLoaderState.Failed, failed.state);
            Assert.Equal(new[] { failed }, Waiting(manager));
            // Passing true also takes failed loaders, setting them to InRequesting.
            manager.StartLoadNextResourceDatas(true);
            Assert.Empty(Waiting(manager));
            Assert.Equal(PromotResourceInfoLoaderState.InRequesting, failed.state);
            Assert.True(RunUntil(() => failed.state == PromotResourceInfoLoaderState.Success && fresh.state == PromotResourceInfoLoaderState.Success));

            // A failed loader handed back is retried after the reconnect delay, not before.
            int delay = Field<int>(manager, "failReconnectDelay");
            PromotResourceInfoLoader retried = new PromotResourceInfoLoader(Resource("retried")) { state = PromotResourceInfoLoaderState.Failed };
            manager.StartReLoadFailResourceDatas(retried);
            Assert.Equal(PromotResourceInfoLoaderState.DelayInRequesting, retried.state);
            // Frame is given the time to advance: delay − 1 seconds leaves the loader still
            // delayed, and two more take it past the delay.
            EngineLoop.Frame(delay - 1);
            Assert.Equal(PromotResourceInfoLoaderState.DelayInRequesting, retried.state);
            EngineLoop.Frame(2);
            Assert.Equal(PromotResourceInfoLoaderState.InRequesting, retried.state);
            Assert.True(RunUntil(() => retried.state == PromotResourceInfoLoaderState.Success));
            // Empty once the retry ends, so finished loaders leave the requesting list.
            Assert.Empty(Requesting(manager));
        }
    }
}
