// Stand-in for Unity Standard Assets' FirstPersonController (the asset package is not here).
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.Characters.FirstPerson
{
	public class FirstPersonController : MonoBehaviour
	{
		const float WalkSpeed = 5, LookSpeed = 2;
		public bool SetNoBodyMove;

		// Walks level by "Horizontal"/"Vertical" and turns by "Mouse X" (yaw) and "Mouse Y" (pitch).
		void Update()
		{
			if (SetNoBodyMove)
				return;
			Vector3 forward = transform.forward, right = transform.right;
			forward.y = 0;
			right.y = 0;
			float h = CrossPlatformInputManager.GetAxis("Horizontal"), v = CrossPlatformInputManager.GetAxis("Vertical");
			transform.position += (right.normalized * h + forward.normalized * v) * WalkSpeed * Time.deltaTime;
			Vector3 e = transform.localEulerAngles;
			float pitch = e.x > 180 ? e.x - 360 : e.x;
			pitch = Mathf.Clamp(pitch - CrossPlatformInputManager.GetAxis("Mouse Y") * LookSpeed, -90, 90);
			transform.localEulerAngles = new Vector3(pitch, e.y + CrossPlatformInputManager.GetAxis("Mouse X") * LookSpeed, 0);
		}
	}
}
