using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using PromotServer;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PromotSystem.Tests
{
    /// <summary>
    /// Gives each test a clean engine and the service stand-in on a free port, with the client
    /// pointed at it.
    /// </summary>
    public abstract class PromotTestBase : IDisposable
    {
        protected readonly PromotServerHost server;

        protected PromotTestBase(double expireAfterSeconds = 0)
        {
            EngineLoop.Reset();
            server = new PromotServerHost(null, 3, expireAfterSeconds);
            server.Start();
            ServerConnector.addressHeader = "http";
            ServerConnector.addressIP = "127.0.0.1";
            ServerConnector.port = server.Port.ToString();
            Application.bundleIdentifier = "com.example.puzzle";
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            server.Stop();
        }

        /// <summary>
        /// The manager as the game gets it, run until the first page of other games has arrived, or
        /// until the service said that this game may not promote others.
        /// Its prefab loads once a run, so later tests put a copy of the same prefab in the scene.
        /// </summary>
        protected PromotSystemManagers StartManager()
        {
            PromotSystemManagers manager = PromotSystemManagers.Instance();
            if (manager == null)
            {
                Object.Instantiate(Resources.Load<GameObject>("PromotSystemManagers"));
                manager = PromotSystemManagers.Instance();
            }
            RunUntil(() => Field<int>(manager, "unPromotGamesCurrentPage") != 1 || (manager.promotFlag.code != null && !manager.enablePromot));
            return manager;
        }

        /// <summary>
        /// Runs frames until the condition holds or five seconds of real time have passed.
        /// </summary>
        protected static bool RunUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 5)
            {
                EngineLoop.Frame();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(2);
            }
            return false;
        }

        /// <summary>
        /// Runs frames until every image loader of that type that the manager made has loaded.
        /// </summary>
        protected static bool RunUntilImagesLoaded(PromotSystemManagers manager, PromotResourceType type)
        {
            return RunUntil(() => PromotResourceInfoLoaderArray.GetLoaders(ref manager.items, type).TrueForAll(x => x.state == PromotResourceInfoLoaderState.Success));
        }

        protected int EventCount(string path)
        {
            lock (server.Events)
            {
                return server.Events.FindAll(e => e.StartsWith(path + " ")).Count;
            }
        }

        protected string LastEvent(string path)
        {
            lock (server.Events)
            {
                return server.Events.FindLast(e => e.StartsWith(path + " "));
            }
        }

        protected static T Field<T>(object target, string name)
        {
            return (T)FindField(target.GetType(), name).GetValue(target);
        }

        protected static void SetField(object target, string name, object value)
        {
            FindField(target.GetType(), name).SetValue(target, value);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }
    }
}
