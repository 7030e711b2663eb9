/*
 * On start, moves three buttons up by offset and inward from their sides when the canvas is at
 * least twice as tall as wide, as on 2436×1125 screens; 1920×1080 is left as is.
 */
using UnityEngine;

public class iPhoneX_Fixer : MonoBehaviour
{
	[SerializeField]
	private float offset;
	[SerializeField]
	private RectTransform leftButton;
	[SerializeField]
	private RectTransform rightButton1;
	[SerializeField]
	private RectTransform rightButton2;
	
	private void Start()
	{
		Canvas cv = GetComponentInParent<Canvas>();
		if(cv.pixelRect.height / cv.pixelRect.width < 2f)
			return;

		leftButton.anchoredPosition += Vector2.right * offset + Vector2.up * offset;
		rightButton1.anchoredPosition += Vector2.left * offset + Vector2.up * offset;
		rightButton2.anchoredPosition += Vector2.left * offset + Vector2.up * offset;
	}
}
