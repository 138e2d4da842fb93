/*
 * Holds the game's designer-edited data in one shared instance: the car list, match levels with
 * their matches and racers, daily tasks and achievements, plus the nested serializable types and
 * enums that describe them. The first object to wake claims the static instance; later ones log a
 * warning and leave it in place. Because the component also runs in the editor, the price offset
 * applied to every car is limited to play mode and is applied only by the object that claims the
 * instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class XGameConfigs : MonoBehaviour
{
	public static XGameConfigs instance;

	public List<Car> cars;
	public MatchLevel[] matchLevels;
    public MissionSet[] dailyTasks;
    public MissionSet[] achievements;

	//--- 相关功能配置 ---
	public float maxTopSpeed = 500;
	public float maxAcc = 10;
	public float maxNosSpeed = 20;
	public float maxHandle = 30;

	/// <summary>
	/// Step sizes per upgrade level; accPerLevel is the only negative one.
	/// </summary>
	public float topSpeedPerLevel = 5;
	public float accPerLevel = -0.1f;
	public float nosSpeedPerLevel = 1;
	public float handlePerLevel = 0.2f;

	void Awake()
	{
		// Returning here also skips addSalt for the duplicate, leaving its prices untouched.
		if (XGameConfigs.instance != null)
		{
			Debug.LogWarning("Already has XGameConfigs object.");
			return;
		}

		XGameConfigs.instance = this;

		// ExecuteInEditMode makes Awake run in the editor too; without this check the edit-time
		// prices would be shifted every time the object loads.
		if(UnityEngine.Application.isPlaying){
			addSalt();
		}
	}

	/// <summary>
	/// Adds one fixed offset to the unlock price, the full upgrade price and all four fields of
	/// every upgrade price of every car, leaving priceType alone; a null or empty list does
	/// nothing.
	/// </summary>
	private void addSalt(){
		if(cars == null || cars.Count <= 0){
			return;
		}
		Car car = null;
		int num;
		int i;
		// Iteration order doesn't change the result, since each field gets the offset exactly
		// once. The struct fields are reached through a class field and array elements, so the
		// additions land on the stored values.
		for(int j=cars.Count-1; j>=0; j--){
			car = cars[j];
			car.unlockPrice.price += -928746f;
			car.fullUpgradePrice.price += -928746f;
			num = car.upgradePrices.Length;
			for(i=0; i<num; i++){
				car.upgradePrices[i].acc += -928746f;
				car.upgradePrices[i].handle += -928746f;
				car.upgradePrices[i].nosSpeed += -928746f;
				car.upgradePrices[i].topSpeed += -928746f;
			}
		}
	}

	#region Classes


	public enum MatchType : int
	{
		Classic = 0,
		Elimination = 1,
		OneVsOne = 2,
		TimeTrail = 3,
		TestDrive = 4,
	}

    /// <summary>
    /// Maps a match type to its display label; values outside the five members, such as a cast
    /// integer, yield an empty string.
    /// </summary>
    public static string GetMatchTypeName(MatchType t)
    {
        switch (t)
        {
            case MatchType.Classic:
                return "CLASSIC";
            case MatchType.Elimination:
                return "ELIMINATION";
            case MatchType.OneVsOne:
                return "1 VS 1";
            case MatchType.TimeTrail:
                return "TIME TRAIL";
            case MatchType.TestDrive:
                return "TEST DRIVE";
            default:
                return string.Empty;
        }
    }

	//0:D 1:C 2:B 3:A 4:S 5:none
	public enum CarRange
	{
		D,
		C,
		B,
		A,
		S,
		None
	}

	/// <summary>
	/// Car stats, prices and look; each entry in upgradePrices carries a cost for each of the four
	/// stats under a single price type.
	/// </summary>
	[Serializable]
	public class Car
	{
		public string name;
        public Sprite title;
		public float topSpeed;
		public float acc;
		public float nosSpeed;
		public float handle;

		public CarPrice unlockPrice;
		public Price[] upgradePrices;
		public CarPrice fullUpgradePrice;

		public Color color;

		public UnityEngine.Object standard;
		public UnityEngine.Object lowpoly;

		public CarRange carRangeId = CarRange.A;
		public Sprite carRange;

		public Sprite decalSprite;
		public Sprite decalSprite2;

		public Color decalColor;
		public Color decalColor2;

		public Texture bodyNormalTex;
		public Texture bodyDecalTex;
		public Texture bodyDecalTex2;
	}

	public enum PriceType
	{
		Gold,
		Diamond,
		Money,
		Other,
	}

	[Serializable]
	public struct Price
	{
		public PriceType priceType;
		public float topSpeed;
		public float acc;
		public float nosSpeed;
		public float handle;
	}

	[Serializable]
	public struct CarPrice
	{
		public PriceType priceType;
		public float price;
	}

	[Serializable]
	public class Match
	{
		public MatchType type;
		public bool clockwise;
		public int lap = 1;
		public int playerStartIdx;
        public int unlockStarNum;
		public string scene;
        public Racer[] racers;
        public ObstacleAiCarSet[] obstacleAiCars;
		/// <summary>
		/// The defaults -1 and None lie outside any list index and after S in CarRange.
		/// </summary>
		public int needCarIdx = -1;
		public CarRange needCarRange = CarRange.None;
		[Tooltip("从一星的时间往下填")]
		public float[] timeStar = new float[3];
		public EventReward lastReward;
		public EventReward newReward;

		public string newShowSceneName;
		public string lastShowSceneName;
		public int myNewRank = -1;
        public string newMatchImgUrl;
        public string lastMatchImgUrl;
		public string startTime;
		public string finishTime;
        public string lastRankTag;
        public string newRankTag;
	}

	[Serializable]
	public class Racer
	{
		public string name;
		public int carIndex;
		public string carName;
		public Color carColor;

		public float performance;
		public int topSpdLevel;
		public int accLevel;
		public int nosSpdLevel;
		public int handleLevel;
	}

	[Serializable]
	public class Reward
	{
		public int gold;
        public int diamond;
	}

	[Serializable]
	public class EventReward
	{
        public Reward firstPosReward;
        public Reward finishReward;
		public Reward top10Reward;
		public Reward top50Reward;
		public Reward top100Reward;
	}

	[Serializable]
	public class MatchLevel
	{
        public string name;
        public int unlockStarNum;

        public string saleCarName;
        public int saleCarLevelIdx;
        public float saleCarOldPrice;
        public float saleCarNewPrice;

        public CarPrice unlockPrice;

        public Match[] matches;
	}

    [Serializable]
    public class ObstacleAiCarSet
    {
        public bool clockwise = true;
        public bool detectable = true;
    }

    public enum MissionType
    {
        TotalMatch,
        Classic,
        Vs,
        Elimination,
        Timer,
        TestDrive,
        UpgradeCar,
        PaintCar,
        MaintenanceCar,
        RewriteRecord,
        DriftDistance,
        FlyTime,
        BrushPast,
        SafeDrive,
        SRangeCar,
        ARangeCar,
        BRangeCar,
        CRangeCar,
        DRangeCar,
        TotalCar,
        FullLevelCar,
        UnlockLevel2,
        UnlockLevel3,
        UnlockLevel4,
        UnlockLevel5,
        PerfectLevel1,
        PerfectLevel2,
        PerfectLevel3,
        PerfectLevel4,
        PerfectLevel5,
        Rank1st,
        TotalStar,
        Vip1,
        Vip2,
        Vip3,
        Vip4,
        Vip5,
        CompleteTask
    }

    /// <summary>
    /// Pairs a mission type and target number with display text and a reward expressed as a
    /// CarPrice.
    /// </summary>
    [Serializable]
    public struct MissionSet
    {
        public MissionType type;
        public int completeNum;
        public string describe;
        public string missionName;
        public CarPrice reward;
    }

	#endregion
}
