/*
 * Shows a crack-dungeon banner for the configured round when triggered, picking the start text for
 * TYPE_START and the clear text for any other type.
 */
using UnityEngine;

public class CrackStartNotifier : MonoBehaviour {

	public enum NotifyType : int {
		TYPE_START = 0,
		TYPE_CLEAR,
	}
	
	public int _round = 0;
	public NotifyType _type = NotifyType.TYPE_START;
	public string _title = "input title here";

	void OnTriggered (object triggerObject) {
		UIRootController ctrl = UIRootController.Instance;
		if (ctrl != null) {
			string msg;
			switch (_type) {
			case NotifyType.TYPE_START:
				msg = string.Format(TorchStringTable.Instance.GetString("banner_crack_start_f"), _round);
				break;
			default:
				msg = string.Format(TorchStringTable.Instance.GetString("banner_crack_clear_f"), _round);
				break;
			}
			
			// Nothing is queued when UIRootController.Instance is null. The callback writes the
			// already formatted message into the banner's first text.
			BannerController.EnqueueBannerAt(ctrl._notifyMessageLayer, "Game_Banner_Crack", (BannerController banner) =>
			{
                banner._texts[0].Text = msg;
			});
		}
	}
}
