using System;
using System.Collections.Generic;
using PromotSystem;
using UnityEngine;
using UnityEngine.UI;

namespace PromotExample
{
    /// <summary>
    /// The start: does the engine host's part (frames, screen, device, installed packages) and the
    /// game's calls, one command a line from standard input.
    /// </summary>
    public static class Program
    {
        const float framesAfterCommand = 1.2f;
        static GameObject lockItem;

        public static int Main(string[] args)
        {
            string server = "http://127.0.0.1:8090";
            string bundle = "com.example.puzzle";
            PromotPlatformType platform = PromotPlatformType.Android;
            bool debug = false;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : "";
                switch (args[i])
                {
                    case "--server": server = value; i++; break;
                    case "--bundle": bundle = value; i++; break;
                    case "--platform": platform = (PromotPlatformType)Enum.Parse(typeof(PromotPlatformType), value, true); i++; break;
                    case "--installed": AndroidJavaObject.installedPackages.UnionWith(value.Split(',', StringSplitOptions.RemoveEmptyEntries)); i++; break;
                    case "--debug": debug = true; break;
                    default:
                        Console.Error.WriteLine("usage: --server URL --bundle B [--platform Android|IOS|Android_TapTap] [--installed a,b] [--debug]");
                        return 2;
                }
            }

            Uri uri = new Uri(server);
            ServerConnector.addressHeader = uri.Scheme;
            ServerConnector.addressIP = uri.Host;
            ServerConnector.port = uri.Port.ToString();
            Application.bundleIdentifier = bundle;
            Application.platform = platform == PromotPlatformType.IOS ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android;

            PromotSystemManagers manager = PromotSystemManagers.Instance();
            manager.platform = platform;
            EngineLoop.Frame();
            PromotSystemManagers.SetDebug(debug);
            EngineLoop.Run(framesAfterCommand);
            PrintState(manager);

            lockItem = new GameObject("ExampleLock");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line.Trim());
                try
                {
                    string result = RunCommand(manager, words);
                    if (result != null)
                    {
                        Console.WriteLine("returned: " + result);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                PrintState(manager);
            }
            return 0;
        }

