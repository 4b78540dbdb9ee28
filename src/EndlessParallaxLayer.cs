/*
 * Tiles a layer's first child sprite three times side by side and shifts the layer by a fraction
 * of each camera movement, giving the parallax effect. Start creates the two clones, one sprite
 * width to the left and one to the right. Move, called by the camera, offsets the layer. When the
 * camera has gone more than one width past the middle tile, Move shifts the tile at the far end
 * three widths over so the strip keeps covering the view.
 */
using UnityEngine;

public class EndlessParallaxLayer : MonoBehaviour
{
	public EndlessParallaxCamera endlessParallaxCamera;
	[Range(-0.2f, 1f)]
	public float distance;

	private GameObject image;
	private GameObject image1;
	private GameObject image2;
	private GameObject middle;
	private float size;

    // Start is called before the first frame update
    void Start()
    {
		if(endlessParallaxCamera == null)
			endlessParallaxCamera = Camera.main.GetComponent<EndlessParallaxCamera>();

		image = transform.GetChild(0).gameObject;
		if(image != null) {
			size = image.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
			middle = image;

			image1 = Instantiate(image);
			image1.transform.parent = transform;
			image1.name = image.name + " Clone 1";
			image1.transform.localPosition = new Vector2(image.transform.localPosition.x - size, image.transform.localPosition.y);

			image2 = Instantiate(image);
			image2.transform.parent = transform;
			image2.name = image.name + " Clone 2";
			image2.transform.localPosition = new Vector2(image.transform.localPosition.x + size, image.transform.localPosition.y);
		}
    }

	public void Move(float deltaX, float deltaY)
	{
		Vector3 tmp = transform.localPosition;
		// The camera passes old minus new, so a camera move of +2 in x with distance 0.5 adds 1
		// here and the layer trails the camera at half speed. A distance of 1 keeps the layer
		// fixed on screen, 0 leaves it in place, and negative values move it against the camera.
		// Vertical shift is damped to a tenth.
		tmp.x -= deltaX * distance;
		tmp.y -= deltaY * distance / 10f;
		transform.localPosition = tmp;
		
		// Example with size 10 and tiles at -10, 0 and 10: a camera at x 10.5 is more than 10 past
		// the middle, so the -10 tile jumps to 20 and the tile at 10 becomes the middle.
		if(endlessParallaxCamera.transform.position.x - middle.transform.position.x > size) {
			GameObject first = FirstOfThree(image, image1, image2);
			first.transform.position = new Vector2(first.transform.position.x + size * 3f, first.transform.position.y);
			middle = MiddleOfThree(image, image1, image2);
		} else if(middle.transform.position.x - endlessParallaxCamera.transform.position.x > size) {
			GameObject last = LastOfThree(image, image1, image2);
			last.transform.position = new Vector2(last.transform.position.x - size * 3f, last.transform.position.y);
			middle = MiddleOfThree(image, image1, image2);
		}
	}

	GameObject FirstOfThree(GameObject a, GameObject b, GameObject c)
	{
		GameObject first = a;
		if(b.transform.position.x < first.transform.position.x) first = b;
		if(c.transform.position.x < first.transform.position.x) first = c;
		return first;
	}

	GameObject LastOfThree(GameObject a, GameObject b, GameObject c)
	{
		GameObject last = a;
		if(b.transform.position.x > last.transform.position.x) last = b;
		if(c.transform.position.x > last.transform.position.x) last = c;
		return last;
	}

	GameObject MiddleOfThree(GameObject a, GameObject b, GameObject c)
	{
		// With strict comparisons, c is returned whenever positions tie.
		if(a.transform.position.x < b.transform.position.x && b.transform.position.x < c.transform.position.x ||
			c.transform.position.x < b.transform.position.x && b.transform.position.x < a.transform.position.x) return b;
		if(b.transform.position.x < a.transform.position.x && a.transform.position.x < c.transform.position.x ||
			c.transform.position.x < a.transform.position.x && a.transform.position.x < b.transform.position.x) return a;
		return c;
	}
}
