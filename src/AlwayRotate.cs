using UnityEngine;

public class AlwayRotate : MonoBehaviour {
    public float speed = 500;
	
	// Update is called once per frame
	void Update () {
        // Turns speed degrees per second about local Z, in the negative direction.
        transform.Rotate(new Vector3(0, 0, -speed * Time.deltaTime));
	}
}
