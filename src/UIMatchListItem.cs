/*
 * One row of the match list. updateUnlockedState either shows a lock badge with the star count
 * needed to unlock, or shows the match names and gray star backgrounds. It then loads this match's
 * earned stars from LocalDB for XGlobal.curBigLv. StarCount lights the first N of three star
 * objects, so stars needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMatchListItem : MonoBehaviour
{
    /// <summary>
    /// Sub-level index within the current big level, used for the star lookup.
    /// </summary>
    public int index;
    public Toggle toggle;
    public Text matchType;
    public Text fieldName;
    public Image lockImage;
    public GameObject[] stars;
    public Image[] grayStars;

    public bool unlockedState;

    private int starCount = 0;
    public void updateUnlockedState(bool unlocked, int unlockStarNum)
    {
        unlockedState = unlocked;
        lockImage.gameObject.SetActive(!unlocked);
        toggle.interactable = true;
        Selected = false;

        if(unlocked){
			fieldName.gameObject.SetActive(true);
			matchType.gameObject.SetActive(true);
			foreach(Image img in grayStars) {
				img.gameObject.SetActive(true);
				img.color = Color.white;
			}
        }else{
            // A locked row shows the required star count on the lock's "Text" child.
            lockImage.transform.Find("Text").GetComponent<Text>().text = unlockStarNum.ToString();
            fieldName.gameObject.SetActive(false);
            matchType.gameObject.SetActive(false);
            foreach(Image img in grayStars) {
                img.gameObject.SetActive(false);
            }
        }

		StarCount = LocalDB.getSubLevelStar(XGlobal.curBigLv, index);
	}

    public bool Selected {
        set {
            if (value || !unlockedState) {
                matchType.color = Color.black;
                fieldName.color = Color.black;
            }
            else {
                matchType.color = Color.black;
                fieldName.color = Color.black;
            }
        }
    }

    public int StarCount {
        get {
            return starCount;
        }
        set {
            starCount = value;
            // For example, StarCount 2 activates stars[0] and stars[1] and hides stars[2]; values
            // above 3 light all three.
            stars[0].SetActive(starCount > 0);
            stars[1].SetActive(starCount > 1);
            stars[2].SetActive(starCount > 2);
        }
    }
}
