/*
 * Every 0.75 seconds of accumulated frame time, gives the assigned UI text a new random colour,
 * carrying any surplus time over.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelloWorldManager : MonoBehaviour
{
    public Text helloWorldHolder;
    private float timer;

    private void Start() {
        timer = 0f;
    }

    private void Update() {
        timer += Time.deltaTime;

        if (timer > 0.75f) {
            timer -= 0.75f;
            helloWorldHolder.color = new Color(Random.value, Random.value, Random.value);
        }
    }
}
