/*
 * Loads promoted game entries into the list: after the base shows the current data, it starts one
 * request, unless one is already running, and passes SetInfos to it.
 */
namespace PromotSystem
{
    public class PromotScrollList_PromotGames : PromotScrollList
    {
        public override void Init()
        {
            base.Init();

            //配置请求
            if (!request.InRequesting)
            {
                request = PromotSystemManagers.Instance().GetPromotGameInfos(gameObject,
                        SetInfos);

            }
            else
            {
                PromotDebug.Log("In Requesting", gameObject);

            }
        }

    }
}
