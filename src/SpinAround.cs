using UnityEngine;

public class SpinAround : MonoBehaviour {

    public Vector3 origin;
    public float positionOffset = 5; // this is the offset on the x from center
    public float distance = 1f; // this is the distance from each other of the blocks
    public float variance = 5f; // this is the added distance when sinning both
    public float frequency = 5f; // this is the sinning frequency
    public float amplitude = 1f; // this is a measure for the sin

    public float speed = 1f;

    // Use this for initialization
    void Start () {
        origin = transform.position;
    }
	
	// Update is called once per frame
	void Update () {

        float sin = Mathf.Sin(Time.time * speed);
        float cos = Mathf.Cos(Time.time * speed);

        // The radius is positionOffset + distance + variance*cos(t*speed*frequency), scaled by
        // amplitude; with the defaults it swings between 1 and 11 around origin on the XZ plane.
        Vector3 sinning = new Vector3(sin, 0f, cos) * (positionOffset + distance + variance * Mathf.Cos(Time.time * speed * frequency) ) * amplitude;
        transform.position = origin + sinning;
	}
}
