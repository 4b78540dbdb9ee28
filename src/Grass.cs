using DG.Tweening;
using UnityEngine;

public class Grass : MonoBehaviour
{
    public Sprite[] images;
    public Sprite grass;
    [Range(0f, 1f)]
    public float chanceGrass;
    public Sprite flower1;
    [Range(0f, 1f)]
    public float chanceFower1;
    public Sprite flower2;
    [Range(0f, 1f)]
    public float chanceFower2;
    private SpriteRenderer spriteRenderer;
    private bool shaking;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.flipX = Random.value < 0.5f;
        // Range's int upper bound is exclusive, so any sprite in images can be chosen.
        spriteRenderer.sprite = images[Random.Range(0, images.Length)];
        transform.localScale *= Random.Range(0.85f, 1.25f);
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The flag stops overlapping shakes, and it is cleared only when the tween completes.
        if (!shaking)
        {
            shaking = true;
            transform.DOShakeRotation(0.5f, new Vector3(0f, 0f, 100f), 25, 90f, true).OnComplete(() => { shaking = false; });
        }
    }
}