        static string RunCommand(PromotSystemManagers manager, string[] words)
        {
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "wait":
                    // The engine's clock moves on by S seconds in one frame, then frames run as usual.
                    EngineLoop.Frame(float.Parse(arg));
                    return Settle(null);
                case "banner":
                    PromotBannerShowOptions options = new PromotBannerShowOptions();
                    foreach (string word in words)
                    {
                        PromotBannerPosition position;
                        PromotBannerType type;
                        if (Enum.TryParse(word, true, out position)) options.Position = position;
                        if (Enum.TryParse(word, true, out type)) options.Size = type;
                    }
                    manager.ShowBannerAd(options);
                    return Settle("IsInShowingBanner " + PromotSystemManagers.IsInShowingBanner());
                case "hidebanner":
                    manager.HideBannerAd();
                    return Settle("IsInShowingBanner " + PromotSystemManagers.IsInShowingBanner());
                case "destroybanner":
                    manager.DestroyBannerAd();
                    return Settle("IsInShowingBanner " + PromotSystemManagers.IsInShowingBanner());
                case "lock":
                    PromotSystemManagers.LockBanner(lockItem);
                    return Settle("IsInShowingBanner " + PromotSystemManagers.IsInShowingBanner());
                case "unlock":
                    PromotSystemManagers.UnLockBanner(lockItem);
                    return Settle("IsInShowingBanner " + PromotSystemManagers.IsInShowingBanner());
                case "interstitial":
                    manager.ShowInterstitialAds();
                    return Settle("IsPromotInterstitialReady " + manager.IsPromotInterstitialReady());
                case "fullscreen":
                    manager.ShowFullScreenInterstitialAds();
                    return Settle("IsPromotFullScreenInterstitialReady " + manager.IsPromotFullScreenInterstitialReady());
                case "moregames":
                    return Settle(manager.OpenPromotMoreGames(false).ToString());
                case "publisher":
                    return Settle(manager.OpenPromotMoreGames(true).ToString());
                case "market":
                    return Settle(manager.OpenGameMarketPage().ToString());
                case "next":
                    OtherGamesList().LoadNextPage();
                    return Settle(null);
                case "scroll":
                    PromotScrollList list = OtherGamesList();
                    if (arg == "start") list.ScrollToStart();
                    else if (arg == "end") list.ScrollToEnd();
                    else list.ScrollPageOffset(int.Parse(arg));
                    return Settle(null);
                case "close":
                    TopItem().transform.Find("Close").GetComponent<Button>().onClick.Invoke();
                    return Settle(null);
                case "click":
                    ShownItems()[int.Parse(arg) - 1].GetComponent<Button>().onClick.Invoke();
                    return Settle(null);
                case "rotate":
                    bool toLandscape = Screen.orientation == ScreenOrientation.Portrait;
                    Screen.orientation = toLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                    Input.deviceOrientation = toLandscape ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
                    return Settle(Screen.orientation + " " + Screen.width + "x" + Screen.height);
                case "install":
                    AndroidJavaObject.installedPackages.Add(arg);
                    return Settle(null);
                case "scene":
                    Application.LoadLevel(arg);
                    return Settle(null);
                case "reinit":
                    manager.Init(arg != "soft");
                    return Settle(null);
                case "state":
                    return null;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        static string Settle(string result)
        {
            EngineLoop.Run(framesAfterCommand);
            return result;
        }

        static PromotScrollList_UnPromotGames OtherGamesList()
        {
            PromotScrollList_UnPromotGames list = UnityEngine.Object.FindObjectOfType<PromotScrollList_UnPromotGames>();
            if (list == null)
            {
                throw new InvalidOperationException("the more games page is not open");
            }
            return list;
        }

        /// <summary>
        /// The item on top: the more games page, then the full-screen and the plain interstitial.
        /// </summary>
        static PromotItem TopItem()
        {
            foreach (PromotItem item in new PromotItem[] { UnityEngine.Object.FindObjectOfType<PromotMoregames>(),
                UnityEngine.Object.FindObjectOfType<PromotFullScreenInterstital>(), UnityEngine.Object.FindObjectOfType<PromotInterstital>() })
            {
                if (item != null && item.gameObject.activeInHierarchy)
                {
                    return item;
                }
            }
            throw new InvalidOperationException("nothing to close");
        }

        static List<PromotDetailFillItem> ShownItems()
        {
            List<PromotDetailFillItem> shown = new List<PromotDetailFillItem>();
            foreach (PromotItem item in new PromotItem[] { UnityEngine.Object.FindObjectOfType<PromotBanner>(), UnityEngine.Object.FindObjectOfType<PromotInterstital>(),
                UnityEngine.Object.FindObjectOfType<PromotFullScreenInterstital>() })
            {
                PromotDetailFillItem detail = item != null && item.gameObject.activeInHierarchy ? item.GetComponentInChildren<PromotDetailFillItem>() : null;
                if (detail != null && detail.gameInfo != null && !string.IsNullOrEmpty(detail.gameInfo.game_id))
                {
                    shown.Add(detail);
                }
            }
            foreach (PromotScrollList list in new PromotScrollList[] { UnityEngine.Object.FindObjectOfType<PromotScrollList_PromotGames>(), UnityEngine.Object.FindObjectOfType<PromotScrollList_UnPromotGames>() })
            {
                if (list != null && list.gameObject.activeInHierarchy)
                {
                    shown.AddRange(list.items.FindAll(x => x.gameObject.activeInHierarchy));
                }
            }
            return shown;
        }

        static void PrintState(PromotSystemManagers manager)
        {
            Console.WriteLine(string.Format("state: promotion {0}, promoted games {1}, other games list end {2}, screen {3} {4}x{5}",
                manager.enablePromot ? "enabled" : "disabled", manager.promotGamesCount, manager.HasReachUnPromotListEnd(), Screen.orientation, Screen.width, Screen.height));
            List<PromotDetailFillItem> shown = ShownItems();
            for (int i = 0; i < shown.Count; i++)
            {
                PromotDetailFillItem item = shown[i];
                PromotItem owner = item.GetComponentInParent<PromotItem>();
                PromotScrollList list = item.transform.parent == null ? null : item.transform.parent.GetComponentInParent<PromotScrollList>();
                Sprite sprite = item.image != null ? item.image.sprite : null;
                RectTransform rect = item.rectTransform;
                Console.WriteLine(string.Format("  [{0}] {1}: {2} | image {3} | {4} | rect pos {5} size {6} anchors {7}-{8}",
                    i + 1, list != null ? list.name : owner.name, item.gameInfo.name, sprite != null ? sprite.texture.width + "x" + sprite.texture.height : "loading",
                    item.resource_ids.Count > 0 ? item.gameInfo.GetRatingCountShowString() + " " + item.gameInfo.GetInstallCountShowString() + (item.gameInfo.IsFreeDownload() ? " free" : " " + item.gameInfo.price) : "",
                    rect.anchoredPosition, rect.rect.size, rect.anchorMin, rect.anchorMax));
            }
            foreach (PromotScrollList list in new PromotScrollList[] { UnityEngine.Object.FindObjectOfType<PromotScrollList_PromotGames>(), UnityEngine.Object.FindObjectOfType<PromotScrollList_UnPromotGames>() })
            {
                if (list != null && list.gameObject.activeInHierarchy)
                {
                    Scrollbar bar = list.scrollRect.vertical ? list.scrollRect.verticalScrollbar : list.scrollRect.horizontalScrollbar;
                    Console.WriteLine(string.Format("  {0}: {1} entries, all loaded {2}, content {3}, scrollbar value {4:0.00} size {5:0.00}, flags: {6}",
                        list.name, list.infos.Count, list.hasLoadAllContent, list.scrollRect.content.rect.size, bar.value, bar.size, ActiveFlags(list)));
                }
            }
            Console.WriteLine("  last opened link: " + (Application.lastOpenedURL ?? "none"));
        }

        static string ActiveFlags(PromotScrollList list)
        {
            List<string> names = new List<string>();
            foreach (List<GameObject> flags in new List<GameObject>[] { list.emptyItemFlags, list.loadingMoreContentFlags, list.dragToLoadMoreContentFlags, list.hasLoadAllContentFlags })
            {
                foreach (GameObject flag in flags)
                {
                    if (flag.activeSelf)
                    {
                        names.Add(flag.name);
                    }
                }
            }
            return names.Count == 0 ? "none" : string.Join(", ", names);
        }
    }
}
