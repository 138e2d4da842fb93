/*
 * Debug buttons that call the dialog's show-animation test and hide methods.
 */
using UnityEngine;

public class TestDlgAnim : MonoBehaviour {
	public BaseUI testDlg;
	void OnGUI(){
		if (testDlg == null)
			return;
		
		// Drawn on every GUI pass; at most one button acts per pass.
		if(GUI.Button(new Rect(100, 100, 150, 30), new GUIContent("Show "+testDlg.name))){
			testDlg.testShowAnim();
		}else if(GUI.Button(new Rect(100, 140, 150, 30), new GUIContent("Hide "+testDlg.name))){
			testDlg.hide();
		}
	}
}
