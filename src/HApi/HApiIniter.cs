/*
 * Forwards every press and release to the Walker; the first press also starts the game and
 * subscribes to the quit button's hide event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using HFramework.GameplayUI.Content;
using Object = UnityEngine.Object;

namespace ShapeWalker.HApi
{
	using HApi = HFramework.API.HApi;

	public class HApiIniter : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		private QuitButton quitButton;
		private bool started;
		private bool hiddenEmitted;

		public void OnPointerDown(PointerEventData eventData)
		{
			if (!started)
			{
				HApi.Gameplay.StartGame();
				// The true argument lets the search find the quit button even while it is
				// inactive.
				quitButton = Object.FindObjectOfType<HFramework.GameplayUI.GameplayUIContextView>().GetComponentInChildren<QuitButton>(true);
				quitButton.OnHide += ActivateQuitButton;
				started = true;
			}
			Walker.Instance.InputHeldDown();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			Walker.Instance.InputRaised();
			// Once the quit button has been shown again, the next release removes this input
			// catcher.
			if (hiddenEmitted)
				Object.Destroy(gameObject);
		}

		private void ActivateQuitButton()
		{
			hiddenEmitted = true;
			quitButton.gameObject.SetActive(true);
			quitButton.OnHide -= ActivateQuitButton;
		}
	}
}
