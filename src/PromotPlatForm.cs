/*
 * Turns store links for promoted games into links that suit the running platform and opens them,
 * and checks on Android whether a promoted game is already installed. A nested key table per
 * platform holds the path fragments that mark an app id, a publisher id or a publisher name, plus
 * a store prefix and a browser prefix. A link is parsed by finding a known fragment and taking the
 * text after it as the id. The link is then rebuilt from the chosen prefix, the fragment and the
 * id. Editor builds get the browser prefix and devices get the store prefix.
 */
using System.Collections.Generic;
using UnityEngine;
namespace PromotSystem
{
    public class PromotPlatForm
    {

        /// <summary>
        /// Returns true when a non-empty link was built; that link is logged and opened.
        /// </summary>
        public static bool OpenMarketPage(string url)
        {
            // The platform comes from PromotSystemManagers.Instance(), so this overload builds
            // links for whatever platform that manager reports.
            url = OpenMarketPage(url, GetTargetPromotPlatform());
            return !string.IsNullOrEmpty(url);
        }
        public static string OpenMarketPage(string url, PromotPlatformType platformType)
        {
            // A link whose platform has no key table, or that matches no fragment, comes back
            // unchanged and is still opened if it is not empty.
            url = CheckTargetUrl(url, platformType);
            if (!string.IsNullOrEmpty(url))
            {
                PromotDebug.Log(url);
                Application.OpenURL(url);
            }
            return url;
        }

