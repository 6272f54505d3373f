using UnityEngine;
using UnityEngine.UI;

namespace Common
{
	/// <summary>
	/// The alert popup that BaseClass.showAlert opens: a message and an OK button that closes it and
	/// calls the callback.
	/// </summary>
	public class AlertPopup : MonoBehaviour 
	{
		public delegate void onAlertCallback();

		public Text txtMessage;

		onAlertCallback callback;

		public void show(string message, onAlertCallback cb)
		{
			txtMessage.text = message;
			callback = cb;
			gameObject.SetActive(true);
		}

		public void onClickOK()
		{
			gameObject.SetActive(false);
			if(callback != null)
			{
				callback();
			}
		}
	}
}
