using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Each test starts on a clean engine, clean saved data and clean game statics, as a fresh app start would.
	public abstract class GameTest : IDisposable
	{
		/// <summary>
		/// LocalDB.load() runs last, so it reads the saved data that Host.Clear() has just emptied
		/// and sees the statics already reset.
		/// </summary>
		protected GameTest()
		{
			Host.Clear();
			RiseSdk.Instance.Reset();
			((IDictionary) typeof(MsgFacade).GetField("registry", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			// These private statics are found by name. If any of them is renamed, GetField gives
			// null and every test fails in this constructor.
			typeof(DelayInvoke).GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(IvyHttpHelper).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			XGlobal.curBigLv = 0;
			XGlobal.curSubLv = 0;
			XGlobal.curEventIdx = 0;
			XGlobal.eventRacing = false;
			XGlobal.eventsMatchList.Clear();
			XGlobal.hasNotice = false;
			XGlobal.canFreeRepair = false;
			GameUI.gamePause = false;
			GameUI.isReady = false;
			GameUI.levelComplete = false;
			GuideItem.forceGuiding = false;
			GuideItem.curGuideType = GuideItem.GuideType.None;
			LocalDB.extraDataGetted = false;
			LocalDB.load();
		}

		// Catches the messages sent on the bus, such as those to screens that no first-commit file holds.
		protected class Recorder : MsgMediator
		{
			public readonly List<MsgFacade.MsgType> got = new List<MsgFacade.MsgType>();
			public string name { get { return "Recorder"; } }
			/// <summary>
			/// It registers itself on creation and stays registered until the next test's
			/// constructor empties the registry.
			/// </summary>
			public Recorder() { MsgFacade.registorMediator(this); }
			public void handleMsg(MsgFacade.MsgType msgId, object body, Action action) { got.Add(msgId); }
		}

		/// <summary>
		/// Clears the engine again, so objects from this test do not outlive it.
		/// </summary>
		public virtual void Dispose()
		{
			Host.Clear();
		}

		// A click on the button at that path, as the player's tap.
		protected static void Press(Transform root, string path)
		{
			root.Find(path).GetComponent<Button>().OnPointerClick(null);
		}

		protected static string TextAt(Transform root, string path)
		{
			return root.Find(path).GetComponent<Text>().text;
		}
	}
}
