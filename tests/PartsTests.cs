/*
 * Tests for small Unity components, run through the test host's simulated frames, and for the
 * terrain operations of a TrackBuildR track. Each test builds an object tree with Host.Tree from
 * "name:Components" path strings. It assigns the fields the components need, activates the root,
 * then advances time with Host.Frame or Host.RunFor and checks the result. The terrain tests share
 * BuildTrack, which gives a fresh terrain and a three-point looped track whose curves are already
 * calculated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The small components seen through frames, and the track's terrain merge.
	public class PartsTests : GameTest
	{
		/// <summary>
		/// Host.Tree builds the root and its child paths, and the requested component is read from
		/// the root. So T must be listed in the root's component spec, or the result is null.
		/// </summary>
		static T Build<T>(string root, params string[] paths) where T : Component
		{
			return Host.Tree(root, paths).GetComponent<T>();
		}

		[Fact]
		public void ProgressBar_TweensTowardTheClampedValue_AndSetsAtOnceWithColours()
		{
			// The bar is built with its Fill child, and imgFill is wired before activation so the
			// bar's start-up code can size it.
			UIProgressBar bar = Build<UIProgressBar>("!Bar:RectTransform,UIProgressBar", "Fill:Image");
			bar.imgFill = bar.transform.Find("Fill").GetComponent<Image>();
			RectTransform fill = bar.imgFill.rectTransform;
			// 200 x 20 is the full-scale fill. Later widths are this 200 times value / MaxValue,
			// and the height of 20 is never touched.
			fill.sizeDelta = new Vector2(200f, 20f);
			bar.gameObject.SetActive(true);
			// Activation alone resets the fill width to 0 before any value is set.
			Assert.Equal(0f, fill.sizeDelta.x);

			bar.Value = 0.5f;
			Host.Frame();
			// One frame after setting 0.5, the width is strictly between 0 and 100, which shows a
			// tween rather than a jump.
			Assert.InRange(fill.sizeDelta.x, 1f, 99f);
			Host.RunFor(0.5f);
			Assert.Equal(100f, fill.sizeDelta.x, 2);
			// 3 exceeds MaxValue 1, so Value reads back as 1 and the tween runs to the full 200.
			bar.Value = 3f;
			Assert.Equal(1f, bar.Value);
			Host.RunFor(0.8f);
			Assert.Equal(200f, fill.sizeDelta.x, 2);
			Assert.Equal(20f, fill.sizeDelta.y);

			// Without a tween, the width follows at once: 0.2 gives 40. The colour comes from the
			// fraction: red at 0.2, green at 0.9.
			bar.setValueNoTween(0.2f);
			Assert.Equal(40f, fill.sizeDelta.x, 2);
			Assert.Equal(Color.red, bar.imgFill.color);
			bar.setValueNoTween(0.9f);
			Assert.Equal(Color.green, bar.imgFill.color);
			// With MaxValue 2, the value 0.9 is a fraction of 0.45, so the width is 200 * 0.45 =
			// 90 and the fill is orange, between the red and green cases.
			bar.MaxValue = 2f;
			bar.setValueNoTween(0.9f);
			Assert.Equal(90f, fill.sizeDelta.x, 2);
			Assert.Equal(new Color(1f, 0.5f, 0f, 1f), bar.imgFill.color);
		}

		[Fact]
		public void FadeImage_FadesInThenStops_AndReplaysWhenEnabled_FlagMaskHidesAfterItsTime()
		{
			UIFadeImage fade = Build<UIFadeImage>("!Fade:Image,UIFadeImage");
			// start is the alpha the fade begins from. After one frame, alpha is already above 0.2
			// but below 1.
			fade.start = 0.2f;
			fade.gameObject.SetActive(true);
			Image img = fade.GetComponent<Image>();
			Host.Frame();
			Assert.InRange(img.color.a, 0.21f, 0.99f);
			Host.RunFor(1f);
			Assert.Equal(1f, img.color.a);
			// Once alpha reaches 1, the component disables itself. Re-enabling restarts the fade
			// at once, without waiting for a frame.
			Assert.False(fade.enabled);
			fade.start = 0f;
			fade.enabled = true;
			Assert.InRange(img.color.a, 0f, 0.5f);

			FlagMask mask = Build<FlagMask>("!Mask:FlagMask", "Flag");
			mask.flagObj = mask.transform.Find("Flag").gameObject;
			// Activating the mask hides both the mask and its flag until show is called.
			mask.gameObject.SetActive(true);
			Assert.False(mask.gameObject.activeSelf || mask.flagObj.activeSelf);
			int hidden = 0;
			// show(0.3, callback) reveals both objects. The callback runs once, between 0.2 s and
			// 0.4 s, and both objects are then hidden again.
			mask.show(0.3f, () => hidden++);
			Assert.True(mask.gameObject.activeSelf && mask.flagObj.activeSelf);
			Host.RunFor(0.2f);
			Assert.Equal(0, hidden);
			Host.RunFor(0.2f);
			Assert.Equal(1, hidden);
			Assert.False(mask.gameObject.activeSelf || mask.flagObj.activeSelf);
			// A second FlagMask is destroyed within a frame, and the static instance stays the
			// first one.
			GameObject second = Host.Tree("Mask2:FlagMask", "Flag");
			Host.Frame();
			Assert.True(second == null);
			Assert.Same(mask, FlagMask.instance);
		}

		[Fact]
		public void DelayInvoke_DestorySelf_DontDestroyed_KeepTheirTimesAcrossALoad()
		{
			Host.RegisterScene("Next", () => { });
			int calls = 0;
			// The 0.5 s call must survive the scene load below. A null action with a 0.1 s delay
			// must not throw when its time comes.
			DelayInvoke.delayDo(() => calls++, 0.5f);
			DelayInvoke.delayDo(null, 0.1f);
			DestorySelf fx = Build<DestorySelf>("!Fx:DestorySelf");
			fx.destorySelfTime = 0.3f;
			fx.gameObject.SetActive(true);
			GameObject kept = Host.Tree("Kept:DontDestroyed"), plain = Host.Tree("Plain");
			Host.RunFor(0.2f);
			// Unity's overloaded == reports a destroyed object as null. The self-destroying object
			// is still alive at 0.2 s and gone by 0.4 s, after its 0.3 s lifetime.
			Assert.True(fx.gameObject != null);
			Host.RunFor(0.2f);
			Assert.True(fx.gameObject == null);
			// The load destroys the plain object but keeps the DontDestroyed one. The delayed
			// call, due at 0.5 s, has not fired at about 0.4 s and fires once by 0.6 s.
			Application.LoadLevelAsync("Next");
			Host.Frame();
			Assert.True(kept != null && plain == null);
			Assert.Equal(0, calls);
			Host.RunFor(0.2f);
			Assert.Equal(1, calls);
		}

		[Fact]
		public void UIActiveSound_PlaysOneOfItsSoundsOnEnable_OrAfterItsDelayWhileStillEnabled()
		{
			AudioPlayer player = Build<AudioPlayer>("!Audio:AudioPlayer");
			// An AudioPlayer with one sound named beep creates a child Sound/beep holding its
			// AudioSource, which the test reads to see whether anything played.
			player.sounds = new List<AudioPlayer.AudioSet> { new AudioPlayer.AudioSet { clip = new AudioClip { name = "beep" } } };
			player.musics = new List<AudioPlayer.AudioSet>();
			player.gameObject.SetActive(true);
			AudioSource beep = player.transform.Find("Sound/beep").GetComponent<AudioSource>();

			// With no delay, the sound plays during activation itself.
			UIActiveSound now = Build<UIActiveSound>("!Now:UIActiveSound");
			now.activeSoundNames = new[] { "beep" };
			now.gameObject.SetActive(true);
			Assert.True(beep.isPlaying);
			beep.Stop();

			UIActiveSound late = Build<UIActiveSound>("!Late:UIActiveSound"), gone = Build<UIActiveSound>("!Gone:UIActiveSound");
			late.activeSoundNames = gone.activeSoundNames = new[] { "beep" };
			late.delayTime = gone.delayTime = 0.5f;
			// gone is disabled before its 0.5 s delay ends, so nothing plays even after 0.6 s.
			gone.gameObject.SetActive(true);
			gone.enabled = false;
			Host.RunFor(0.6f);
			Assert.False(beep.isPlaying);
			// late plays only after its full delay: silent at 0.4 s, playing by 0.6 s.
			late.gameObject.SetActive(true);
			Host.RunFor(0.4f);
			Assert.False(beep.isPlaying);
			Host.RunFor(0.2f);
			Assert.True(beep.isPlaying);

			UIActiveSound none = Build<UIActiveSound>("!None:UIActiveSound");
			// An empty name list must not throw when enabled.
			none.activeSoundNames = new string[0];
			none.gameObject.SetActive(true);
		}

		[Fact]
		public void AutoRotate_SkyDome_CombineMesh_MoveAndJoinThroughFrames()
		{
			AutoRotate rig = Build<AutoRotate>("!Rig:AutoRotate", "Sky:SkyDome");
			// The default axis is y: 90 degrees per second for 0.5 s gives about 45 degrees.
			rig.angularSpeed = 90f;
			rig.gameObject.SetActive(true);
			AutoRotate roll = Build<AutoRotate>("!Roll:AutoRotate");
			// -30 degrees per second about Z for 0.5 s is -15 degrees, which eulerAngles reports
			// as 345.
			roll.axis = AutoRotate.Axis.Z;
			roll.angularSpeed = -30f;
			roll.gameObject.SetActive(true);
			Host.RunFor(0.5f);
			Assert.InRange(rig.transform.eulerAngles.y, 43f, 46f);
			Assert.InRange(roll.transform.eulerAngles.z, 344f, 346f);
			// The SkyDome child keeps an identity world rotation while its parent turns.
			Assert.True(rig.transform.Find("Sky").rotation == Quaternion.identity);

			GameObject combo = Host.Tree("!Combo:MeshFilter,MeshRenderer,CombineMesh", "A:MeshFilter", "B:MeshFilter");
			Transform a = combo.transform.Find("A"), b = combo.transform.Find("B");
			// The parent's offset of 100 and scale of 2 are absent from the joined bounds. Child A
			// at local x 10 spans x 10..11, and child B at local z 5 spans z 5..6, so the maximum
			// is (11, 0, 6) in the parent's local space.
			combo.transform.position = new Vector3(100f, 0f, 0f);
			combo.transform.localScale = new Vector3(2f, 2f, 2f);
			a.localPosition = new Vector3(10f, 0f, 0f);
			b.localPosition = new Vector3(0f, 0f, 5f);
			a.GetComponent<MeshFilter>().sharedMesh = Triangle();
			b.GetComponent<MeshFilter>().sharedMesh = Triangle();
			combo.SetActive(true);
			Host.Frame();
			Mesh joined = combo.GetComponent<MeshFilter>().mesh;
			// Two triangles give 6 vertices and 6 indices. The source children are then
			// deactivated, and the parent stays active.
			Assert.Equal(6, joined.vertices.Length);
			Assert.Equal(6, joined.triangles.Length);
			Assert.True(joined.bounds.max == new Vector3(11f, 0f, 6f));
			Assert.True(combo.activeSelf);
			Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
		}

		/// <summary>
		/// A unit right triangle in the xz plane, at the origin, +x and +z, so its bounds run 0..1
		/// on x and z.
		/// </summary>
		static Mesh Triangle()
		{
			Mesh m = new Mesh();
			m.vertices = new[] { Vector3.zero, new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 1f) };
			m.triangles = new[] { 0, 1, 2 };
			return m;
		}

		[Fact]
		public void UIButton_CommentBoard_ShadowTexture_TestDlgAnim_DoWhatTheirCodeSays()
		{
			UIButton button = Build<UIButton>("Btn:UIButton");
			UIButton clicked = null;
			// A click with no handler subscribed must not throw. A subscribed handler receives the
			// button itself.
			button.OnPointerClick(null);
			button.onClick += b => clicked = b;
			button.OnPointerClick(null);
			Assert.Same(button, clicked);

			GameObject cam = Host.Tree("!Cam:Camera");
			cam.tag = "MainCamera";
			cam.SetActive(true);
			// The pin sits straight ahead of the main camera, so it projects to the centre of the
			// screen, (640, 360). Moving it 1 unit in +x moves the line's end to the right.
			Transform pin = new GameObject("Pin").transform;
			pin.position = new Vector3(0f, 0f, 10f);
			UICommentBoard board = Host.Tree("!Canvas:RectTransform,Canvas", "Board:UICommentBoard,LineRenderer",
				"Board/Start", "Board/End").transform.Find("Board").GetComponent<UICommentBoard>();
			board.lineStart = board.transform.Find("Start");
			board.lineEnd = board.transform.Find("End");
			board.lineStart.localPosition = new Vector3(10f, 20f, 0f);
			board.worldEndpoint = pin;
			board.transform.root.gameObject.SetActive(true);
			Host.Frame();
			LineRenderer line = board.GetComponent<LineRenderer>();
			// Point 0 is lineStart's local position taken as is.
			Assert.True(line.GetPosition(0) == new Vector3(10f, 20f, 0f));
			Assert.True(line.GetPosition(1) == new Vector3(640f, 360f, 0f));
			pin.position = new Vector3(1f, 0f, 10f);
			Host.Frame();
			Assert.True(line.GetPosition(1).x > 650f);

			RenderTextureShadow shadow = Build<RenderTextureShadow>("!Shadow:MeshRenderer,RenderTextureShadow");
			shadow.t = new RenderTexture(64, 64, 16);
			shadow.gameObject.SetActive(true);
			Host.Frame();
			// After one frame, the render texture is the renderer material's main texture.
			Assert.Same(shadow.t, shadow.GetComponent<Renderer>().material.mainTexture);

			BaseUI dlg = Build<BaseUI>("!Dlg:BaseUI");
			TestDlgAnim tester = Build<TestDlgAnim>("!Tester:TestDlgAnim");
			tester.testDlg = dlg;
			tester.gameObject.SetActive(true);
			// Clicks on the GUI buttons labelled Show Dlg and Hide Dlg are queued, and two frames
			// are run after each one. Show makes the dialog shown and active; hide clears both.
			Host.QueueGuiClick("Show Dlg");
			Host.Frames(2);
			Assert.True(dlg.isShow && dlg.gameObject.activeSelf);
			Host.QueueGuiClick("Hide Dlg");
			Host.Frames(2);
			Assert.False(dlg.isShow || dlg.gameObject.activeSelf);
		}

		// A loop of three points: A to B runs straight along x = 100, C lies at (250, 150); terrain cell = position / 10.
		static TrackBuildRTrack BuildTrack(out Terrain terrain, float startHeight)
		{
			// The heightmap is 33 x 33 on a 330 x 600 x 330 terrain, so a normalised height h
			// means h * 600 world units.
			terrain = new GameObject("Terrain").AddComponent<Terrain>();
			TerrainData data = new TerrainData();
			data.heightmapResolution = 33;
			data.size = new Vector3(330f, 600f, 330f);
			float[,] h = new float[33, 33];
			for (int z = 0; z < 33; z++) {
				for (int x = 0; x < 33; x++) {
					// A negative startHeight makes a slope of x / 64 that rises along x only. Any
					// other value gives a flat terrain at that normalised height.
					h[z, x] = startHeight < 0f ? x / 64f : startHeight;
				}
			}
			data.SetHeights(0, 0, h);
			terrain.terrainData = data;
			TrackBuildRTrack track = new GameObject("Track").AddComponent<TrackBuildRTrack>();
			// There are three values per point: x, z and the z of its forward control point, all
			// at y 300. For example, point 0 sits at (100, 300, 50) with its control point at
			// (100, 300, 110).
			float[] p = { 100f, 50f, 110f, 100f, 250f, 310f, 250f, 150f, 90f };
			for (int i = 0; i < 3; i++) {
				GameObject holder = new GameObject("Point" + i);
				holder.AddComponent<MeshFilter>().sharedMesh = Triangle();
				holder.AddComponent<MeshRenderer>();
				holder.transform.position = new Vector3(p[i * 3], 300f, p[i * 3 + 1]);
				track.points.Add(new TrackBuildRPoint { holder = holder, position = holder.transform.position,
					forwardControlPoint = new Vector3(p[i * 3], 300f, p[i * 3 + 2]) });
			}
			// Curves are calculated here, so the merge and conform calls start from sampled
			// points.
			track.RecalculateCurves();
			return track;
		}

		[Fact]
		public void TrackBuildRTerrain_MergesTheTrackOrOneCurve_ConformsTheTrack_AndResets()
		{
			Terrain terrain;
			TrackBuildRTrack track = BuildTrack(out terrain, 0.2f);
			// Passing track[0] merges only the curve from A to B. Cell [15,10] (z 150, x 100) lies
			// on it and becomes 300 / 600 = 0.5, while [15,25] at point C stays at 0.2.
			TrackBuildRTerrain.MergeTerrain(track, terrain, track[0]);
			float[,] h = terrain.terrainData.GetHeights(0, 0, 33, 33);
			Assert.Equal(0.5f, h[15, 10], 2);
			Assert.Equal(0.2f, h[15, 25], 4);
			// The whole-track merge must still run with a point whose holder is null. It raises
			// C's cell to 0.5, and the far corner [30,30] stays untouched.
			track[1].holder = null;
			TrackBuildRTerrain.MergeTerrain(track, terrain);
			h = terrain.terrainData.GetHeights(0, 0, 33, 33);
			Assert.Equal(0.5f, h[15, 10], 2);
			Assert.Equal(0.5f, h[15, 25], 2);
			Assert.Equal(0.2f, h[30, 30], 4);
			// Reset sets the heights back to 1, both on the track and at a corner away from it.
			TrackBuildRTerrain.ResetTerrain(track, terrain);
			h = terrain.terrainData.GetHeights(0, 0, 33, 33);
			Assert.Equal(1f, h[15, 10]);
			Assert.Equal(1f, h[0, 32]);

			track = BuildTrack(out terrain, -1f);
			// On the slope, point 0 at x 100 gets height 10/64 * 600 plus a 0.2 lift, and its
			// forward control point moves by the same amount. Point C at x 250 uses 25/64.
			TrackBuildRTerrain.ConformTrack(track, terrain);
			Assert.Equal(10f / 64f * 600f + 0.2f, track[0].position.y, 2);
			Assert.Equal(10f / 64f * 600f + 0.2f, track[0].forwardControlPoint.y, 2);
			Assert.Equal(25f / 64f * 600f + 0.2f, track[2].position.y, 2);
			// The last curve's samples run from C's new height back to point 0's, so the loop
			// closes at the conformed heights, and the points are no longer dirty afterwards.
			Assert.Equal(track[2].position.y, track[2].sampledPoints[0].y, 2);
			Assert.Equal(track[0].position.y, track[2].sampledPoints[track[2].storedPointSize - 1].y, 2);
			Assert.False(track[1].isDirty);

			track = BuildTrack(out terrain, -1f);
			// The terrain's own y offset of -30 goes straight into the conformed heights.
			terrain.transform.position = new Vector3(0f, -30f, 0f);
			TrackBuildRTerrain.ConformTrack(track, terrain);
			Assert.Equal(10f / 64f * 600f - 30f + 0.2f, track[0].position.y, 2);
			Assert.Equal(10f / 64f * 600f - 30f + 0.2f, track[0].forwardControlPoint.y, 2);
		}
	}
}
