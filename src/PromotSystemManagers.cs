/*
 * Runs a Unity singleton that survives scene loads, fetches cross-promotion data from a server,
 * downloads each game's resources and feeds the banner, interstitial, full-screen interstitial and
 * more-games views. Start calls Init, which clears all state and requests the promotion flag; the
 * flag's success handler sends a game-start event and requests the promoted list, whose handler
 * culls installed games, builds per-view candidate lists and requests the first un-promoted page,
 * which can supply replacements for installed games. Resource downloads share waiting and
 * in-requesting queues capped by maxResourceLoading, and the Get*Info and Is*Ready methods pick
 * random games whose resources have finished loading. Callers waiting for game lists register
 * requests that are answered as server replies arrive, while click and display events are batched
 * and sent at most once per minSendEventOffsetTime.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
namespace PromotSystem
{
    /// <summary>
    /// Keeps all promotion state on one GameObject; most lists are serialized so they can be
    /// inspected in the Unity editor.
    /// </summary>
    public class PromotSystemManagers : MonoBehaviour
    {
        // Singleton object
        static PromotSystemManagers _instance = null;
        /// <summary>
        /// Cleared once Instance has either found an existing manager or instantiated the prefab,
        /// so the Resources prefab is instantiated at most once per run and later calls only search
        /// the scene.
        /// </summary>
        static bool firstInit = true;
        /// <summary>
        /// Guards the waiting and in-requesting loader lists in StartLoadNextResourceDatas and
        /// EndLoadResourceDatas; being static, it is shared by every manager instance.
        /// </summary>
        static object loaderListLockObj = new object();

        //Debug
        [SerializeField]
        bool debugFlag = false;
        /// <summary>
        /// When set and running in the editor, IsInstalled reports a random quarter of checks as
        /// installed instead of asking the platform.
        /// </summary>
        [SerializeField]
        bool simulateInstallInEditor = false;
        
        #region
        /// <summary>
        /// Name of the scene last seen by Update; a mismatch with the loaded scene triggers
        /// CheckAndRemoveInstallGames, which stores the new name so the check runs once per scene
        /// change.
        /// </summary>
        [SerializeField]
        string nowLoadScene = "";
        /// <summary>
        /// Static record of whether callers want the banner visible: ShowBannerAd sets it,
        /// HideBannerAd and DestroyBannerAd clear it, and UnLockBanner uses it to decide whether to
        /// show the banner again.
        /// </summary>
        static bool isBannerWantShowNow = false;
        /// <summary>
        /// Last position and size used to load the banner; ShowBannerAd falls back to it when given
        /// null and compares against it to decide whether the banner must be reloaded.
        /// </summary>
        public static PromotBannerShowOptions preBannerShowOptions = new PromotBannerShowOptions();

        /// <summary>
        /// Seconds to wait before a load started through StartReLoadFailResourceDatas sends its
        /// request.
        /// </summary>
        [SerializeField]
        int failReconnectDelay = 10;

        [Header("Promot Items")]
        [SerializeField]
        PromotBanner currentPromotBannerItem;

        [SerializeField]
        PromotInterstital currentPromotInterstital;

        [SerializeField]
        PromotFullScreenInterstital currentFullScreenPromotInterstital;

        [SerializeField]
        PromotMoregames currentPromotMoregames;

        #region 
        /// <summary>
        /// Empty means the bundle property reads Application.bundleIdentifier on its next access.
        /// </summary>
        string _bundle = "";
        /// <summary>
        /// Unknown makes the platform property detect the platform on first read.
        /// </summary>
        [SerializeField]
        PromotPlatformType _platform = PromotPlatformType.Unknown;

        /// <summary>
        /// Allow one automatic retry each for the flag and list requests; Init resets both, so
        /// every Init grants one fresh retry.
        /// </summary>
        bool hasRetryRequestPromotFlag = false;
        bool hasRetryRequestPromotList = false;
        #endregion

        /// <summary>
        /// Server reply that switches promotion on or off and supplies the market URLs; until a
        /// reply arrives, enablePromot reads whatever the freshly constructed object holds.
        /// </summary>
        [Header("Promot Flag Infos")]
        public PromotResponseBodyPromotFlag promotFlag = new PromotResponseBodyPromotFlag();
        
        #region
        /// <summary>
        /// Resource types requested with the promoted list, and required of replacement games
        /// before they join promotGames.
        /// </summary>
        [SerializeField]
        [Header("Promot Game Infos")]
        PromotResourceType[] promotListResourceTypes = new PromotResourceType[] {};
        /// <summary>
        /// Promoted games left after installed ones are culled; banner candidates are drawn from
        /// this list directly.
        /// </summary>
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotGames = new List<PromotResponseBodyGameInfoAndResource>();
        /// <summary>
        /// Subset of promotGames whose banner resources have finished loading, rebuilt by
        /// CheckResourceReady.
        /// </summary>
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotBannerResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();
        
        /// <summary>
        /// Resource types an interstitial candidate must have; games lacking any of them are culled
        /// from promotInstitalGames.
        /// </summary>
        [SerializeField]
        PromotResourceType[] promotInstitalResourceTypes = new PromotResourceType[] {};
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotInstitalGames = new List<PromotResponseBodyGameInfoAndResource>();
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotInstitalResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();

        /// <summary>
        /// Resource types a full-screen candidate must have, applied to
        /// promotFullScreenInstitalGames in the same way.
        /// </summary>
        [SerializeField]
        PromotResourceType[] promotFullScreenInstitalResourceTypes = new PromotResourceType[] { };
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotFullScreenInstitalGames = new List<PromotResponseBodyGameInfoAndResource>();
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotFullScreenInstitalResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();

        /// <summary>
        /// Promoted games found installed on the device; the entry at index k is matched with the
        /// replacement at index k of promotGames_Addition, and RequestAdditionResourceSuccess
        /// removes both at the same index.
        /// </summary>
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotGames_Installed = new List<PromotResponseBodyGameInfoAndResource>();
        /// <summary>
        /// Un-promoted games chosen to replace installed ones while their full promoted resources
        /// are being requested.
        /// </summary>
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> promotGames_Addition = new List<PromotResponseBodyGameInfoAndResource>();
        #endregion

        #region
        /// <summary>
        /// Next un-promoted page to request, starting at 1; -1 means a page came back empty and the
        /// list has ended.
        /// </summary>
        [Header("UnPromot Game Infos")]
        [SerializeField]
        int unPromotGamesCurrentPage = 1;
        /// <summary>
        /// Page size learned from the first non-empty un-promoted page, counted before culling;
        /// while it is -1 InvokeUnPromotGameInfosCallback answers no request.
        /// </summary>
        [SerializeField]
        int unPromotGamesPageElementCount = -1;

        /// <summary>
        /// When set, installed un-promoted games are dropped as each page arrives, and replacement
        /// picking skips its own install check.
        /// </summary>
        [SerializeField]
        bool cullInstalledUnPromotGames = true;
        
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> unPromotGames = new List<PromotResponseBodyGameInfoAndResource>();
        /// <summary>
        /// Un-promoted pages are requested with icons only, and banner candidates are also required
        /// to have these types.
        /// </summary>
        PromotResourceType[] unPromotResourceTypes = new PromotResourceType[] { PromotResourceType.Icon };
        #endregion
        
        #region
        /// <summary>
        /// How many leading games in each candidate list get their resource loads forced by
        /// readiness checks; later games only use loaders that already exist, and zero or less
        /// forces every game.
        /// </summary>
        [Header("Resource Loader Infos")]
        [SerializeField]
        int preLoadPromotInstitalResourceCount = 2;
        
        /// <summary>
        /// Cap on concurrent downloads, with zero or less meaning no cap; loaders over the cap wait
        /// in waitingInfoLoaderList.
        /// </summary>
        [SerializeField]
        int maxResourceLoading = 5;
        /// <summary>
        /// Loaders whose download coroutine has been started, including ones still inside their
        /// start delay.
        /// </summary>
        [SerializeField]
        List<PromotResourceInfoLoader> inRequestingInfoLoaderList = new List<PromotResourceInfoLoader>();
        /// <summary>
        /// Loaders queued for a free slot; failed loaders are put back at the front by
        /// EndLoadResourceDatas.
        /// </summary>
        [SerializeField]
        List<PromotResourceInfoLoader> waitingInfoLoaderList = new List<PromotResourceInfoLoader>();

        /// <summary>
        /// Every loader created so far, grouped by resource type through
        /// PromotResourceInfoLoaderArray.GetLoaders; Init(false) keeps only the ones that succeeded
        /// so their data is reused.
        /// </summary>
        public List<PromotResourceInfoLoaderArray> items = new List<PromotResourceInfoLoaderArray>();

        /// <summary>
        /// A failed download counts as an expired URL only when its error contains expireErrorCode
        /// and its response body contains expireErrorKeyWord.
        /// </summary>
        string expireErrorCode = "403";
        string expireErrorKeyWord = "<Expires>";
        /// <summary>
        /// Number of expired URLs that makes AddExpireResourceUrl call Init(false); at zero or less
        /// the first expired URL does it.
        /// </summary>
        public int maxExpiresResourceUrlCount;
        [SerializeField]
        List<PromotResourceInfoLoader> expiresUrlInfoLoaderList = new List<PromotResourceInfoLoader>();
        #endregion

        /// <summary>
        /// GameObjects currently holding the banner hidden; the banner stays hidden while any of
        /// them is alive.
        /// </summary>
        [Header("Banenr Infos")]

        [SerializeField]
        List<GameObject> lockBannerItems = new List<GameObject>();

        #region
        /// <summary>
        /// Minimum unscaled seconds between two sends of the same event kind.
        /// </summary>
        [Header("Resource Promot Events Info")]

        [SerializeField]
        float minSendEventOffsetTime = 60;
        /// <summary>
        /// Unscaled time of the last click send; starting from zero, it blocks sends until unscaled
        /// time passes minSendEventOffsetTime.
        /// </summary>
        [SerializeField]
        float preSendClickEventTime = 0;
        [SerializeField]
        float preSendDisplayEventTime = 0;

        /// <summary>
        /// Click events waiting for the next send; inSendingClickEventIds holds those in flight,
        /// which return here on failure.
        /// </summary>
        [SerializeField]
        List<PromotEventBodyPromotIDs> currentClickEventIds = new List<PromotEventBodyPromotIDs>();
        [SerializeField]
        List<PromotEventBodyPromotIDs> inSendingClickEventIds = new List<PromotEventBodyPromotIDs>();

        /// <summary>
        /// Display events waiting for the next send; inSendingDisplayedEventIds holds those in
        /// flight, which return here on failure.
        /// </summary>
        [SerializeField]
        List<PromotEventBodyPromotIDs> currentDisplayedEventIds = new List<PromotEventBodyPromotIDs>();
        [SerializeField]
        List<PromotEventBodyPromotIDs> inSendingDisplayedEventIds = new List<PromotEventBodyPromotIDs>();
        #endregion

        #region

        /// <summary>
        /// Pending callers of GetPromotGameInfos and GetUnPromotGameInfos; requests leave these
        /// lists once answered or once their GameObject is destroyed.
        /// </summary>
        [Header("Infos Request Callbacks Methods")]
        [SerializeField]
        List<GetGameInfoRequest> cacheGetPromotGameInfosCallbacks = new List<GetGameInfoRequest>();

        [SerializeField]
        List<GetGameInfoRequest> cacheGetUnPromotGameInfosCallbacks = new List<GetGameInfoRequest>();
        #endregion
        #endregion

        /// <summary>
        /// Scratch list reused by GetRandomGamsInfo so a pick does not allocate a copy; it is
        /// static and shared by all calls.
        /// </summary>
        static List<PromotResponseBodyGameInfoAndResource> temp_Cache_randomGamesList = new List<PromotResponseBodyGameInfoAndResource>();

        #region  Get Promot System Manager Singleton
        /// <summary>
        /// Returns the manager, searching the scene first; only when the first call finds none is
        /// the prefab named after this class loaded from Resources and instantiated. Once firstInit
        /// is cleared, a missing manager makes this return null, which is why LockBanner and
        /// UnLockBanner test _instance before calling it.
        /// </summary>
        public static PromotSystemManagers Instance()
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<PromotSystemManagers>();
                if (_instance != null)
                {
                    firstInit = false;
                }
                // Gives a found object the class name, the same name used as the Resources path
                // below.
                RenameInstance();
            }

            if (_instance == null && firstInit)
            {
                firstInit = false;
                _instance = GameObject.Instantiate(Resources.Load<GameObject>(GetTargetName())).GetComponent<PromotSystemManagers>();
                RenameInstance();
            }
            return _instance;
        }
        static void RenameInstance()
        {
            if (_instance != null)
            {
                _instance.gameObject.name = GetTargetName();
            }
        }
        static string GetTargetName()
        {
            return typeof(PromotSystemManagers).Name;
        }
        #endregion
        /// <summary>
        /// Editor simulation rolls a new random number on every call, so the same game can be
        /// reported installed by one check and not by the next; outside it PromotPlatForm decides.
        /// </summary>
        public bool IsInstalled(PromotResponseBodyGameInfo gameInfo)
        {
            if (simulateInstallInEditor && Application.isEditor)
            {
                bool value = false;
                if (UnityEngine.Random.Range(0f, 1f) < 0.25f)
                {
                    PromotDebug.LogError("Simulate " + gameInfo.name + " is Installed");
                    value = true;
                }
                return value;
            }
            else
            {
                return PromotPlatForm.IsInstalled(gameInfo);
            }

        }
        #region Promot Platform
        /// <summary>
        /// Reads Application.bundleIdentifier on first use and whenever the stored value is empty;
        /// the setter overrides what server requests send.
        /// </summary>
        public string bundle
        {
            get
            {
                if (string.IsNullOrEmpty(_bundle))
                {
                    _bundle = Application.bundleIdentifier;
                }
                return _bundle;
            }
            set
            {
                _bundle = value;
            }
        }

        public PromotPlatformType platform
        {
            get
            {
                if (_platform == PromotPlatformType.Unknown)
                {
                    _platform = DetectPromotPlayformType();
                }
                return _platform;
            }
            set
            {
                _platform = value;
            }
        }
        /// <summary>
        /// Any runtime other than the iPhone player, the editor included, is treated as Android.
        /// </summary>
        private PromotPlatformType DetectPromotPlayformType()
        {
            PromotPlatformType result = PromotPlatformType.Android;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                result = PromotPlatformType.IOS;
            }
            return result;
        }
        #endregion

        #region Cache Promot Action Call Backs
        /// <summary>
        /// True only while the more-games object exists and is itself active; the activity of its
        /// parents is not considered.
        /// </summary>
        public bool InShowingPromotMoregames
        {
            get
            {
                return currentPromotMoregames != null && currentPromotMoregames.gameObject.activeSelf;
            }
        }
        
        #endregion


        #region  Promot List Infos

        /// <summary>
        /// Reads and writes the flag inside promotFlag, so replacing promotFlag with a server reply
        /// changes it too.
        /// </summary>
        public bool enablePromot
        {
            get
            {
                return promotFlag.enable_promote_other;
            }
            private set
            {
                promotFlag.enable_promote_other = value;
            }
        }

        /// <summary>
        /// Reports zero while promotion is disabled, even if promotGames still holds games.
        /// </summary>
        public int promotGamesCount
        {
            get
            {
                if (!enablePromot)
                {
                    return 0;
                }
                return promotGames.Count;
            }
        }

        public bool hasLoadPromotGameList
        {
            get
            {
                return promotGamesCount > 0;
            }
        }
        /// <summary>
        /// Linear search of promotGames_Addition by game_id, returning -1 when absent; the index
        /// also addresses the matching installed game.
        /// </summary>
        int GetAdditionGameIndex(string game_id)
        {
            for (int i = 0; i < promotGames_Addition.Count; i++)
            {
                if (game_id == promotGames_Addition[i].game_id)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region  Lock Banner Display
        /// <summary>
        /// Drops destroyed lock holders before counting, so a lock whose object was destroyed
        /// without UnLockBanner no longer hides the banner.
        /// </summary>
        bool CheckIsLockBanner()
        {
            bool value = false;
            ClearNullLockBannerItems();
            if (lockBannerItems.Count > 0)
            {
                value = true;
            }
            return value;
        }
        /// <summary>
        /// Unity's == null is true for destroyed GameObjects; stepping i back after RemoveAt keeps
        /// the element that shifted into slot i from being skipped.
        /// </summary>
        void ClearNullLockBannerItems()
        {
            for (int i = 0; i < lockBannerItems.Count; i++)
            {
                if (lockBannerItems[i] == null)
                {
                    lockBannerItems.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Asks the live instance whether a banner game is ready, a check that can itself start
        /// resource loads.
        /// </summary>
        static bool bannerLoaded
        {
            get
            {
                return Instance().IsPromotBannerReady();
            }
        }
        /// <summary>
        /// True only when the banner is wanted, a banner game is ready, no lock is held and a
        /// banner object exists.
        /// </summary>
        public static bool IsInShowingBanner()
        {
            return isBannerWantShowNow && bannerLoaded && !Instance().CheckIsLockBanner() && Instance().currentPromotBannerItem != null;
        }
        #endregion

        // normal promot api ...............................................start
        #region normal promot api
        void Start()
        {
            // Keeps the manager and its running coroutines alive across scene loads.
            DontDestroyOnLoad(this.gameObject);
            SetDebug();
            Init();
        }
        [ContextMenu("SetDebug")]
        void SetDebug()
        {
            SetDebug(debugFlag);
        }
        public static void SetDebug(bool debugFlag)
        {
            PromotDebug.SetDebug(debugFlag);
        }
        void Update()
        {
            // Adopts this object as the singleton when none is set yet.
            if (_instance == null)
            {
                _instance = this;
            }

            if (string.IsNullOrEmpty(nowLoadScene))
            {
                // While no scene name is stored, the name is only recorded and no install check
                // runs.
                nowLoadScene = Application.loadedLevelName;
            }
            else
            {
                if (nowLoadScene != Application.loadedLevelName)
                {
                    CheckAndRemoveInstallGames();
                }
            }
        }

        [ContextMenu("Init")]
        public void Init()
        {
            Init(true);
        }

        /// <summary>
        /// Resets the manager and restarts the server chain. With forceClearAll every loader is
        /// discarded and the flag is requested again; without it, loaders that already succeeded
        /// are kept, the current promotFlag is reused and only the promoted list is requested,
        /// which is how expired URLs and an emptied game list are handled.
        /// </summary>
        public void Init(bool forceClearAll)
        {
            // Stops pending server requests and downloads started by this component first, so none
            // of their callbacks refill the lists cleared below.
            StopAllCoroutines();

            #region Clear Promot Items
            // The destroyed views are not set to null here; Unity's null check reports them as
            // null once destruction completes at the end of the frame.
            if (currentPromotBannerItem != null)
            {
                GameObject.Destroy(currentPromotBannerItem.gameObject);
            }
            if (currentPromotInterstital != null)
            {
                GameObject.Destroy(currentPromotInterstital.gameObject);
            }
            if (currentFullScreenPromotInterstital != null)
            {
                GameObject.Destroy(currentFullScreenPromotInterstital.gameObject);
            }
            if (currentPromotMoregames != null)
            {
                GameObject.Destroy(currentPromotMoregames.gameObject);
            }
            #endregion

            #region Clear Promot Infos
            hasRetryRequestPromotFlag = false;
            hasRetryRequestPromotList = false;

            promotGames.Clear();
            promotBannerResourceReadyGames.Clear();

            promotInstitalGames.Clear();
            promotInstitalResourceReadyGames.Clear();

            promotFullScreenInstitalGames.Clear();
            promotFullScreenInstitalResourceReadyGames.Clear();

            promotGames_Installed.Clear();
            promotGames_Addition.Clear();

            unPromotGamesCurrentPage = 1;
            unPromotGamesPageElementCount = -1;
            unPromotGames.Clear();
            #endregion

            #region Clear All Source Infos
            inRequestingInfoLoaderList.Clear();
            waitingInfoLoaderList.Clear();
            expiresUrlInfoLoaderList.Clear();

            if (forceClearAll)
            {
                items.Clear();
            }
            else
            {
                // Loaders that were mid-download were stopped above, so every loader that has not
                // succeeded is removed and gets recreated by the next readiness check.
                for (int i = 0; i < items.Count; i++)
                {
                    List<PromotResourceInfoLoader> itemLoaders = items[i].loaders;
                    for (int k = 0; k < itemLoaders.Count; k++)
                    {
                        if (itemLoaders[k].state != PromotResourceInfoLoaderState.Success)
                        {
                            itemLoaders.RemoveAt(k);
                            k--;
                        }
                    }
                }
            }
            #endregion

            #region Clear Banner Infos
            lockBannerItems.Clear();

            // The banner wish and options are reset too, so the banner must be shown again
            // explicitly after Init.
            isBannerWantShowNow = false;
            preBannerShowOptions = new PromotBannerShowOptions();
            #endregion

            #region Clear Promot Events Infos
            preSendClickEventTime = 0;
            preSendDisplayEventTime = 0;

            currentClickEventIds.Clear();
            inSendingClickEventIds.Clear();

            currentDisplayedEventIds.Clear();
            inSendingDisplayedEventIds.Clear();
            #endregion


            cacheGetPromotGameInfosCallbacks.Clear();
            cacheGetUnPromotGameInfosCallbacks.Clear();

            if (forceClearAll)
            {
                RequestPromotFlagFromServer();
            }
            else
            {
                // Skips the flag request; enablePromot keeps the value from the last flag reply.
                RequestPromotListFromServer();
            }
        }

        /// <summary>
        /// Mirrors ServerConnector.inActioning; GetUnPromotGameInfos only starts a page request
        /// when this is false.
        /// </summary>
        public bool inActioning()
        {
            return ServerConnector.inActioning;
        }
        #endregion normal promot api

        #region Resource Infos 
        
        /// <summary>
        /// Finds the loader list for the resource's type and delegates to the overload below; a
        /// null resource gives null.
        /// </summary>
        public PromotResourceInfoLoader GetResourceLoader(bool forceLoad, PromotResponseBodyResourceInfo resourceInfo)
        {
            if (resourceInfo == null)
            {
                return null;
            }

            List<PromotResourceInfoLoader> items = PromotResourceInfoLoaderArray.GetLoaders(ref this.items, resourceInfo.resource_type);
            return GetResourceLoader(forceLoad, ref items, resourceInfo);
        }
        /// <summary>
        /// Looks up an existing loader for the resource, resetting it when the md5 has changed. A
        /// missing loader is created only when forceLoad is set. Any loader found or created goes
        /// to StartLoadResourceDatas, which ignores loaders that succeeded or are in flight, so
        /// repeated calls act as a poll. Example: a game past the preload limit with no loader yet
        /// returns null and starts nothing.
        /// </summary>
        public PromotResourceInfoLoader GetResourceLoader(bool forceLoad, ref List<PromotResourceInfoLoader> items, PromotResponseBodyResourceInfo resourceInfo)
        {
            if (resourceInfo == null)
            {
                return null;
            }
            int index = PromotResourceInfoLoader.IndexOf(items, resourceInfo);
            PromotResourceInfoLoader loader = index == -1 ? null : items[index];
            if (loader != null && loader.resourceInfo.md5 != resourceInfo.md5)
            {
                loader.ResetInfo(resourceInfo);
            }
            if (loader == null && forceLoad)
            {
                loader = new PromotResourceInfoLoader(resourceInfo);
                items.Add(loader);
            }
            if (loader != null)
            {
                StartLoadResourceDatas(loader);
            }
            return loader;
        }
        /// <summary>
        /// Coroutine that downloads one resource; a positive delay keeps the loader in
        /// DelayInRequesting while it waits. The bytes, or null on error, are handed to the loader,
        /// then the queues are settled before the next step.
        /// </summary>
        IEnumerator LoadResourceDatas(PromotResourceInfoLoader infoLoader, float delay)
        {
            if (delay > 0)
            {
                infoLoader.state = PromotResourceInfoLoaderState.DelayInRequesting;
                yield return new WaitForSeconds(delay); ;
            }

            infoLoader.state = PromotResourceInfoLoaderState.InRequesting;
            string url = infoLoader.resourceInfo.url;
            WWW wwwimg = new WWW(url);
            yield return wwwimg;
            if (string.IsNullOrEmpty(wwwimg.error))
            {
                infoLoader.state = PromotResourceInfoLoaderState.Success;
                infoLoader.SetData(wwwimg.bytes);
            }
            else
            {
                infoLoader.state = PromotResourceInfoLoaderState.Failed;
                infoLoader.SetData(null);
            }
            // Queues are updated before the next load starts, so the slot freed here counts in
            // StartLoadNextResourceDatas.
            EndLoadResourceDatas(infoLoader);
            // An expired URL does not pull the next load and counts toward re-initialising
            // instead; any other outcome pulls the next waiting loader.
            if (CheckExpireResourceUrl(wwwimg))
            {
                AddExpireResourceUrl(infoLoader);
            }
            else
            {
                StartLoadNextResourceDatas();
            }
        }

        public void StartLoadNextResourceDatas()
        {
            StartLoadNextResourceDatas(false);
        }
        /// <summary>
        /// Starts at most one waiting loader, and only if a download slot is free. A failed head is
        /// moved to the back when the loader behind it has not failed, so fresh loads go first;
        /// failed loaders start only when reloadFail is set. Example: waiting [A Failed, B
        /// DelayInRequesting] becomes [B, A] and B starts, while [A Failed, B Failed] starts
        /// nothing unless reloadFail is true.
        /// </summary>
        public void StartLoadNextResourceDatas(bool reloadFail)
        {
            lock(loaderListLockObj)
            {
                if (waitingInfoLoaderList.Count > 0)
                {
                    if (maxResourceLoading <= 0 || inRequestingInfoLoaderList.Count < maxResourceLoading)
                    {
                        //obtain the first loader
                        PromotResourceInfoLoader loader = waitingInfoLoaderList[0];
                        if (!reloadFail && loader.state == PromotResourceInfoLoaderState.Failed && waitingInfoLoaderList.Count > 1 && waitingInfoLoaderList[1].state != PromotResourceInfoLoaderState.Failed)
                        {
                            waitingInfoLoaderList.RemoveAt(0);
                            waitingInfoLoaderList.Add(loader);
                            loader = waitingInfoLoaderList[0];
                        }

                        if (reloadFail || loader.state != PromotResourceInfoLoaderState.Failed)
                        {
                            StartLoadResourceDatas(loader);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Retries one loader after failReconnectDelay seconds, under the same slot limit as any
        /// other load.
        /// </summary>
        public void StartReLoadFailResourceDatas(PromotResourceInfoLoader infoLoader)
        {
            StartLoadResourceDatas(infoLoader, failReconnectDelay);
        }
        void StartLoadResourceDatas(PromotResourceInfoLoader infoLoader)
        {
            StartLoadResourceDatas(infoLoader, 0);
        }
        /// <summary>
        /// Skips loaders that already succeeded or are already in flight. With a free slot the
        /// loader moves from waiting to in-requesting and its coroutine starts; otherwise it is
        /// marked DelayInRequesting and queued. Example: with maxResourceLoading 5 and five loads
        /// running, a sixth waits until one finishes and StartLoadNextResourceDatas picks it up.
        /// </summary>
        void StartLoadResourceDatas(PromotResourceInfoLoader infoLoader, float delay)
        {
            if (infoLoader.state == PromotResourceInfoLoaderState.Success || (infoLoader.InRequesting && PromotResourceInfoLoader.Contains(inRequestingInfoLoaderList, infoLoader)))
            {
                return;
            }

            if (maxResourceLoading <= 0 || inRequestingInfoLoaderList.Count < maxResourceLoading)
            {
                PromotResourceInfoLoader.RemoveWithCheck(ref waitingInfoLoaderList, infoLoader);
                PromotResourceInfoLoader.AddWithCheck(ref inRequestingInfoLoaderList, infoLoader);
                StartCoroutine(LoadResourceDatas(infoLoader, delay));
                return;
            }
            infoLoader.state = PromotResourceInfoLoaderState.DelayInRequesting;
            PromotResourceInfoLoader.AddWithCheck(ref waitingInfoLoaderList, infoLoader);
        }
        void EndLoadResourceDatas(PromotResourceInfoLoader infoLoader)
        {
            // Only finished loaders are settled; one still in a requesting state is left where it
            // is.
            if (infoLoader.state != PromotResourceInfoLoaderState.Success && infoLoader.state != PromotResourceInfoLoaderState.Failed)
            {
                return;
            }

            lock (loaderListLockObj)
            {
                // A failed loader returns to the front of the waiting queue, so it is the first
                // one StartLoadNextResourceDatas looks at.
                if (infoLoader.state != PromotResourceInfoLoaderState.Success && !PromotResourceInfoLoader.Contains(waitingInfoLoaderList, infoLoader))
                {
                    waitingInfoLoaderList.Insert(0, infoLoader);
                }
                PromotResourceInfoLoader.RemoveWithCheck(ref inRequestingInfoLoaderList, infoLoader);
            }
        }
        /// <summary>
        /// Requires an error plus both markers, with the error text and the response body checked
        /// separately.
        /// </summary>
        bool CheckExpireResourceUrl(WWW wwwimg)
        {
            return !string.IsNullOrEmpty(wwwimg.error) && wwwimg.error.Contains(expireErrorCode) && wwwimg.text.Contains(expireErrorKeyWord);
        }
        /// <summary>
        /// Counts expired loaders; reaching maxExpiresResourceUrlCount calls Init(false), which
        /// requests the promoted list again while keeping loaders that succeeded.
        /// </summary>
        void AddExpireResourceUrl(PromotResourceInfoLoader infoLoader)
        {
            expiresUrlInfoLoaderList.Add(infoLoader);
            if (expiresUrlInfoLoaderList.Count >= maxExpiresResourceUrlCount)
            {
                Init(false);
            }
        }
        #endregion

        #region Request From Server
        /// <summary>
        /// First step of the server chain; its success handler continues with the promoted list.
        /// </summary>
        public void RequestPromotFlagFromServer()
        {
            PromotDebug.PrintMessage("RequestPromotFlagFromServer:", this.gameObject);
            StartCoroutine(ServerConnector.RequestGamePromotFlag(bundle, platform, RequestPromotFlagSuccess, RequestPromotFlagFail));
        }
        /// <summary>
        /// The reply replaces promotFlag as a whole, which also sets enablePromot; the game-start
        /// event and the list request follow regardless, and RequestPromotListFromServer stops on
        /// its own when promotion is disabled.
        /// </summary>
        void RequestPromotFlagSuccess(PromotResponseBodyPromotFlag resultPromotFlag)
        {
            PromotDebug.PrintMessage("RequestPromotFlagSuccess:" + resultPromotFlag.ResponeState(), this.gameObject);
            promotFlag = resultPromotFlag;
            SendGameStartEventToServer();
            RequestPromotListFromServer();
        }
        /// <summary>
        /// Retries once; a second failure ends the chain until the next Init.
        /// </summary>
        void RequestPromotFlagFail(string failInfo)
        {
            PromotDebug.LogError("RequestPromotFlagFail:" + failInfo, this.gameObject);
            if (!hasRetryRequestPromotFlag)
            {
                hasRetryRequestPromotFlag = true;
                PromotDebug.PrintMessage("Retry RequestPromotFlagFromServer");
                RequestPromotFlagFromServer();
            }
        }

        /// <summary>
        /// When promotion is disabled the fail handler is called directly, and it does not retry in
        /// that case.
        /// </summary>
        public void RequestPromotListFromServer()
        {
            PromotDebug.PrintMessage("RequestPromotListFromServer:", this.gameObject);
            if (!enablePromot)
            {
                RequestPromotListFail("Has Disable Promot");
                return;
            }
            StartCoroutine(ServerConnector.RequestPromotGameList(bundle, platform, RequestPromotListSuccess, RequestPromotListFail, promotListResourceTypes));
        }
        /// <summary>
        /// Rebuilds the promoted lists from a fresh reply: inner and external games are merged,
        /// installed ones moved to promotGames_Installed and interstitial candidates built.
        /// Readiness checks then start resource preloads, and the un-promoted page request follows,
        /// which can supply replacements for installed games. Any exception is logged and the rest
        /// of the handler is skipped.
        /// </summary>
        void RequestPromotListSuccess(PromotResponseBodyOnPromotGames resultPromotGames)
        {
            try
            {
                promotGames.Clear();
                promotGames_Installed.Clear();
                int count = 0;
                if (resultPromotGames.inner_games != null)
                {
                    count += resultPromotGames.inner_games.Count;
                    promotGames.AddRange(resultPromotGames.inner_games);
                }
                if (resultPromotGames.ext_games != null)
                {
                    count += resultPromotGames.ext_games.Count;
                    promotGames.AddRange(resultPromotGames.ext_games);
                }

                PromotDebug.PrintMessage("RequestPromotListSuccess:" + resultPromotGames.ResponeState() + ", game count:" + count, this.gameObject);

                #region Cull Installed Games
                // Stepping i back after RemoveAt keeps the game that shifted into slot i from
                // being skipped.
                for (int i = 0; i < promotGames.Count; i++)
                {
                    if (IsInstalled(promotGames[i]))
                    {
                        PromotDebug.LogError("promotGames " + promotGames[i].name + " is installed");
                        promotGames_Installed.Add(promotGames[i]);
                        promotGames.RemoveAt(i);
                        i--;
                    }
                }
                #endregion

                #region Fill & Check Interstitial Game List
                promotInstitalGames.Clear();
                for (int i = 0; i < promotGames.Count; i++)
                {
                    if (promotGames[i].interstitial)
                    {
                        promotInstitalGames.Add(promotGames[i]);
                    }
                }
                // When the server flags no game for interstitials, every promoted game becomes a
                // candidate.
                if (promotInstitalGames.Count == 0)
                {
                    promotInstitalGames.AddRange(promotGames);
                }

                // Full-screen candidates start from the same set and are then culled against their
                // own resource types.
                promotFullScreenInstitalGames.Clear();
                promotFullScreenInstitalGames.AddRange(promotInstitalGames);

                CullUnMatchResourceTypesGameList(ref promotInstitalGames, promotInstitalResourceTypes);
                CullUnMatchResourceTypesGameList(ref promotFullScreenInstitalGames, promotFullScreenInstitalResourceTypes);

                promotInstitalResourceReadyGames.Clear();
                promotFullScreenInstitalResourceReadyGames.Clear();
                // Return values are unused; these calls rebuild the ready lists and start loads
                // for the first preLoadPromotInstitalResourceCount games. Full-screen resources
                // start loading when full-screen readiness is first checked.
                IsPromotBannerReady();
                IsPromotInterstitialReady();
                #endregion

                #region Load Additon And UnPromot Games
                RequestUnPromotListFromServer();
                #endregion

            }
            catch (Exception e)
            {
                PromotDebug.LogError("Callback Excute Error:" + e.Message);
            }
        }

        void RequestPromotListFail(string failInfo)
        {
            PromotDebug.LogError("RequestPromotListFail:" + failInfo, this.gameObject);
            if (enablePromot)
            {
                if (!hasRetryRequestPromotList)
                {
                    hasRetryRequestPromotList = true;
                    PromotDebug.PrintMessage("Retry RequestPromotListFromServer");
                    RequestPromotListFromServer();
                }
            }
        }
        [ContextMenu("CheckAndRemoveInstallGames")]
        public void CheckAndRemoveInstallGames()
        {
            nowLoadScene = Application.loadedLevelName;
            if (!enablePromot || promotGames.Count == 0)
            {
                PromotDebug.PrintMessage("CheckAndRemoveInstallGameCount :  enablePromot -> " + enablePromot + " -> promotGames count -> " + promotGames.Count);
                return;
            }

            // IDs are collected first so the scan over promotGames is not disturbed by removals
            // from it.
            List<string> removeGameIDs = new List<string>();
            for (int i = 0; i < promotGames.Count; i++)
            {
                if (IsInstalled(promotGames[i]))
                {
                    removeGameIDs.Add(promotGames[i].game_id);
                }
            }

            for (int i = 0; i < removeGameIDs.Count; i++)
            {
                RemoveInstallGameFromList(ref promotGames, removeGameIDs[i]);
                RemoveInstallGameFromList(ref promotBannerResourceReadyGames, removeGameIDs[i]);

                RemoveInstallGameFromList(ref promotInstitalGames, removeGameIDs[i]);
                RemoveInstallGameFromList(ref promotInstitalResourceReadyGames, removeGameIDs[i]);

                RemoveInstallGameFromList(ref promotFullScreenInstitalGames, removeGameIDs[i]);
                RemoveInstallGameFromList(ref promotFullScreenInstitalResourceReadyGames, removeGameIDs[i]);
            }
            PromotDebug.PrintMessage("CheckAndRemoveInstallGames : Remove Count :" + removeGameIDs.Count);
            if (removeGameIDs.Count > 0 && promotGames.Count == 0)
            {
                PromotDebug.LogError("CheckAndRemoveInstallGames : Empty Game List -->  Init :");
                Init(false);
            }
        }
        /// <summary>
        /// Removes every entry with the id, not only the first.
        /// </summary>
        public static void RemoveInstallGameFromList(ref List<PromotResponseBodyGameInfoAndResource> list, string gameid)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (list[j].game_id == gameid)
                {
                    list.RemoveAt(j);
                    j--;
                }
            }
        }


        /// <summary>
        /// -1 is set when a page comes back empty.
        /// </summary>
        public bool HasReachUnPromotListEnd()
        {
            return unPromotGamesCurrentPage == -1;
        }
        /// <summary>
        /// Requests the current page only while promotion is enabled and the end has not been
        /// reached; otherwise the fail handler only logs.
        /// </summary>
        public void RequestUnPromotListFromServer()
        {
            PromotDebug.PrintMessage("RequestUnPromotListFromServer : target Page " + unPromotGamesCurrentPage, this.gameObject);
            if (enablePromot)
            {
                if (!HasReachUnPromotListEnd())
                {
                    StartCoroutine(ServerConnector.RequestUnPromotGameList(bundle, platform, unPromotGamesCurrentPage, RequestUnPromotListSuccess, RequestUnPromotListFail, unPromotResourceTypes));
                }
                else
                {
                    RequestUnPromotListFail("Has Reach The End");
                }
            }
            else
            {
                RequestUnPromotListFail("Has Disable Promot");
            }
        }
        /// <summary>
        /// Handles one un-promoted page. A non-empty page advances the page counter, is culled by
        /// resource type and optionally by install state, then fills replacement slots for
        /// installed promoted games before the rest is appended to unPromotGames. Pending
        /// un-promoted requests are answered afterwards, and if any remain another page is
        /// requested, so pages keep loading until every request is met or the list ends.
        /// </summary>
        void RequestUnPromotListSuccess(PromotResponseBodyUnPromotGames resultUnPromotGames)
        {
            try
            {
                List<PromotResponseBodyGameInfoAndResource> _UnPromotGames = new List<PromotResponseBodyGameInfoAndResource>();
                if (resultUnPromotGames.games != null && resultUnPromotGames.games.Count > 0)
                {
                    _UnPromotGames.AddRange(resultUnPromotGames.games);
                }
                PromotDebug.PrintMessage("GetUnPromotListSuccess:" + resultUnPromotGames.ResponeState() + ", current page :" + unPromotGamesCurrentPage + ", game Count :" + _UnPromotGames.Count, this.gameObject);

                if (_UnPromotGames.Count == 0)
                {
                    PromotDebug.PrintMessage("RequestUnPromotListSuccess Reach End page :" + unPromotGamesCurrentPage, this.gameObject);
                    // A page with no games sets the page number to -1, which
                    // HasReachUnPromotListEnd treats as the end; later requests then report
                    // failure without contacting the server. No game can replace an installed
                    // one, so the promoted list is handed out as it is.
                    unPromotGamesCurrentPage = -1;
                    InvokePromotGameInfosCallback();
                }
                else
                {
                    unPromotGamesCurrentPage = unPromotGamesCurrentPage + 1;
                    // Page size comes from the first non-empty page before culling, so requests
                    // are paged by the server's count.
                    if (unPromotGamesPageElementCount <= 0)
                    {
                        unPromotGamesPageElementCount = _UnPromotGames.Count;
                    }

                    CullUnMatchResourceTypesGameList(ref _UnPromotGames, unPromotResourceTypes);

                    #region Cull Promot Games Which Have Installed
                    if (cullInstalledUnPromotGames)
                    {
                        for (int i = 0; i < _UnPromotGames.Count; i++)
                        {
                            if (IsInstalled(_UnPromotGames[i]))
                            {
                                PromotDebug.LogError("UnPromot Game  " + _UnPromotGames[i].name + " is installed");
                                _UnPromotGames.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    #endregion

                    // Replacement runs only while some installed game lacks a replacement.
                    // Example: 3 installed, 1 addition and page [U0, U1, U2, U3] give slots 1 and
                    // 2 the games U0 and U1, which leave the page, and U2 and U3 go to
                    // unPromotGames.
                    if (promotGames_Installed.Count > promotGames_Addition.Count && _UnPromotGames.Count > 0)
                    {
                        List<PromotResponseBodyGameInfoAndResource> add_games = new List<PromotResponseBodyGameInfoAndResource>();

                        int additionSize = promotGames_Addition.Count;
                        List<int> replaceIndexs = new List<int>();
                        for (int i = additionSize; i < promotGames_Installed.Count; i++)
                        {
                            // Slot i takes the page game at offset i minus additionSize; slots
                            // past the end of the page stay open for a later page.
                            int index = i - additionSize;
                            if (index >= _UnPromotGames.Count)
                            {
                                continue;
                            }
                            try
                            {
                                // When installed games were already culled above, the install
                                // check is skipped here.
                                if (cullInstalledUnPromotGames || !IsInstalled(_UnPromotGames[index]))
                                {
                                    PromotDebug.LogError("Replace Promot Target :" + promotGames_Installed[i].ToString() + " with :" + _UnPromotGames[index].ToString());
                                    promotGames_Addition.Add(_UnPromotGames[index]);
                                    add_games.Add(_UnPromotGames[index]);
                                    replaceIndexs.Add(index);
                                }
                            }
                            catch (Exception e)
                            {
                                PromotDebug.LogError("Deal Addition Game Error At "+ _UnPromotGames[index].name + ", Error:" + e.Message);
                            }
                        }
                        // Removing from the highest recorded index down keeps the lower recorded
                        // indexes valid.
                        for (int i = replaceIndexs.Count - 1; i >= 0; i--)
                        {
                            _UnPromotGames.RemoveAt(replaceIndexs[i]);
                        }
                        // With replacements pending, promoted callbacks wait for their resources;
                        // otherwise they run now.
                        if (add_games.Count > 0)
                        {
                            RequestAdditionResourceFromServer(add_games);
                        }
                        else
                        {
                            InvokePromotGameInfosCallback();
                        }
                    }
                    else
                    {
                        InvokePromotGameInfosCallback();
                    }

                    // Games not used as replacements become available to GetUnPromotGameInfos
                    // callers.
                    unPromotGames.AddRange(_UnPromotGames);
                }
                
                InvokeUnPromotGameInfosCallback();
                // Requests still pending need more games, so the next page is requested; once the
                // list has ended this only reaches the fail handler.
                if (cacheGetUnPromotGameInfosCallbacks.Count > 0)
                {
                    RequestUnPromotListFromServer();
                }
            }
            catch (Exception e)
            {
                PromotDebug.LogError("RequestUnPromotListSuccess Error:" + e.Message, this.gameObject);
            }
        }
        void RequestUnPromotListFail(string failInfo)
        {
            PromotDebug.LogError("RequestUnPromotListFail:" + failInfo, this.gameObject);
        }

        /// <summary>
        /// Removes games missing any of the given types; an empty type array keeps every game.
        /// </summary>
        public static void CullUnMatchResourceTypesGameList(ref List<PromotResponseBodyGameInfoAndResource> list, params PromotResourceType[] array)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (!ContainTargetResourceTypes(list[j], array))
                {
                    list.RemoveAt(j);
                    j--;
                    continue;
                }
            }
        }
        /// <summary>
        /// True when the game has a resource for every type, and therefore true for an empty array.
        /// </summary>
        public static bool ContainTargetResourceTypes(PromotResponseBodyGameInfoAndResource info, params PromotResourceType[] array)
        {
            bool flag = true;
            for (int i = 0; i < array.Length; i++)
            {
                if (info.GetResource(array[i]) == null)
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// Requests the full promoted resource types for all replacement games in one call;
        /// RequestAdditionResourceSuccess handles the reply.
        /// </summary>
        void RequestAdditionResourceFromServer(List<PromotResponseBodyGameInfoAndResource> addition)
        {
            if (enablePromot)
            {
                List<string> resourceTypeStrings = JsonCustom.EnumIntToString(promotListResourceTypes);
                List<PromotRequestBodyGameResource> additionBody = new List<PromotRequestBodyGameResource>();

                for (int i = 0; i < addition.Count; i++)
                {
                    additionBody.Add(new PromotRequestBodyGameResource(addition[i].game_id, resourceTypeStrings));
                }
                StartCoroutine(ServerConnector.RequestGamePromotResources(RequestAdditionResourceSuccess, RequestAdditionResourceFail, additionBody.ToArray()));
            }
            else
            {
                RequestAdditionResourceFail("Has Disable Promot");
            }
        }
        /// <summary>
        /// Matches each returned game to its replacement slot by game_id. A reply holding every
        /// promoted resource type copies its resources onto the stored replacement, which then
        /// joins promotGames; otherwise the replacement goes back to unPromotGames. Either way the
        /// replacement and its installed partner are removed at the same index, and promoted
        /// callbacks run at the end.
        /// </summary>
        void RequestAdditionResourceSuccess(PromotResponseBodyAdditionPromotGames AdditionGames)
        {
            try
            {
                List<PromotResponseBodyGameInfoAndResource> Addition = new List<PromotResponseBodyGameInfoAndResource>();
                if (AdditionGames.results != null && AdditionGames.results.Count > 0)
                {
                    Addition.AddRange(AdditionGames.results);
                }
                PromotDebug.PrintMessage("RequestAdditionResourceSuccess: result count " + Addition.Count + " old Promot Game Count " + promotGames.Count, this.gameObject);
                for (int i = 0; i < Addition.Count; i++)
                {
                    int index = GetAdditionGameIndex(Addition[i].game_id);
                    if (index != -1)
                    {
                        try
                        {
                            if (ContainTargetResourceTypes(Addition[i], promotListResourceTypes))
                            {
                                PromotResponseBodyGameInfoAndResource info = promotGames_Addition[index];
                                info.resources.Clear();
                                info.resources.AddRange(Addition[i].resources);
                                promotGames.Add(info);
                                PromotDebug.PrintMessage("Replace Promot Success :" + promotGames_Installed[index].ToString() + " with :" + info.ToString());
                            }
                            else
                            {
                                PromotDebug.LogError("Replace Promot Fail, Un Contain Promot Resource Type return back to unPromot " + promotGames_Addition[index].name);
                                unPromotGames.Add(promotGames_Addition[index]);
                            }
                            promotGames_Addition.RemoveAt(index);
                            promotGames_Installed.RemoveAt(index);
                        }
                        catch (Exception e)
                        {
                            PromotDebug.LogError("Error Deal Addition Game Id:" + Addition[i].game_id + "->" + e.Message, this.gameObject);
                        }
                    }
                    else
                    {
                        PromotDebug.LogError("Unknow Addition Game Id:" + Addition[i].game_id, this.gameObject);
                    }
                }

                this.InvokePromotGameInfosCallback();
            }
            catch (Exception e)
            {
                PromotDebug.LogError("RequestAdditionResourceSuccess exception:" + e.Message, this.gameObject);
            }
        }
        /// <summary>
        /// Every replacement goes back to the front of unPromotGames in its original order, since
        /// inserting from the last one down at index 0 preserves it. Installed games stay listed,
        /// so a later page can fill their slots again.
        /// </summary>
        void RequestAdditionResourceFail(string failInfo)
        {
            PromotDebug.LogError("RequestAdditionResourceFail:" + failInfo, this.gameObject);
            for (int i = promotGames_Addition.Count - 1; i >= 0; i--)
            {
                unPromotGames.Insert(0, promotGames_Addition[i]);
            }
            promotGames_Addition.Clear();
        }

        /// <summary>
        /// Sent after every successful flag reply; the result is only logged.
        /// </summary>
        void SendGameStartEventToServer()
        {
            StartCoroutine(ServerConnector.SendGameStartEvent(bundle, platform, SendGameStartEventSuccess, SendGameStartEventFail, false));
        }
        void SendGameStartEventSuccess(PromotResponseBodyMessage respone)
        {
            PromotDebug.PrintMessage("SendGameStartEventSuccess:" + respone.ToString());
        }
        void SendGameStartEventFail(string failInfo)
        {
            PromotDebug.LogError("SendGameStartEventFail:" + failInfo);
        }

        /// <summary>
        /// The click is queued and a send is attempted at once, subject to the send interval.
        /// </summary>
        public void AddClickEvent(PromotDetailFillItem item)
        {
            AddPromotEvents(ref currentClickEventIds, item);
            SendClickEventToServer();
        }
        void SendClickEventToServer()
        {
            SendPromotEventsToServer(ref preSendClickEventTime, minSendEventOffsetTime, ref currentClickEventIds, ref inSendingClickEventIds,SendClickEventCoroutine);
        }
        /// <summary>
        /// Sends a snapshot of the in-flight click events.
        /// </summary>
        void SendClickEventCoroutine()
        {
            StartCoroutine(ServerConnector.SendClickEvenst(SendClickEventSuccess, SendClickEventFail, false, inSendingClickEventIds.ToArray()));
        }
        void SendClickEventSuccess(PromotResponseBodyMessage respone)
        {
            SendPromotEventsSuccess(ref inSendingClickEventIds, SendClickEventSuccess, respone);
        }
        void SendClickEventFail(string failInfo)
        {
            SendPromotEventsFail(ref currentClickEventIds, ref inSendingClickEventIds, SendClickEventFail, failInfo);

        }

        public void AddDisplayedEvent(PromotDetailFillItem item)
        {
            AddDisplayedEvent(item, false);
        }
        /// <summary>
        /// Without checkSendCondition the event is only queued; queued events go out with the next
        /// send attempt that passes the interval.
        /// </summary>
        public void AddDisplayedEvent(PromotDetailFillItem item, bool checkSendCondition)
        {
            AddPromotEvents(ref currentDisplayedEventIds, item);
            if (checkSendCondition)
            {
                SendDisplayedEventToServer();
            }
        }
        void SendDisplayedEventToServer()
        {
            SendPromotEventsToServer(ref preSendDisplayEventTime, minSendEventOffsetTime, ref currentDisplayedEventIds, ref inSendingDisplayedEventIds, SendDisplayedEventCoroutine);
        }
        /// <summary>
        /// Sends a snapshot of the in-flight display events.
        /// </summary>
        void SendDisplayedEventCoroutine()
        {
            StartCoroutine(ServerConnector.SendDisplayedEvenst(SendDisplayedEventSuccess, SendDisplayedEventFail, false, inSendingDisplayedEventIds.ToArray()));
        }
        void SendDisplayedEventSuccess(PromotResponseBodyMessage respone)
        {
            SendPromotEventsSuccess(ref inSendingDisplayedEventIds, SendDisplayedEventSuccess, respone);
        }
        void SendDisplayedEventFail(string failInfo)
        {
            SendPromotEventsFail(ref currentDisplayedEventIds, ref inSendingDisplayedEventIds, SendDisplayedEventFail, failInfo);
        }

        /// <summary>
        /// Items with no resource IDs are logged and skipped, so no empty event is queued.
        /// </summary>
        static void AddPromotEvents(ref List<PromotEventBodyPromotIDs> currentEventIds, PromotDetailFillItem item)
        {
            if (item.resource_ids.Count <= 0)
            {
                PromotDebug.LogError(string.Format(item.gameInfo.name + " -> Null Promot Event Resource Ids of {0}, ", item.gameInfo.name), item.gameObject);
                return;
            }
            currentEventIds.Add(new PromotEventBodyPromotIDs(item));
        }
        //in time to send Events
        static void SendPromotEventsToServer(ref float lastSendTime, float minSendEventOffset, ref List<PromotEventBodyPromotIDs> currentEventIds, ref List<PromotEventBodyPromotIDs> inSendingEventIds, Action coroutineAction)
        {
            // Sends only when minSendEventOffset seconds have passed since lastSendTime, in
            // unscaled time. Example with an offset of 60: a call 30 s after start finds 0 > -30
            // and returns, leaving events queued; a call at 75 s sends and stores 75, so the next
            // send is possible from 135 s.
            if (lastSendTime > Time.unscaledTime - minSendEventOffset)
            {
                return;
            }
            // Queued events move to the in-flight list before the coroutine starts, because the
            // coroutine action reads that list.
            lastSendTime = Time.unscaledTime;
            inSendingEventIds.AddRange(currentEventIds);
            currentEventIds.Clear();

            coroutineAction();
        }
        //clear Events after Success
        static void SendPromotEventsSuccess(ref List<PromotEventBodyPromotIDs> currentEventIds, Action<PromotResponseBodyMessage> successCallback, PromotResponseBodyMessage respone)
        {
            // Only the in-flight list is cleared; events queued since the send stay for the next
            // one.
            currentEventIds.Clear();
            PromotDebug.Log(successCallback.Method.Name + ":" + respone.ToString());
        }
        //backup events when fail
        static void SendPromotEventsFail(ref List<PromotEventBodyPromotIDs> currentEventIds, ref List<PromotEventBodyPromotIDs> inSendingEventIds, Action<string> faillCallback, string failInfo)
        {
            // Failed events rejoin the queue and are retried with the next send that passes the
            // interval.
            currentEventIds.AddRange(inSendingEventIds);
            inSendingEventIds.Clear();
            PromotDebug.LogError(faillCallback.Method.Name + ":" + failInfo);
        }
        #endregion Request From Server

        #region Get Promot Infos
        
        #region Infos From Responser Memory 

        /// <summary>
        /// Picks a random promoted game whose banner resources have loaded, avoiding cullItem when
        /// another choice exists.
        /// </summary>
        public PromotResponseBodyGameInfoAndResource GetPromotBannerInfo(PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotBannerInfo(true, cullItem);
        }
        /// <summary>
        /// With requireReady false and no game loaded yet, any promoted game may be returned.
        /// </summary>
        public PromotResponseBodyGameInfoAndResource GetPromotBannerInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, ref promotBannerResourceReadyGames, promotGames, cullItem, preLoadPromotInstitalResourceCount, unPromotResourceTypes);
        }

        public PromotResponseBodyGameInfoAndResource GetPromotInterstitialInfo( PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInterstitialInfo(true, cullItem);
        }
        public PromotResponseBodyGameInfoAndResource GetPromotInterstitialInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, ref promotInstitalResourceReadyGames, promotInstitalGames, cullItem, preLoadPromotInstitalResourceCount, promotInstitalResourceTypes);
        }

        public PromotResponseBodyGameInfoAndResource GetPromotFullScreenInterstitialInfo(PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotFullScreenInterstitialInfo(true, cullItem);
        }
        public PromotResponseBodyGameInfoAndResource GetPromotFullScreenInterstitialInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, ref promotFullScreenInstitalResourceReadyGames, promotFullScreenInstitalGames, cullItem, preLoadPromotInstitalResourceCount, promotFullScreenInstitalResourceTypes);
        }

        /// <summary>
        /// Each readiness check also rebuilds its ready list and starts preloads through the getter
        /// it passes.
        /// </summary>
        public bool IsPromotBannerReady()
        {
            return enablePromot && IsPromotReady(promotBannerResourceReadyGames, GetPromotBannerInfo);
        }
        public bool IsPromotInterstitialReady()
        {
            return enablePromot && IsPromotReady(promotInstitalResourceReadyGames, GetPromotInterstitialInfo);
        }
        public bool IsPromotFullScreenInterstitialReady()
        {
            return enablePromot && IsPromotReady(promotFullScreenInstitalResourceReadyGames, GetPromotFullScreenInterstitialInfo);
        }

        public delegate PromotResponseBodyGameInfoAndResource GetPromotGameFunc(PromotResponseBodyGameInfoAndResource cullItem = null);
        /// <summary>
        /// A non-empty ready list is enough; otherwise the getter runs with requireReady true,
        /// which rebuilds the list and returns null while no game is ready.
        /// </summary>
        public bool IsPromotReady(List<PromotResponseBodyGameInfoAndResource> list, GetPromotGameFunc getGameFunc)
        {
            bool value = false;
            if (list.Count > 0)
            {
                value = true;
            }

            if (!value)
            {
                value = getGameFunc(null) != null;
            }
            return value;
        }

        /// <summary>
        /// Refreshes readyGames, then picks from it, falling back to allGames only when
        /// requireReady is false.
        /// </summary>
        static PromotResponseBodyGameInfoAndResource GetPromotInfo(bool requireReady, ref List<PromotResponseBodyGameInfoAndResource> readyGames, List<PromotResponseBodyGameInfoAndResource> allGames, PromotResponseBodyGameInfoAndResource cullItem, int limitPreLoadCount, params PromotResourceType[] resource_type)
        {
            CheckResourceReady(ref readyGames, allGames, limitPreLoadCount, resource_type);
            if (requireReady || readyGames.Count > 0)//banner Game not ready ,but allready has ready bannerGameForShow infos
            {
                return GetRandomGamsInfo(readyGames, cullItem);
            }
            else
            {
                return GetRandomGamsInfo(allGames, cullItem);
            }
        }
        /// <summary>
        /// Returns null for an empty list and the single game of a one-element list, even if it
        /// matches cullItem. Otherwise the first game matching cullItem's game_id is dropped, which
        /// still leaves at least one game.
        /// </summary>
        static PromotResponseBodyGameInfoAndResource GetRandomGamsInfo(List<PromotResponseBodyGameInfoAndResource> games, PromotResponseBodyGameInfoAndResource cullItem)
        {
            if (games == null || games.Count < 1)
            {
                return null;
            }
            if (games.Count == 1)
            {
                return games[0];
            }

            temp_Cache_randomGamesList.Clear();
            temp_Cache_randomGamesList.AddRange(games);
            if (cullItem != null && !string.IsNullOrEmpty(cullItem.game_id))
            {
                for (int i = 0; i < temp_Cache_randomGamesList.Count; i++)
                {
                    if (temp_Cache_randomGamesList[i].game_id == cullItem.game_id)
                    {
                        temp_Cache_randomGamesList.RemoveAt(i);
                        break;
                    }
                }
            }
            // Example with three candidates: Random.Range draws 0 to 299 and the remainder by
            // three gives index 0, 1 or 2.
            return temp_Cache_randomGamesList[UnityEngine.Random.Range(0, temp_Cache_randomGamesList.Count * 100) % temp_Cache_randomGamesList.Count];
        }
        /// <summary>
        /// Rebuilds readyGames only when its size differs from allGames, so while the sizes match
        /// no load starts from here. Example: four games with a limit of two force loads for the
        /// first two; the other two count as ready only if loaders for them already exist and
        /// succeeded.
        /// </summary>
        static void CheckResourceReady(ref List<PromotResponseBodyGameInfoAndResource> readyGames, List<PromotResponseBodyGameInfoAndResource> allGames, int limitPreLoadCount, params PromotResourceType[] resource_type)
        {
            if (readyGames.Count != allGames.Count)
            {
                readyGames.Clear();
                for (int i = 0; i < allGames.Count; i++)
                {
                    if (IsResourceReady(limitPreLoadCount <= 0 || i < limitPreLoadCount, allGames[i], resource_type))
                    {
                        readyGames.Add(allGames[i]);
                    }
                }
            }
        }
        static bool IsResourceReady(bool forceLoad, PromotResponseBodyGameInfoAndResource infoAndResource, params PromotResourceType[] resource_type)
        {
            bool value = true;
            // Every type is checked even after one fails, so loads for all of a game's types start
            // together.
            for (int i = 0; i < resource_type.Length; i++)
            {
                PromotResponseBodyResourceInfo resourceInfo = infoAndResource.GetResource(resource_type[i]);
                PromotResourceInfoLoader loader = Instance().GetResourceLoader(forceLoad, resourceInfo);
                if (resourceInfo == null || loader == null || loader.state != PromotResourceInfoLoaderState.Success)
                {
                    value = false;
                }
            }
            return value;
        }

        #endregion

        #region Cache Get Game Infos Callback
        /// <summary>
        /// Registers a callback for the promoted list; it fires at once if games are already known,
        /// otherwise when a later server reply fills promotGames.
        /// </summary>
        public GetGameInfoRequest GetPromotGameInfos(GameObject item, Action<List<PromotResponseBodyGameInfoAndResource>> callback)
        {
            return CreateInvokRequestList(item, ref cacheGetPromotGameInfosCallbacks, InvokePromotGameInfosCallback, callback, 0);
        }
        void InvokePromotGameInfosCallback()
        {
            // While promotGames is empty requests keep waiting rather than receive an empty list.
            if (promotGames.Count == 0)
            {
                return;
            }
            InvokRequestList(ref cacheGetPromotGameInfosCallbacks, InvokePromotGameInfosCallback);
        }
        bool InvokePromotGameInfosCallback(GetGameInfoRequest request)
        {
            if (promotGames.Count == 0)
            {
                return request.isDone;
            }

            if (request.callback != null)
            {
                try
                {
                    request.state = PromotResourceInfoLoaderState.Success;
                    // Each callback gets its own copy of the list, and clearing callback
                    // afterwards prevents a second call.
                    request.callback(promotGames.GetRange(0, promotGames.Count));
                    request.callback = null;
                }
                catch (Exception e)
                {
                    PromotDebug.LogError("Invoke PromotGameInfosCallback Error:" + e.Message, this.gameObject);
                }
            }
            return request.isDone;
        }
        /// <summary>
        /// Registers a callback for un-promoted games from startIndex, answered once a full page
        /// from that index exists or the list has ended; a page request starts here only when
        /// ServerConnector is idle and more games are needed.
        /// </summary>
        public GetGameInfoRequest GetUnPromotGameInfos(GameObject item, Action<List<PromotResponseBodyGameInfoAndResource>> callback, int startIndex)
        {
            GetGameInfoRequest request = CreateInvokRequestList(item, ref cacheGetUnPromotGameInfosCallbacks, InvokeUnPromotGameInfosCallback, callback, startIndex);
            if (!inActioning() && NeedLoadMore(unPromotGames.Count, request.targetIndex, unPromotGamesPageElementCount))
            {
                RequestUnPromotListFromServer();
            }
            return request;
        }
        void InvokeUnPromotGameInfosCallback()
        {
            if (unPromotGames.Count == 0 && !HasReachUnPromotListEnd())
            {
                return;
            }
            InvokRequestList(ref cacheGetUnPromotGameInfosCallbacks, InvokeUnPromotGameInfosCallback);
        }
        /// <summary>
        /// Waits while the page size is unknown or more games are expected. Example with page size
        /// 8, ten games and startIndex 8: before the end the request waits; once the list has ended
        /// the count is clamped to 2 and games 8 and 9 are passed on.
        /// </summary>
        bool InvokeUnPromotGameInfosCallback(GetGameInfoRequest request)
        {
            int startIndex = request.targetIndex;
            int targetCount = unPromotGamesPageElementCount;
            if (startIndex < 0 || targetCount <= 0)
            {
                return request.isDone;
            }
            if (NeedLoadMore(unPromotGames.Count, startIndex, targetCount))
            {
                return request.isDone;
            }

            if (request.callback != null)
            {
                targetCount = Mathf.Clamp(targetCount, 1, unPromotGames.Count - startIndex);
                var list = unPromotGames.GetRange(startIndex, targetCount);
                try
                {
                    request.state = PromotResourceInfoLoaderState.Success;
                    request.callback(list);
                    request.callback = null;
                }
                catch (Exception e)
                {
                    PromotDebug.LogError("Invoke UnPromotGameInfosCallBack Error:" + e.Message, this.gameObject);
                }
            }
            return request.isDone;
        }

        /// <summary>
        /// More loading is needed when the list is shorter than targetIndex + targetCount and the
        /// last page has not been reached.
        /// </summary>
        bool NeedLoadMore(int currentCount, int targetIndex, int targetCount)
        {
            bool hasReachUnPromotListEnd = HasReachUnPromotListEnd();
            return currentCount < targetIndex + targetCount && !hasReachUnPromotListEnd;
        }


        /// <summary>
        /// Adds the request and then runs the check at once, so a request can be answered before
        /// this method returns.
        /// </summary>
        static GetGameInfoRequest CreateInvokRequestList(GameObject item, ref List<GetGameInfoRequest> requestcallbackList, Action checkInvokeAction, Action<List<PromotResponseBodyGameInfoAndResource>> callback, int targetIndex)
        {
            GetGameInfoRequest request = new GetGameInfoRequest();
            request.item = item;
            request.callback = callback;
            request.targetIndex = targetIndex;
            request.state = PromotResourceInfoLoaderState.InRequesting;

            requestcallbackList.Add(request);
            checkInvokeAction();
            return request;
        }
        /// <summary>
        /// Drops requests whose GameObject was destroyed or which report done after the method
        /// runs; stepping i back keeps the next request from being skipped.
        /// </summary>
        static void InvokRequestList(ref List<GetGameInfoRequest> requestcallbackList, GetGameInfoRequest.InvokRequestMethod method)
        {
            for (int i = 0; i < requestcallbackList.Count; i++)
            {
                GetGameInfoRequest request = requestcallbackList[i];
                if (request.item == null || method(request))
                {
                    requestcallbackList.RemoveAt(i);
                    i--;
                }
            }
        }
        #endregion

        #endregion Get Promot Infos

        #region Promot Behaviour Methods

        #region Banner Display Mehod
        /// <summary>
        /// Only Position and Size are compared.
        /// </summary>
        static bool CompareShowOptions(PromotBannerShowOptions option1, PromotBannerShowOptions option2)
        {
            bool value = true;
            if (option1.Position != option2.Position || option1.Size != option2.Size)
            {
                value = false;
            }

            return value;
        }

        static void CopyShowOptions(ref PromotBannerShowOptions oldOption, PromotBannerShowOptions value)
        {
            oldOption.Position = value.Position;
            oldOption.Size = value.Size;
        }
        public static string GetOptionsInfo(PromotBannerShowOptions options)
        {
            return string.Format("{0},{1}", options.Position, options.Size);
        }
        public void LoadBanner(PromotBannerShowOptions options)
        {
            LoadBanner(options, false);
        }
        /// <summary>
        /// With hide set the banner is still built and then hidden, which also clears the wish to
        /// show it.
        /// </summary>
        public void LoadBanner(PromotBannerShowOptions options, bool hide)
        {
            ShowBannerAd(options);
            if (hide)
            {
                HideBannerAd();
            }
        }

        public void ShowBannerAd()
        {
            ShowBannerAd(preBannerShowOptions);
        }
        //Public API
        public void ShowBannerAd(PromotBannerShowOptions options)
        {
            // The wish is recorded first, so a later UnLockBanner can show the banner even if it
            // is locked now.
            isBannerWantShowNow = true;
            if (options == null)
            {
                options = preBannerShowOptions;
            }
            // Reloads when the banner is missing, no banner game is ready or the layout changed,
            // copying the new options into preBannerShowOptions before loading.
            if (currentPromotBannerItem == null || !bannerLoaded || !CompareShowOptions(preBannerShowOptions, options)) // need create if null missed 
            {
                CopyShowOptions(ref preBannerShowOptions, options);
                PromotBanner.Load(ref currentPromotBannerItem, options.Size, options.Position);
            }
            else
            {
                PromotItem.Display(ref currentPromotBannerItem);
                currentPromotBannerItem.SetToTargetLayout(options.Size,options.Position);
            }

            // A lock or disabled promotion still hides the banner after it was loaded or
            // displayed.
            if (CheckIsLockBanner() || !enablePromot)
            {
                PromotItem.Hide(currentPromotBannerItem);
            }
        }
        public void HideBannerAd()
        {
            isBannerWantShowNow = false;
            PromotItem.Hide(currentPromotBannerItem);
        }

        public void DestroyBannerAd()
        {
            isBannerWantShowNow = false;
            if (currentPromotBannerItem != null)
            {
                GameObject.Destroy(currentPromotBannerItem.gameObject);
                currentPromotBannerItem = null;
            }
        }
        /// <summary>
        /// Does nothing before a manager exists; a new holder hides the banner at once, and the
        /// same GameObject is recorded only once.
        /// </summary>
        public static void LockBanner(GameObject item)
        {
            if (_instance == null)
                return;
            if (!Instance().lockBannerItems.Contains(item))
            {
                PromotItem.Hide(Instance().currentPromotBannerItem);
                Instance().lockBannerItems.Add(item);
            }
        }

        /// <summary>
        /// Shows the banner again with the stored options only when it is still wanted and this was
        /// the last lock.
        /// </summary>
        public static void UnLockBanner(GameObject item)
        {
            if (_instance == null)
                return;
            if (Instance().lockBannerItems.Contains(item))
            {
                Instance().lockBannerItems.Remove(item);
                if (isBannerWantShowNow && Instance().lockBannerItems.Count == 0)
                {
                    Instance().ShowBannerAd();
                }
            }
        }
        #endregion

        #region Interstitial Diplay Method
        //Public API
        public void ShowInterstitialAds()
        {
            // The readiness check also starts interstitial preloads, so a call that finds nothing
            // ready still prepares a later one.
            bool promotReady = IsPromotInterstitialReady();
            PromotDebug.Log("enablePromot" + enablePromot + " --> IsPromotInterstitialReady:" + promotReady);
            if (promotReady && enablePromot)
            {
                PromotItem.Display(ref currentPromotInterstital);
            }
        }

        //Public API
        public void ShowFullScreenInterstitialAds()
        {
            // As with the interstitial, a failed readiness check still starts full-screen
            // preloads.
            bool promotReady = IsPromotFullScreenInterstitialReady();
            PromotDebug.Log("enablePromot" + enablePromot + " --> IsPromotFullScreenInterstitialReady:" + promotReady);
            if (promotReady && enablePromot)
            {   
                PromotItem.Display(ref currentFullScreenPromotInterstital);
            }
        }
        #endregion

        #region More Game Method
        /// <summary>
        /// Opens the market page from promotFlag.game_url and returns the platform's result.
        /// </summary>
        public bool OpenGameMarketPage()
        {
            return PromotPlatForm.OpenMarketPage(promotFlag.game_url);
        }
        //Public API
        public bool OpenPromotMoreGames(bool isPublisher)
        {
            // The publisher page returns the platform's result, while the in-game more-games view
            // always reports true.
            bool r = true;
            if (isPublisher)
            {
                r = PromotPlatForm.OpenMarketPage(promotFlag.account_url);
            }
            else
            {
                PromotItem.CheckAndCreate(ref currentPromotMoregames);
            }
            PromotDebug.Log("Open Promot MoreGames : isPublisher" + isPublisher + " -> result :" + r);
            return r;
        }
        #endregion

        #endregion
    }
}
