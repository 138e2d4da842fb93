/*
 * Shows the leaderboard popup. setRankInfo parses a JSON array of ranking entries into a table of
 * rows by five string columns, and show() then draws whatever table is held, so fresh data must be
 * set before show() runs. Row 0 fills the player's own header line. Rows 1 onward feed the looping
 * scroll list, whose cells read the table back through getRankInfoData. show() also refreshes
 * server time, driver name and country code, then selects the Global tab; closing goes back to the
 * event detail or maintenance dialog, depending on whether a race UI exists.
 */
using System.Collections.Generic;
using XUtils;
using Cloud.Easy;
using RiseSdkCli;
using UnityEngine;
using UnityEngine.UI;
using ShareSystem;

public class RankDlg : BasePopupUI
{
    /// <summary>
    /// 排名信息
    /// </summary>
    public const int RANK = 0;
    /// <summary>
    /// 玩家昵称
    /// </summary>
    public const int NAME = 1;
    /// <summary>
    /// 得分
    /// </summary>
    public const int SCORE = 2;
    /// <summary>
    /// 车名
    /// </summary>
    public const int CAR = 3;
    /// <summary>
    /// 国家
    /// </summary>
    public const int COUNTRY = 4;

    public const string ITEM_OBJ_POOL = "RankItem";

    /// <summary>
    /// While either fetch flag is true, commonClick ignores every button; show() clears both.
    /// </summary>
    bool globalRankGetting = false;
    bool friendRankGetting = false;
    public Transform panel;
    public LoopVerticalScrollRect verticalScrollRect;
    /// <summary>
    /// Indexed as [row, column]. It is null when nothing was parsed or the last response carried a
    /// status field.
    /// </summary>
    string[,] rankInfo;

    public override void show(System.Action showCompleteEvent = null, object data = null)
    {
        base.show(showCompleteEvent, data);

        globalRankGetting = false;
        friendRankGetting = false;
        // The list is built before the network calls below, so it reflects the table already
        // stored by setRankInfo.
        initRankList();

        if (LocalDB.getDriverName().Equals("NoneYsk"))
            XGlobal.instance.submitDriverName(LocalDB.playerChangedName);
        // The callback stores the server time only when a non-empty string arrives; long.Parse
        // throws on a non-numeric reply.
        IvyCloudNew.Instance.RequestServerSecTime((dataStr) =>
        {
            if (!string.IsNullOrEmpty(dataStr))
            {
                long time = long.Parse(dataStr);
                LocalDB.updateServerTime(time);
            }
        });
        if (LocalDB.countryCode.Equals("NONE"))
            LocalDB.checkCountryCode();
        // Setting isOn selects the Global tab each time the dialog opens.
        trans.Find("RankTab/Btn-Global").GetComponent<Toggle>().isOn = true;
    }

    void initRankList()
    {
        int rankCount = 0;
        if (rankInfo != null)
        {
            rankCount = rankInfo.GetLength(0);
            LogManager.LogError("totalCount: " + rankCount);
            // The count is capped at 101: one header row plus up to 100 list rows. For example,
            // 150 parsed rows give 101 here and 100 scroll cells below.
            if (rankCount > 101)
                rankCount = 101;
        }
        if (rankCount > 0)
        {
            //排名不为空
            panel.gameObject.SetActive(true);
            panel.parent.Find("RankFailed").gameObject.SetActive(false);
            // Row 0 goes to the header. Its name is decoded before display, and the decoded name
            // is also saved as the local driver name.
            trans.Find("BG/Player/RankNum").GetComponent<Text>().text = rankInfo[0, RankDlg.RANK];
            string tmpName = XGlobal.instance.decodeUserName(rankInfo[0, RankDlg.NAME]);
            trans.Find("BG/Player/Name").GetComponent<Text>().text = tmpName;
            LocalDB.updateDriverName(tmpName);
            trans.Find("BG/Player/Time").GetComponent<Text>().text = rankInfo[0, RankDlg.SCORE];
        }
        else
        {
            //排名为空
            panel.gameObject.SetActive(false);
            panel.parent.Find("RankFailed").gameObject.SetActive(true);
            // With no data, the header shows rank "-1", the locally chosen name and a zeroed time,
            // and the failure panel replaces the list.
            trans.Find("BG/Player/RankNum").GetComponent<Text>().text = "-1";
            trans.Find("BG/Player/Name").GetComponent<Text>().text = LocalDB.playerChangedName;
            trans.Find("BG/Player/Time").GetComponent<Text>().text = "00:00:00";
        }
        //ScrollView帧列表
        if (verticalScrollRect != null)
        {
            // The header row is excluded from the scroll list, so the list shows rankCount - 1
            // cells, never fewer than zero. Each cell index i is drawn from row i + 1.
            verticalScrollRect.totalCount = rankCount - 1 >= 0 ? rankCount - 1 : 0;
            verticalScrollRect.RefillCells();
        }
    }

