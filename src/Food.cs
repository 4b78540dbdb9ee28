using UnityEngine;

/// <summary>
/// Picks a random sprite at spawn and sets value to its index plus one.
/// </summary>
public class Food : MonoBehaviour
{
    public int value;
	public Sprite[] images;
    
    // Start is called before the first frame update
    void Start()
    {
        int index = Random.Range(0, images.Length);
        GetComponent<SpriteRenderer>().sprite = images[index];
        // With three sprites, value is 1, 2 or 3 to match the chosen image.
        value = index + 1;
    }
}
