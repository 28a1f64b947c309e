/*
 * Gives subclasses server answers for the tutorial. Start registers a TUTORIAL_ANS packet handler,
 * each packet is deserialized and passed to onHandle, and End removes the handler. Subclasses that
 * override Start or End must call these versions to keep the registration paired.
 */
using UnityEngine;
using obritia.Common;
using obritia.Game;

namespace Tutorial
{
	public abstract class NetworkActionBase : ActionBase
	{
		/// <summary>
		/// This value is sent with tutorial requests; ItemAction passes it to RPC_TutorialReq.
		/// </summary>
		public uint tutorialSeq;
		public uint tutorialTriggerNum;

		protected abstract void onHandle(TutorialAns ans);
		
		protected NetworkActionBase()
		{}

		public override void Start ()
		{
			Network.Instance.SetPacketHandler(obritia.MessageId.MessageId.TUTORIAL_ANS, handle);

			base.Start();
		}

		private void handle(System.IO.MemoryStream memoryStream)
		{
			TutorialAns ans = Network.Instance.Deserialize<TutorialAns>(memoryStream);

			onHandle(ans);
		}

		public override void End()
		{
            Network.Instance.RemovePacketHandler(obritia.MessageId.MessageId.TUTORIAL_ANS);

			base.End();
		}
	}
}
