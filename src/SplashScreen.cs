/*
 * Shows the logo at startup: it hides the cursor, caps the resolution width, then fades the logo
 * and camera background in and out before loading the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class SplashScreen : MonoBehaviour
{
    private Image logo;
    public Color targetCameraColor;
    public Camera cam;

    // Start is called before the first frame update
    void Start()
    {
        Cursor.visible = false;

        if (cam == null)
        {
            cam = Camera.main;
        }
        logo = GetComponent<Image>();
        logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, 0);
        // Caps the width at 1920 and keeps the aspect ratio in integer math: 2560x1440 gives
        // 1440*1920/2560 = 1080, so 1920x1080 fullscreen.
        if (Screen.currentResolution.width > 1920)
        {
            var height = Screen.currentResolution.height * 1920 / Screen.currentResolution.width;
            Screen.SetResolution(1920, height, true);
        }
       
        StartCoroutine(Fade());
    }

    /// <summary>
    /// Fades in over 3 seconds and holds until the 5-second mark. It then fades the camera back
    /// over 2 seconds and the logo over 3, waits those 3 seconds, and loads the next build index.
    /// </summary>
    private IEnumerator Fade()
    {
        var originalImageColor = logo.color;
        var targetImageColor = new Color(logo.color.r, logo.color.g, logo.color.b, 1);
        var originalCameraColor = cam.backgroundColor;
        cam.DOColor(targetCameraColor, 3);
        logo.DOColor(targetImageColor, 3);
        yield return new WaitForSeconds(5);
        cam.DOColor(originalCameraColor, 2);
        logo.DOColor(originalImageColor, 3);
        yield return new WaitForSeconds(3);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
