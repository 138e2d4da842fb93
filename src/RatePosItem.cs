/*
 * Fills one cell of the event rating list from EventRatingDlg's table, using RankDlg's column
 * layout. The cell hides itself when there is no dialog, no usable table, or the dialog's
 * rankSuccess flag is false. Rows are read directly by index, with no header offset, and the row
 * matching the player's position and rank also shows the rise count.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatePosItem : ScrollCellCallBack
{
    public EventRatingDlg eventRatingDlg;
    public GameObject rankNumObj;
    public Text rankNumTxt;
    public Text playerNameTxt;
    public Text playerTimeTxt;
    public Text carNameTxt;
    public Image countryImg;
    public GameObject upwardObj;
    public Text upwardNum;

    public override void ScrollCellIndex(int idx)
    {
        if (eventRatingDlg == null)
        {
            gameObject.SetActive(false);
            return;
        }
        base.ScrollCellIndex(idx);

        string[,] rankInfo = eventRatingDlg.getRankInfoData();
        // This requires at least one row and five columns. The next step takes the index modulo
        // the row count, which would divide by zero on an empty table.
        if (rankInfo == null || rankInfo.GetLength(1) <= RankDlg.COUNTRY || rankInfo.GetLength(0) < 1)
        {
            gameObject.SetActive(false);
            return;
        }
        if (eventRatingDlg.rankSuccess)
        {
            // Indices wrap around the table. For example, with 10 rows, cell 12 shows row 2.
            idx = idx % rankInfo.GetLength(0);
            playerNameTxt.text = XGlobal.instance.decodeUserName(rankInfo[idx, RankDlg.NAME]);
            playerTimeTxt.text = rankInfo[idx, RankDlg.SCORE];
            carNameTxt.text = rankInfo[idx, RankDlg.CAR];
            int rank = int.Parse(rankInfo[idx, RankDlg.RANK]);
            rankNumObj.SetActive(true);
            rankNumTxt.text = rank.ToString();
            countryImg.sprite = XGlobal.instance.getCountryIconSprite(rankInfo[idx, RankDlg.COUNTRY]);
            // The rise badge needs both the row index and the parsed rank to match the player's
            // stored values, so a coincidental index match alone does not show it.
            if (idx == eventRatingDlg.playerPosIdx && rank == eventRatingDlg.playerRank)
            {
                upwardObj.SetActive(true);
                upwardNum.text = eventRatingDlg.playerRankRiseNum + string.Empty;
            }
            else
            {
                upwardObj.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
