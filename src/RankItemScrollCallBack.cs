/*
 * Fills one leaderboard scroll cell from RankDlg's table. Cell index idx reads row idx + 1,
 * because row 0 is the player's own header entry.
 */
using UnityEngine;
using UnityEngine.UI;
public class RankItemScrollCallBack : ScrollCellCallBack
{
    public RankDlg rankDlg;
    public GameObject rankNumObj;
    public Text rankNumTxt;
    public Text playerNameTxt;
    public Text playerTimeTxt;
    public Text carNameTxt;
    public Image countryImg;

    public override void ScrollCellIndex(int idx)
    {
        if (rankDlg == null)
        {
            return;
        }
        string[,] rankInfo = rankDlg.getRankInfoData();
        // Nothing is drawn when the table is missing or has fewer than five columns.
        if (rankInfo == null || rankInfo.GetLength(0) <= idx || rankInfo.GetLength(1) <= RankDlg.COUNTRY)
        {
            return;
        }
        base.ScrollCellIndex(idx);

        playerNameTxt.text = XGlobal.instance.decodeUserName(rankInfo[idx + 1, RankDlg.NAME]);
        playerTimeTxt.text = rankInfo[idx + 1, RankDlg.SCORE];
        carNameTxt.text = rankInfo[idx + 1, RankDlg.CAR];
        countryImg.sprite = XGlobal.instance.getCountryIconSprite(rankInfo[idx + 1, RankDlg.COUNTRY]);
        // The rank is parsed to an int and written back, so a non-numeric rank string throws here.
        int rank = int.Parse(rankInfo[idx + 1, RankDlg.RANK]);
        rankNumTxt.text = rank.ToString();
    }
}
