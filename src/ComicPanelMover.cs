/*
 * An empty component that declares no fields and handles no Unity messages.
 */
using UnityEngine;

public class ComicPanelMover : MonoBehaviour {
}
