/*
 * Scrolls a RawImage's texture by shifting the offset of its uvRect each frame at separate speeds
 * per axis, using a cached rect whose size is written back along with the new offset.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class RawImageUVEffect : MonoBehaviour {
	private RawImage myRawImage = null;
	private Rect tempRect;
	//速度 每100像素
	public float speedPer100_X = 0;
	public float speedPer100_Y = 0;
	
	void Awake () {
		myRawImage = this.gameObject.GetComponent<RawImage>();
		if (myRawImage == null) {
			Destroy(this);
			return;
		}
		
		// Update writes back the width and height held in tempRect, so size changes must go
		// through SetCurUVRect or they are overwritten on the next scrolling frame.
		tempRect = myRawImage.uvRect;
	}
	
	void Update () {
		if (speedPer100_X != 0 || speedPer100_Y != 0) {
			// Speed is in hundredths of a UV unit per second, so speedPer100_X = 50 moves 0.5 of
			// the texture width each second, whatever the frame rate.
			tempRect.x = myRawImage.uvRect.x + speedPer100_X*0.01f*Time.deltaTime;
			tempRect.y = myRawImage.uvRect.y + speedPer100_Y*0.01f*Time.deltaTime;
			myRawImage.uvRect = tempRect;
		}
	}
	
	public void SetCurUVRect(Rect rect) {
		if(myRawImage!=null) {
			myRawImage.uvRect = rect;
			tempRect = rect;
		}
	}
	
	public void SetColor(Color color) {
		if(myRawImage!=null) {
			myRawImage.color = color;
		}
	}
	
	public static RawImageUVEffect AddRawImageUVEffect (GameObject go, float speedPer100_X = 0f, float speedPer100_Y = 0f)
	{
		if (!go)
		{
			return null;
		}
		
		RawImageUVEffect theSC = go.GetComponent<RawImageUVEffect>();
		if (theSC == null)
		{
			theSC = go.AddComponent<RawImageUVEffect>();
		}
		
		if(theSC!=null) {
			theSC.speedPer100_X = speedPer100_X;
			theSC.speedPer100_Y = speedPer100_Y;
		}
		
		return theSC;
	}
}
