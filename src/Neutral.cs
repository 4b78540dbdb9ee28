/*
 * Shows a resting or base look at random and raises the object slightly once.
 */
using UnityEngine;

public class Neutral : MonoBehaviour
{
    public GameObject baseImage;
    public GameObject restImage;
    [Range(0.0f, 1.0f)] public float restChance;

    void Start()
    {
        // With restChance = 0.25, about one object in four shows its resting image.
        if (Random.value < restChance)
        {
            baseImage.SetActive(false);
            restImage.SetActive(true);
        } else
        {
            baseImage.SetActive(true);
            restImage.SetActive(false);
        }

        transform.position = new Vector2(transform.position.x, transform.position.y + 0.3f);
    }
}
