/*
 * Base class for scene controllers: a required Init and optional level load and save hooks.
 */
using UnityEngine;

public abstract class Controller : MonoBehaviour {

	public abstract void Init();

	public virtual void OnLevelLoaded(object storage = null) {}

	public virtual void OnLevelSaved(object storage) {}

}
