/*
 * Pulses the eye and mouth bones while Animate is set, and eases them back to normal scale
 * otherwise.
 */
using UnityEngine;
using Photon.Pun;

public class DBBarrelDwarfFaceAnim : MonoBehaviour
{
	public bool Animate = false;
	public Transform BoneEyes;
	public Transform BoneMouth;
	void LateUpdate()
	{
		if (Animate)
		{
			Vector3 ScaleAdd = new Vector3(0.5f,0.5f,0.5f);
			// The target scale swings between 1 and 1.5 every π/5 seconds. The mouth's
			// quarter-cycle shift puts it at 1.5 when the eyes are at 1.
			Vector3 TargetScale = new Vector3(1,1,1)+ScaleAdd*Mathf.Abs(Mathf.Sin(Time.time*5));
			BoneEyes.localScale = Vector3.Lerp(BoneEyes.localScale,TargetScale,10*Time.deltaTime);
			TargetScale = new Vector3(1,1,1)+ScaleAdd*Mathf.Abs(Mathf.Sin(Mathf.PI*0.5f+Time.time*5));
			BoneMouth.localScale = Vector3.Lerp(BoneMouth.localScale,TargetScale,10*Time.deltaTime);
		}
		else
		{
			BoneEyes.localScale = Vector3.Lerp(BoneEyes.localScale,new Vector3(1,1,1),10*Time.deltaTime);
			BoneMouth.localScale = Vector3.Lerp(BoneMouth.localScale,new Vector3(1,1,1),10*Time.deltaTime);
		}
	}
}
