/*
 * Sends signed JSON POST requests to the promotion service and hands parsed replies to callbacks.
 * Each public Request or Send method wraps its arguments in a request body and passes it through
 * ConnectAPI, which fixes the full URL, to the Connect coroutine. Connect serializes the body,
 * appends timestamp, sign and appkey query parameters, posts with WWW, and accepts the parsed
 * reply only when its code is 0000. The methods return enumerators, so nothing is sent until the
 * caller runs them as coroutines. A static busy flag, shared by every request made with
 * checkActioning true, rejects such a request while another is waiting for its reply.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace PromotSystem
{

    public class ServerConnector 
    {
        public static string addressHeader = "https";
        public static string addressIP = "promote-api.example";
        public static string port = "8090";


        /// <summary>
        /// Rebuilt on each read from the three public static parts, so changes to them affect
        /// request methods called afterwards.
        /// </summary>
        private static string address
        {
            get { return addressHeader + "://" + addressIP + ":" + port; }
        }


        /// <summary>
        /// Both constants feed the sign, and only appKey also travels in the query string.
        /// </summary>
        private const string appSecretId = "YOUR_APP_SECRET_ID";
        private const string appKey = "YOUR_APP_KEY";

        #region 各種線上api

        private const string getGamePromotFlagAPI = "/game/promote/enable";
        private const string getPromotGameListAPI = "/game/promote/active/list";
        private const string getUnPromotGameListAPI = "/game/promote/inactive/list";

        private const string getGameResourceListAPI = "/game/resource/list";

        private const string sendResourceDisplayedEventApi = "/statistic/resource/show";
        private const string sendResourceClickEventApi = "/statistic/resource/click";
        private const string sendGameStartEventApi = "/statistic/game/start";
        #endregion
        /// <summary>
        /// Removes spaces, sorts the remaining characters by code value and hashes the result, so
        /// the hash depends only on which characters occur and how often: "c a b" and "bac" both
        /// hash "abc". The result comes back as 40 lowercase hex digits without dashes, or as an
        /// empty string after a logged error.
        /// </summary>
        static string GetSHA1(string input)
        {
            //去除空白、按照asci表排序
            input = input.Replace(" ", "");
            List<char> inputList = new List<char>(input);
            inputList.Sort((a, b) =>
            {
                return a - b;
            });
            input = new string(inputList.ToArray());
            string sha1 = "";
            try
            {
                SHA1CryptoServiceProvider sha1Provider = new SHA1CryptoServiceProvider();
                byte[] dataByte = UTF8Encoding.Default.GetBytes(input);
                sha1 = BitConverter.ToString(sha1Provider.ComputeHash(dataByte));
                sha1 = sha1.Replace("-", "");
                sha1 = sha1.ToLower();
            }
            catch (Exception e)
            {
                sha1 = "";
                PromotDebug.LogError("SHA1 Error:" + e.Message);


            }
            return sha1;
        }


        static string GetTimeStamp()
        {
            // Milliseconds since the Unix epoch in UTC as a whole-number string; one second after
            // the epoch gives "1000".
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds).ToString();
        }

        static string GetSign(string timeStamp, string bodyjsonData)
        {
            // Since GetSHA1 sorts characters, neither the order of the four pieces nor the order
            // of the two arguments changes the sign.
            return GetSHA1(timeStamp + bodyjsonData + appSecretId + appKey);
        }

        /// <summary>
        /// Serializes the body once with LitJson and returns that same string, so the posted bytes
        /// match what was signed. The query is appended starting with ?, so the URL passed in must
        /// not already carry one.
        /// </summary>
        static string SignConnectUrl<T2>(ref string url, T2 jsonDataPost)
        {
            string bodyJson = JsonMapper.ToJson(jsonDataPost);
            string timestamp = GetTimeStamp();
            string sign = GetSign(bodyJson, timestamp);
            url += "?timestamp=" + timestamp + "&sign=" + sign + "&appkey=" + appKey;

            return bodyJson;
        }

        /// <summary>
        /// Shared by all guarded requests in the program; only Connect changes it.
        /// </summary>
        private static bool _inActioning = false;
        public static bool inActioning
        {
            get { return _inActioning; }
            private set { _inActioning = value; }
        }

        /// <summary>
        /// 請求促銷旗幟
        /// </summary>
        /// <param name="bundle"></param>
        /// <param name="platform"></param>
        /// <param name="successCallback"></param>
        /// <param name="faillCallback"></param>
        /// <returns></returns>
        public static IEnumerator RequestGamePromotFlag(string bundle, PromotPlatformType platform, Action<PromotResponseBodyPromotFlag> successCallback, Action<string> faillCallback)
        {
            PromotRequestBodyGameKey jsonRequestData = new PromotRequestBodyGameKey(bundle, platform);
            // Guarded: while another guarded request waits, this one fails at once through
            // faillCallback.
            return ConnectAPI(getGamePromotFlagAPI, jsonRequestData, successCallback, faillCallback, true);
        }

        /// <summary>
        /// 請求促銷遊戲列表
        /// </summary>
        /// <param name="bundle"></param>
        /// <param name="platform"></param>
        /// <param name="successCallback"></param>
        /// <param name="faillCallback"></param>
        /// <param name="resource_type"></param>
        /// <returns></returns>
        public static IEnumerator RequestPromotGameList(string bundle, PromotPlatformType platform, Action<PromotResponseBodyOnPromotGames> successCallback, Action<string> faillCallback, params PromotResourceType[] resource_type)
        {
            PromotRequestBodyResourceType jsonRequestData = new PromotRequestBodyResourceType(bundle, platform, resource_type);
            // Unguarded, so it is sent even while a guarded request is waiting.
            return ConnectAPI(getPromotGameListAPI, jsonRequestData, successCallback, faillCallback, false);
        }

        /// <summary>
        /// 根据促销遊戲id額外獲得更多資源,這裡主要為遊戲截圖.
        /// client使用時,如果需要截圖這一項資源時,可以在原本的促銷請求中除初始資源類型以及截圖資源類型外,暫時把截圖請求類型拿掉,等到需要彈出promot介面中需要截圖時再連到此api.
        /// 
        /// 在發送Inactive請求時,由於此功能可能不是所有遊戲都需要請求,所以暫時不併入一般請求,而在另外延伸連接。
        /// 
        /// </summary>
        /// <param name="_game_ids"></param>
        /// <param name="successCallback"></param>
        /// <param name="faillCallback"></param>
        /// <returns></returns>
        public static IEnumerator RequestGamePromotResources(Action<PromotResponseBodyAdditionPromotGames> successCallback, Action<string> faillCallback, params PromotRequestBodyGameResource[] _game_ids)
        {
            PromotRequestBodyGameResourceList jsonRequestData = new PromotRequestBodyGameResourceList(_game_ids);
            return ConnectAPI(getGameResourceListAPI, jsonRequestData, successCallback, faillCallback, false);
        }

        /// <summary>
        /// 請求非促銷遊戲列表
        /// </summary>
        /// <param name="bundle"></param>
        /// <param name="platform"></param>
        /// <param name="pageIndex"></param>
        /// <param name="successCallback"></param>
        /// <param name="faillCallback"></param>
        /// <param name="resource_type"></param>
        /// <returns></returns>
        public static IEnumerator RequestUnPromotGameList(string bundle, PromotPlatformType platform, int pageIndex, Action<PromotResponseBodyUnPromotGames> successCallback, Action<string> faillCallback, params PromotResourceType[] resource_type)
        {
            PromotRequestBodyResourceTypeAndPage jsonRequestData = new PromotRequestBodyResourceTypeAndPage(bundle, platform, pageIndex, resource_type);
            // Guarded like the flag request, so a second page cannot be requested while one is
            // pending.
            return ConnectAPI(getUnPromotGameListAPI, jsonRequestData, successCallback, faillCallback, true);
        }


        public static IEnumerator SendGameStartEvent(string bundle, PromotPlatformType platform, Action<PromotResponseBodyMessage> successCallback, Action<string> faillCallback, bool checkActioning)
        {
            // Event sends leave the guard choice to the caller through checkActioning.
            return SendPromotEvent(sendGameStartEventApi, bundle, platform, successCallback, faillCallback, checkActioning);
        }

        public static IEnumerator SendClickEvenst(Action<PromotResponseBodyMessage> successCallback, Action<string> faillCallback, bool checkActioning, params PromotEventBodyPromotIDs[] promotIds)
        {
            return SendPromotEvent(sendResourceClickEventApi, successCallback, faillCallback, checkActioning, promotIds);
        }

        public static IEnumerator SendDisplayedEvenst(Action<PromotResponseBodyMessage> successCallback, Action<string> faillCallback, bool checkActioning, params PromotEventBodyPromotIDs[] promotIds)
        {
            return SendPromotEvent(sendResourceDisplayedEventApi, successCallback, faillCallback, checkActioning, promotIds);
        }

        private static IEnumerator SendPromotEvent(string api, string bundle, PromotPlatformType platform, Action<PromotResponseBodyMessage> successCallback, Action<string> faillCallback, bool checkActioning)
        {
            // Both event bodies carry SystemInfo.deviceUniqueIdentifier to identify the device.
            PromotEventBodyClientDevice jsonRequestData = new PromotEventBodyClientDevice(SystemInfo.deviceUniqueIdentifier, bundle, platform);
            return ConnectAPI(api, jsonRequestData, successCallback, faillCallback, checkActioning);
        }

        private static IEnumerator SendPromotEvent(string api,Action<PromotResponseBodyMessage> successCallback, Action<string> faillCallback, bool checkActioning ,PromotEventBodyPromotIDs[] promotIds)
        {
            PromotEventBodyDeviceAndPromotIds jsonRequestData = new PromotEventBodyDeviceAndPromotIds(SystemInfo.deviceUniqueIdentifier, promotIds);
            return ConnectAPI(api, jsonRequestData, successCallback, faillCallback, checkActioning);
        }

        /// <summary>
        /// 單純連接  不考慮重複操作問題
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="api"></param>
        /// <param name="jsonDataPost"></param>
        /// <param name="successCallback"></param>
        /// <param name="faillCallback"></param>
        /// <param name="checkActioning"></param>
        /// <returns></returns>
        private static IEnumerator ConnectAPI<T, T2>(string api, T2 jsonDataPost, Action<T> successCallback, Action<string> faillCallback, bool checkActioning) where T : PromotResponseBodyMessage
        {
            // The full URL is fixed here, when the request method is called, although sending
            // waits until the enumerator runs.
            return Connect(address + api, jsonDataPost, successCallback, faillCallback, checkActioning);
        }


        /// <summary>
        /// 連接  完整連接  要考慮重複操作等是否需判斷
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="url"></param>
        /// <param name="jsonDataPost"></param>
        /// <param name="successCallback"></param>
        /// <param name="faillCallback"></param>
        /// <param name="checkActioning">是否需要判斷取消額外的重複操作</param>
        /// <returns></returns>
        private static IEnumerator Connect<T, T2>(string url, T2 jsonDataPost, Action<T> successCallback, Action<string> faillCallback, bool checkActioning) where T : PromotResponseBodyMessage
        {
            // Runs on the first MoveNext. A guarded request that finds the flag set reports
            // through faillCallback and sends nothing, while an unguarded one neither reads nor
            // sets the flag.
            if (checkActioning && inActioning)
            {
                InvokeAction(faillCallback, "Wait For Last One Request");
                yield break;
            }

            if (checkActioning)
                inActioning = true;

            // Keeps the URL without its query for the timing log, since SignConnectUrl appends to
            // url.
            var originUrl = url;

            PromotDebug.Log("Start Connect:" + url);

            string bodyJson = SignConnectUrl(ref url, jsonDataPost);

            var startTime = Time.realtimeSinceStartup;
            PromotDebug.Log("Start Connect Body:" + bodyJson);
            
            // Passing body bytes makes WWW send a POST with the signed JSON as its body.
            WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(bodyJson));
            try
            {
                yield return www;
            }
            finally
            {
                // A request stopped while it waits (StopAllCoroutines in Init) clears the busy flag too.
                if (checkActioning)
                    inActioning = false;
                // From here on the flag belongs to any guarded request that a callback starts.
                checkActioning = false;
            }

            try
            {
                // An empty error means the transfer succeeded, yet the reply still fails when
                // parsing fails, the result is null or its code is not "0000".
                if (string.IsNullOrEmpty(www.error))
                {
                    bool connectSuccess = false;
                    PromotDebug.Log("url:" + url + " -> Result Text:" + www.text);


                    var responseData = JsonCustom.ToObject<T>(www.text, ref connectSuccess);

                    if (checkActioning)
                        inActioning = false;
                    PromotDebug.Log(originUrl + " Use Time:" + (Time.realtimeSinceStartup - startTime));


                    if (connectSuccess == false || responseData == null || responseData.code != "0000")
                    {
                        InvokeAction(faillCallback, " www.Text " + www.text);
                        yield break;
                    }


                    try
                    {
                        // Null fields are fixed before the callback sees the data; an exception
                        // here or in successCallback is only logged and never reaches
                        // faillCallback.
                        responseData.CheckAndFixNullError();
                        successCallback(responseData);
                    }
                    catch (System.Exception e)
                    {
                        PromotDebug.LogError("End Connect:" + url + " success callback Error:" + e.Message);
                    }
                }
                else
                {
                    if (checkActioning)
                        inActioning = false;
                    InvokeAction(faillCallback, "www.Error:" + www.error + " www.Text " + www.text);
                }
            }
            catch (System.Exception e)
            {
                // Also catches exceptions thrown by faillCallback, which are logged instead of
                // ending the coroutine with an error.
                PromotDebug.LogError("Connect " + url + ", Exception:" + e.Message);
            }
            finally
            {
                // Runs on every exit path, including the yield breaks; the flag was already
                // cleared after the wait, so a request started by a callback keeps its own.
                if (checkActioning)
                    inActioning = false;
            }
        }




        /// <summary>
        /// Calls the callback only when one was given, so a null faillCallback simply skips the
        /// report.
        /// </summary>
        private static void InvokeAction<T>(Action<T> action, T obj)
        {
            if (action != null)
            {
                action(obj);
            }
        }

        private static void InvokeAction(Action action)
        {
            if (action != null)
            {
                action();
            }
        }


    }

}
