/*
 * On start, takes the UFO flag held by the main level control, reparents it under this object at
 * local (3, 0, 10), and stops its animation. If either reference is missing, it does nothing.
 */
using UnityEngine;

public class UFOFlagCreater : MonoBehaviour {
	GameObject flag;
	Vector3 flagPosition = new Vector3(3f, 0f, 10f);
	
	void Start () 
	{
		if(GameManager.Instance.MainLevelControl != null && GameManager.Instance.MainLevelControl.UFO_Flag != null)
		{
			flag = GameManager.Instance.MainLevelControl.UFO_Flag;
			
			flag.transform.parent = transform;
			
			flag.transform.localPosition = flagPosition;
			
			UFOFlagControl script = flag.GetComponent<UFOFlagControl>();
			script.StopAnim();
			
		}
	}
	
	void Update () {
	
	}
}
