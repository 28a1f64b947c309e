/*
 * Finds a scene object by name, brings it forward through InputBlockDialogController, and puts its
 * world position back on End; when no object has that name, the action ends immediately.
 */
using UnityEngine;

namespace Tutorial
{
	public class FrontizeAction : ActionBase
	{
		public string name;
		
		private GameObject obj;
		private Vector3 originalPos;
		
		public FrontizeAction()
		{ }

		public override void Start ()
		{
			// 이름 찾아서 찾은 오브젝트 맨 앞으로~, 완료 시 원상복구.
			obj = GameObject.Find(name);
			if (null == obj) {
				End();
				return;
			}
			originalPos = obj.transform.position;
			
			InputBlockDialogController.Instance.FrontizeObject(obj);
			
			base.Start();
		}
		
		public override void End ()
		{
			if (null != obj) {
				obj.transform.position = originalPos;
			}
				
			base.End();
		}
	}
}
