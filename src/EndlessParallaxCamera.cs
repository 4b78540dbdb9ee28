/*
 * Drives the parallax layers that are direct children of imagesContainer. On each frame the camera
 * has moved horizontally, it passes every layer the movement since the last check, as old position
 * minus new. Init, called from Start when autoStart is set or from elsewhere, records the position
 * and snaps the container onto the camera plus offsetY. Until then nothing moves.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndlessParallaxCamera : MonoBehaviour
{
	public GameObject imagesContainer;
	public float offsetY;
	public bool autoStart;

	private Vector2 oldPosition = Vector2.zero;
	private List<EndlessParallaxLayer> layers = new List<EndlessParallaxLayer>();

	// Start is called before the first frame update
	void Start()
	{
		SetLayers();
		if(autoStart) Init();
	}

	// Update is called once per frame
	void Update()
	{
		// oldPosition stays zero until Init runs. It is updated only when x changes, so purely
		// vertical moves are carried into the next horizontal one.
		if(oldPosition != Vector2.zero && transform.position.x != oldPosition.x) {
			float dX = oldPosition.x - transform.position.x;
			float dY = oldPosition.y - transform.position.y;
			Move(dX, dY);
			oldPosition = transform.position;
		}
	}

	void SetLayers()
	{
		layers.Clear();
		for(int i = 0; i < imagesContainer.transform.childCount; i++) {
			EndlessParallaxLayer layer = imagesContainer.transform.GetChild(i).GetComponent<EndlessParallaxLayer>();
			if(layer != null) layers.Add(layer);
			else Debug.Log("No layer " + i);
		}
	}

	void Move(float deltaX, float deltaY)
	{
		foreach(EndlessParallaxLayer layer in layers) layer.Move(deltaX, deltaY);
	}

	public void Init()
	{
		oldPosition = transform.position;
		imagesContainer.transform.position = new Vector2(oldPosition.x, oldPosition.y + offsetY);
	}
}
