/*
 * Loads non-promoted game entries page by page. Init requests from offset 0 with SetInfos, which
 * replaces the list. LoadNextPage requests from the current entry count with AddInfos, which
 * appends; it skips the request when everything is loaded or a request is running, and always
 * refreshes the markers afterwards.
 */
using System;

namespace PromotSystem
{
    public class PromotScrollList_UnPromotGames : PromotScrollList
    {
        public override void Init()
        {
            base.Init();

            //配置请求
            if (!request.InRequesting)
            {
                request = PromotSystemManagers.Instance().GetUnPromotGameInfos(gameObject,
                              SetInfos, 0);

            }
            else
            {
                PromotDebug.Log("In Requesting", gameObject);

            }
        }
        public override void LoadNextPage()
        {
            if (hasLoadAllContent)
            {
                base.LoadNextPage();
                return;
            }

            if (!request.InRequesting)
            {
                request = PromotSystemManagers.Instance().GetUnPromotGameInfos(gameObject,
                    AddInfos, infos.Count);
            }
            else
            {
                PromotDebug.Log("In Requesting", gameObject);
            }
            base.LoadNextPage();
        }
    }
}