        /// <summary>
        /// Returns the text after the matched fragment. With no key table it returns an empty
        /// string, and with no matching fragment it returns the whole input.
        /// </summary>
        public static string GetTargetId(string appOrPublisherUrl, PromotPlatformType platformType)
        {
            PromotUrlKeys keys = PromotUrlKeys.GetPromotUrlKeys(platformType);
            if (keys != null)
            {
                return keys.GetTargetId(appOrPublisherUrl);
            }
            return "";
        }
        static string CheckTargetUrl(string appOrPublisherUrl, PromotPlatformType platformType)
        {
            // Application.isEditor decides the form: editor runs get browser links, devices get
            // store-scheme links.
            return CheckTargetUrl(appOrPublisherUrl, platformType, UnityEngine.Application.isEditor);
        }
        static string CheckTargetUrl(string appOrPublisherUrl, PromotPlatformType platformType, bool requireBrowerUrl)
        {
            PromotUrlKeys keys = PromotUrlKeys.GetPromotUrlKeys(platformType);
            if (keys != null)
            {
                return keys.CheckTargetUrl(appOrPublisherUrl, requireBrowerUrl);
            }
            return appOrPublisherUrl;
        }
        /// <summary>
        /// Only Android is checked; every other platform returns false.
        /// </summary>
        public static bool IsInstalled(PromotResponseBodyGameInfo gameInfo)
        {
            bool isSuccess = false;
            if (GetTargetPromotPlatform() == PromotPlatformType.Android)
            {
                // The package name is the id taken from the game's store link, so a Play link
                // ending in details?id=com.x.y gives com.x.y.
                string testPnameForPackage = GetTargetId(gameInfo.url, PromotPlatformType.Android);
                if (!string.IsNullOrEmpty(testPnameForPackage))
                {

                    try
                    {
                        using AndroidJavaClass unity_player_class = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        using AndroidJavaObject current_activity = unity_player_class.GetStatic<AndroidJavaObject>("currentActivity");
                        using AndroidJavaObject package_manager = current_activity.Call<AndroidJavaObject>("getPackageManager");
                        using AndroidJavaObject package = package_manager.Call<AndroidJavaObject>("getLaunchIntentForPackage", new object[] {
                        testPnameForPackage
                    });
                        // getLaunchIntentForPackage returns null when no launchable app with that
                        // package is present, so a non-null intent counts as installed.
                        isSuccess = package != null;
                    }
                    catch (System.Exception e)
                    {
                        // Any failure leaves the result false and is logged only outside the
                        // editor.
                        if (!Application.isEditor)
                        {
                            PromotDebug.Log(e.Message ?? "");
                        }
                    }
                    if (isSuccess)
                    {
                        PromotDebug.Log(testPnameForPackage + " has Installed");
                    }
                }
                else
                {
                    PromotDebug.LogError("Empty Bundle");
                }
            }
            return isSuccess;
        }
        public static PromotPlatformType GetTargetPromotPlatform()
        {
            return PromotSystemManagers.Instance().platform;
        }
        /// <summary>
        /// Per-platform URL vocabulary: the fragments that come before an app id, a publisher id or
        /// a publisher name, and the store and browser prefixes used to rebuild a link.
        /// </summary>
        private class PromotUrlKeys
        {
            private PromotPlatformType platformType;
            public string appUrlIdHeader;
            public string publisherUrlIdHeader;
            public string publisherBrowerUrlNameHeader;
            public string publisherAppStoreUrlNameHeader;
            public string appStoreUrlStart;
            public string browerUrlStart;
            public override string ToString()
            {
                return string.Format("[{0}, {1}, {2}, {3}, {4}]", platformType, appUrlIdHeader, publisherUrlIdHeader, publisherAppStoreUrlNameHeader, appStoreUrlStart, browerUrlStart);
            }
            public PromotUrlKeys(PromotPlatformType platformType, string appUrlIdHeader, string publisherUrlIdHeader, string publisherAppStoreUrlNameHeader, string publisherBrowerUrlNameHeader, string appStoreUrlStart, string browerUrlStart)
            {
                this.platformType = platformType;
                this.appUrlIdHeader = appUrlIdHeader;
                this.publisherUrlIdHeader = publisherUrlIdHeader;
                this.publisherAppStoreUrlNameHeader = publisherAppStoreUrlNameHeader;
                this.publisherBrowerUrlNameHeader = publisherBrowerUrlNameHeader;
                this.appStoreUrlStart = appStoreUrlStart;
                this.browerUrlStart = browerUrlStart;
            }
            /// <summary>
            /// Short form that drops the kind flags. For an unrecognized link it returns the whole
            /// link, and for an empty one it returns an empty string.
            /// </summary>
            public string GetTargetId(string appOrPublisherUrl)
            {
                bool isApp = false;
                bool isPublisherName = false;
                bool isPublisherId = false;
                string resultId = "";
                GetTargetId(appOrPublisherUrl, ref isApp, ref isPublisherName, ref isPublisherId, ref resultId);
                return resultId;
            }
            /// <summary>
            /// Tries the fragments in a fixed order: app id, then publisher name for the browser,
            /// then publisher name for the store, then publisher id. The first one that matches
            /// wins and sets its kind flag. Empty name fragments, as on iOS, are skipped. When
            /// nothing matches it returns false and sets resultId to the input. An empty input
            /// returns false with an empty id.
            /// </summary>
            public bool GetTargetId(string appOrPublisherUrl, ref bool isApp, ref bool isPublisherName, ref bool isPublisherId, ref string resultId)
            {
                bool success = true;
                resultId = "";
                int index = -1;
                isPublisherName = false;
                isPublisherId = false;
                isApp = false;
                if (string.IsNullOrEmpty(appOrPublisherUrl))
                {
                    success = false;
                    PromotDebug.LogError("Empty appOrPublisherUrl");
                    return success;
                }

                if (string.IsNullOrEmpty(resultId))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isApp, appUrlIdHeader);
                }
                if (string.IsNullOrEmpty(resultId))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isPublisherName, publisherBrowerUrlNameHeader);
                }
                if (string.IsNullOrEmpty(resultId) && !string.IsNullOrEmpty(publisherAppStoreUrlNameHeader))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isPublisherName, publisherAppStoreUrlNameHeader);
                }
                if (string.IsNullOrEmpty(resultId))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isPublisherId, publisherUrlIdHeader);
                }
                if (string.IsNullOrEmpty(resultId))
                {
                    success = false;
                    PromotDebug.LogError("Unknow Type Url:  " + appOrPublisherUrl + " --> with : " + this.ToString());
                    resultId = appOrPublisherUrl;
                }
                return success;
            }

            public string CheckTargetUrl(string appOrPublisherUrl)
            {
                return CheckTargetUrl(appOrPublisherUrl, UnityEngine.Application.isEditor);
            }

            public string CheckTargetUrl(string appOrPublisherUrl, bool requireBrowerUrl)
            {
                bool isApp = false;
                bool isPublisherName = false;
                bool isPublisherId = false;
                string resultId = "";
                if (GetTargetId(appOrPublisherUrl, ref isApp, ref isPublisherName, ref isPublisherId, ref resultId))
                {
                    // Android publisher-id links always use the browser prefix, even on device.
                    string _url = (requireBrowerUrl || (isPublisherId && platformType == PromotPlatformType.Android)) ? browerUrlStart : appStoreUrlStart;
                    string _url2 = "";
                    if (isApp)
                    {
                        _url2 = appUrlIdHeader;
                    }
                    else if (isPublisherId)
                    {
                        _url2 = publisherUrlIdHeader;
                    }
                    else
                    {
                        // A publisher name parsed from either name fragment is rebuilt with the
                        // fragment for the target. On Android that is developer?id= for the
                        // browser and search?q=pub: for the store.
                        _url2 = requireBrowerUrl ? publisherBrowerUrlNameHeader : publisherAppStoreUrlNameHeader;
                    }
                    return _url + _url2 + resultId;
                }
                return appOrPublisherUrl;
            }
            /// <summary>
            /// Filled on the first lookup and shared by all callers, with one entry per platform.
            /// </summary>
            static List<PromotUrlKeys> urlKeys = new List<PromotUrlKeys>();
            static void CheckPlatformUrlKeys()
            {
                if (urlKeys.Count == 0)
                {
                    // Argument order is app fragment, publisher id fragment, store name fragment,
                    // browser name fragment, store prefix, browser prefix. iOS has no name
                    // fragments, so only app/id and developer/id links are recognized there.
                    urlKeys.Add(new PromotUrlKeys(PromotPlatformType.Android, "details?id=", "dev?id=", "search?q=pub:", "developer?id=", "market://", "https://play.google.com/store/apps/"));
                    urlKeys.Add(new PromotUrlKeys(PromotPlatformType.IOS, "app/id", "developer/id", "", "", "itms://itunes.apple.com/", "https://itunes.apple.com/"));
                }
            }
            /// <summary>
            /// Returns the table for the platform, or null with an error log for a platform that
            /// has none.
            /// </summary>
            public static PromotUrlKeys GetPromotUrlKeys(PromotPlatformType platformType)
            {
                CheckPlatformUrlKeys();
                for (int i = 0; i < urlKeys.Count; i++)
                {
                    if (urlKeys[i].platformType == platformType)
                    {
                        return urlKeys[i];
                    }
                }
                PromotDebug.LogError("Didn't find " + platformType.ToString() + " url keys configure");
                return null;
            }
            /// <summary>
            /// Searches case-insensitively for the last occurrence of the fragment, and the id is
            /// everything after it, trailing query text included. For
            /// .../DETAILS?ID=com.x.y&amp;hl=en the id is com.x.y&amp;hl=en. An empty fragment
            /// leaves resultId untouched and returns false.
            /// </summary>
            static bool ContainHeaderAndTrim(string url, ref string resultId, ref int index, ref bool flag, string idHeader)
            {
                flag = false;
                if (string.IsNullOrEmpty(idHeader))
                {
                    return flag;
                }
                index = url.ToUpper().LastIndexOf(idHeader.ToUpper());
                if (index != -1)
                {
                    flag = true;
                    resultId = url.Substring(index + idHeader.Length);
                }
                return flag;
            }

        }
    }
}