    public void setRankInfo(string dataStr)
    {
        // The table is cleared first, so an empty, error or unparsable response leaves no old rows
        // behind.
        rankInfo = null;
        if (!string.IsNullOrEmpty(dataStr))
        {
            List<JSONObject> entries = null;
            try
            {
                JSONObject json = new JSONObject(dataStr, -2, false, false);
                // Http状态错误提示
                if (json.HasField("status"))
                {
                    // An object with a status field is treated as an error reply, and rankInfo
                    // stays null.
                    return;
                }

                entries = json.list;
                int count = 0;
                if (entries != null)
                {
                    count = entries.Count;
                    if (count > 0)
                    {
                        JSONObject entry;
                        rankInfo = new string[count, 5];
                        // The car column prefers an event-specific key (the current event's
                        // newRankTag plus "_car") and falls back to the generic "car" field.
                        string carNameTag = XGlobal.eventsMatchList[XGlobal.curEventIdx].newRankTag + "_car";
                        for (int i = 0; i < count; i++)
                        {
                            entry = entries[i];
                            //排名
                            rankInfo[i, RankDlg.RANK] = ((int)entry["r"].n).ToString();
                            //玩家成绩
                            rankInfo[i, RankDlg.SCORE] = XUtils.Tools.convertToMinuteTime((int)entry["s"].n);
                            string tmp = entry["i"].str;
                            if (!string.IsNullOrEmpty(tmp))
                            {
                                // The field "i" is itself JSON with extra escaping. Sequences of
                                // two backslashes followed by u are swapped for a marker before
                                // all remaining backslashes are stripped, so those sequences stay
                                // distinct from the removed ones.
                                tmp = tmp.Replace("\\\\u", "^_^ysk^_^");
                                tmp = tmp.Replace("\\", string.Empty);
                                JSONObject info = new JSONObject(tmp, -2, false, false);
                                //玩家昵称
                                if (info.HasField("nick"))
                                {
                                    rankInfo[i, RankDlg.NAME] = info["nick"].str;
                                }
                                //玩家使用车辆
                                if (info.HasField(carNameTag))
                                {
                                    rankInfo[i, RankDlg.CAR] = info[carNameTag].str;
                                }
                                else if (info.HasField("car"))
                                {
                                    rankInfo[i, RankDlg.CAR] = info["car"].str;
                                }
                                //玩家所在地区
                                if (info.HasField("cid"))
                                {
                                    rankInfo[i, RankDlg.COUNTRY] = info["cid"].str;
                                }
                            }
                            // A row with no "cid", or no "i" at all, gets the global country name,
                            // so the country icon lookup always receives a value.
                            if (string.IsNullOrEmpty(rankInfo[i, RankDlg.COUNTRY]))
                            {
                                rankInfo[i, RankDlg.COUNTRY] = XGlobal.instance.globalCountry.name;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // The catch covers missing keys and malformed nested JSON. Rows parsed before the
                // failure stay in the table.
                LogManager.LogError("parse rank json data error\n" + e.StackTrace);
            }
        }
    }
    public void commonClick(GameObject btn)
    {
        if (globalRankGetting || friendRankGetting)
        {
            return;
        }
        string btnName = btn.name;
        switch (btnName)
        {
            case "Close":
                onBack();
                break;
            case "Change":
                //如果没有进入游戏，弹出换名窗口
                if (GameUI.instance == null)
                {
                    if (LocalDB.vipLv < 0)
                    {
                        MsgFacade.sendMsg(MsgFacade.MsgType.ShowShopDlg, ShopDlg.ShopTabState.Vip);
                    }
                    else
                    {
                        MsgFacade.sendMsg(MsgFacade.MsgType.ShowChangeNameDlg);
                    }
                }
                break;
        }
    }
    public override void onBack()
    {
        base.onBack();
        hide();
        // After hiding, the next dialog depends on context: event details from menus, or the
        // maintenance dialog when a race UI exists.
        if (GameUI.instance == null)
        {
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowEventDetailDlg);
        }
        else
        {
            MsgFacade.sendMsg(MsgFacade.MsgType.ShowMaintainDlg);
        }
    }
    public string[,] getRankInfoData()
    {
        return rankInfo;
    }
}
