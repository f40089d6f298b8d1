using UnityEngine;

public class ComicManager : MonoBehaviour {
}
