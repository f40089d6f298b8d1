using UnityEngine;
using GuitarHero;
public class AutoPlay : MonoBehaviour
{
	public GH_Manager game;
    // Use this for initialization
    void Start()
    {
		// Starts the game at once with no player input step.
		game.StartGame();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
